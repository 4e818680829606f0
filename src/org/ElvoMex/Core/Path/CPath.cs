using System;
using System.Collections.Generic;
using System.Linq;

namespace org.ElvoMex.Core.Path
{
    /// <summary>
    /// A timeline of steps run in order by DoUpdate: waits, actions and timed steps such as the
    /// easings of EasingPath. Time left over when a step ends goes to the next one. Steps may be
    /// appended at any time, also from an action of the path itself; a looping path starts again
    /// from its first step when it reaches the end.
    /// </summary>
    public class CPath
    {
        private List<(float Duration, Action<float> Progress)> _steps = new();
        private int _index;
        private float _time;

        public bool Loop { get; set; }

        public bool IsPlaying => _index < _steps.Count;

        public CPath()
        {
        }

        public CPath(bool loop)
        {
            Loop = loop;
        }

        public static CPath Create() => new();

        public static CPath CreateLoop() => new(true);

        public CPath Wait(float time) => Add(time, null);

        public CPath Action(Action action) => Add(0, _ => action());

        /// <summary>
        /// Appends a step lasting duration that is given its progress, from above 0 up to exactly 1
        /// on its last call.
        /// </summary>
        internal CPath Add(float duration, Action<float> progress)
        {
            _steps.Add((duration, progress));
            return this;
        }

        public void Clear()
        {
            _steps = new();
            _index = 0;
            _time = 0;
        }

        public void StopPath() => Clear();

        public void DoUpdate(float deltaTime)
        {
            if (!IsPlaying) return;
            var steps = _steps;
            _time += deltaTime;
            while (_index < steps.Count)
            {
                var (duration, progress) = steps[_index];
                if (_time < duration)
                {
                    progress?.Invoke(_time / duration);
                    return;
                }
                _time -= duration;
                _index++;
                progress?.Invoke(1);
                // The step may have cleared the path.
                if (steps != _steps) return;
                if (_index < steps.Count || !Loop) continue;
                _index = 0;
                // A loop without duration runs once per update.
                if (steps.All(s => s.Duration <= 0)) return;
            }
            _time = 0;
        }
    }
}
