/*
 * Keeps one persistent instance that builds waits on a new CPath assigned to Path. After each
 * delay in _tryingsMls, converted from milliseconds to seconds, it runs CheckSingleProcess, which
 * closes earlier processes with the same name through SingleInstanceUtils. Later instances destroy
 * themselves.
 */
using System;
using UnityEngine;
using UniRx;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;

namespace org.ElvoMex.Tools
{
    public class SingleInstanceService : MonoBehaviourTool
    {
        private IDisposable _disposable = null;
        
        [SerializeField] private int[] _tryingsMls = new int[]
        {
            300,
            10000,
            30000
        };

        private static SingleInstanceService _instance;

        public SingleInstanceService()
        {
            AddAwake(AwakeThis);
            AddDestroy(DestroyThis);
        }

        private void AwakeThis()
        {
            if (_instance == null) 
            { 
                _instance = this; 
                DontDestroyOnLoad(gameObject); 
            } 
            else 
            { 
                Destroy(gameObject); 
                // Returning here stops a duplicate from scheduling its own checks.
                return; 
            }
            
            Path = CPath.Create();
            foreach (var trying in _tryingsMls)
            {
                Path.Wait(trying / 1000f).Action(CheckSingleProcess);
            }
        }

        private void DestroyThis()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void CheckSingleProcess()
        {
            Log.Info("Instance cleanup start...");
            
            // Each check stores its subscription here so that OnApplicationQuit can dispose it.
            // The outcome is only logged.
            _disposable = SingleInstanceUtils.EnsureLastInstanceWinsAsync()
                .Subscribe(
                    _ => Log.Info("Instance cleanup completed"),
                    error => Log.Error($"Instance cleanup failed: {error}"),
                    () => Log.Info("Ready to continue")
                );
        }
        
        private void OnApplicationQuit() 
        { 
            _disposable?.Dispose(); 
        }
    }
}
