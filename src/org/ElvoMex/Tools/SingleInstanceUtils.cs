/*
 * Closes earlier-started processes that share this process's name. EnsureLastInstanceWinsAsync
 * wraps KillOtherInstancesAsync so that a subscriber gets one Unit and then completion, even when
 * the cleanup fails. IsAnotherInstanceRunning is a separate check that only reports whether
 * another process with the same name exists.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UniRx;
using org.ElvoMex.Core;

namespace org.ElvoMex.Tools
{
    public class SingleInstanceUtils
    {
        public static IObservable<Unit> EnsureLastInstanceWinsAsync()
        {
            return Observable.Create<Unit>(observer =>
            {
                // The inner subscription is returned as the disposable, so disposing the outer
                // subscription also disposes it.
                return KillOtherInstancesAsync(Process.GetCurrentProcess().Id)
                    .Subscribe(
                        _ => { }, // Пустой обработчик успеха
                        error => 
                        {
                            // Errors are logged and turned into the normal Unit and completion, so
                            // callers never receive OnError.
                            Log.Error("Error during instance cleanup: " + error.Message);
                            observer.OnNext(Unit.Default);
                            observer.OnCompleted();
                        },
                        () => 
                        {
                            observer.OnNext(Unit.Default);
                            observer.OnCompleted();
                        }
                    );
            });
        }

        /// <summary>
        /// Matches by process name and start time, so any process that shares this executable's
        /// name and started before this one is closed. The work runs on the thread pool, and
        /// notifications are observed there too, not on Unity's main thread.
        /// </summary>
        private static IObservable<Unit> KillOtherInstancesAsync(int currentPid)
        {
            return Observable.Start(() =>
            {
                var processName = Process.GetCurrentProcess().ProcessName;
                var startTime = Process.GetCurrentProcess().StartTime;
                // Processes that started at the same time as this one or later are left running,
                // so of two copies only the newer one closes the older.
                var otherProcesses = Process
                    .GetProcessesByName(processName)
                    .Where(p => p.Id != currentPid && p.StartTime < startTime)
                    .ToArray();

                if (otherProcesses.Length == 0)
                {
                    Log.Info("No other instances found");
                    return;
                }

                // Each process is closed on its own pool task, and the whole group is awaited for
                // at most two seconds. A timeout makes Wait throw, and that error is logged and
                // turned into completion by EnsureLastInstanceWinsAsync.
                Log.Info($"Found {otherProcesses.Length} other instance(s), terminating...");

                // Асинхронное завершение процессов
                Observable
                    .WhenAll(
                        otherProcesses.Select(process =>
                            Observable.Start(() => KillProcessSafely(process))
                        ).ToArray()
                    )
                    .Timeout(TimeSpan.FromSeconds(2))
                    .Wait(); // Синхронное ожидание завершения
            }).ObserveOn(Scheduler.ThreadPool);
        }

        private static void KillProcessSafely(Process process)
        {
            try
            {
                if (process.HasExited)
                {
                    Log.Info($"Process {process.Id} already exited");
                    return;
                }
                
                // Asks the process to close through its main window and waits 500 ms, then kills
                // it and waits another 1000 ms. One process therefore takes about 1.5 s at most,
                // which is under the two-second group timeout.
                process.CloseMainWindow();
                if (!process.WaitForExit(500))
                {
                    process.Kill();
                    if (!process.WaitForExit(1000))
                    {
                        Log.Warn($"Process {process.Id} did not exit within timeout");
                    }
                    else
                    {
                        Log.Info($"Process {process.Id} force terminated");
                    }
                }
                else
                {
                    Log.Info($"Process {process.Id} closed gracefully");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to kill process {process.Id}: {ex.Message}");
            }
            finally
            {
                // Runs on every path, including the early return for an exited process, so each
                // matched Process handle is released.
                process.Dispose();
            }
        }
        
        public static IObservable<bool> IsAnotherInstanceRunning()
        {
            return Observable.Start(() =>
            {
                using var current = Process.GetCurrentProcess();
                var processes = Process.GetProcessesByName(current.ProcessName);
                // Unlike the cleanup, this ignores start time: any other process with the same
                // name counts.
                var anyOther = processes.Any(p => p.Id != current.Id);
                foreach (var process in processes) process.Dispose();
                return anyOther;
            });
        }
    }
}
