using System.Collections.Generic;
using org.ElvoMex.Core.Path;
using UnityEngine;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// A component whose Path, and the side paths of CreateNewPath(false), advance every frame.
    /// </summary>
    public class MonoBehaviourPath : MonoBehaviour
    {
        private readonly List<CPath> _paths = new();

        protected CPath Path { get; set; }

        /// <summary>
        /// A new empty path: the new Path, or with replace false a side path that runs next to it
        /// until it ends.
        /// </summary>
        protected CPath CreateNewPath(bool replace = true)
        {
            var path = CPath.Create();
            if (replace) Path = path;
            else _paths.Add(path);
            return path;
        }

        protected virtual void Update()
        {
            Path?.DoUpdate(Time.deltaTime);
            foreach (var path in _paths.ToArray())
            {
                path.DoUpdate(Time.deltaTime);
            }
            _paths.RemoveAll(path => !path.IsPlaying);
        }
    }
}
