/*
 * Fades a CanvasGroup in over one second and back out over the next when Run is called. Restart
 * hides it at once and is also applied on Awake, so objects start invisible.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;

namespace RocketGame.Bg
{
    [RequireComponent(typeof(CanvasGroup))]
    public class StartedBGObject : MonoBehaviourTool
    {
        private CanvasGroup _canvasGroup;
        public StartedBGObject()
        {
            AddAwake(AwakeThis);
        }

        private void AwakeThis()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            Restart();
            
        }
        
        public void Run()
        {
            // The inner call builds the fade-in on a new path, and the outer call appends the
            // fade-out to that same path, so the two play one after the other.
            Path = EasingPath.EasingLinear(
                EasingPath.EasingLinear(CPath.Create(), 1f, 0f, 1f, new CPathEasingAction((f) =>
                {
                    _canvasGroup.alpha = f;
                })),
                1f, 1f, 0f, new CPathEasingAction((f) =>
                {
                    _canvasGroup.alpha = f;
                }));
        }

        public void Restart()
        {
            _canvasGroup.alpha = 0f;
        }
    }
}
