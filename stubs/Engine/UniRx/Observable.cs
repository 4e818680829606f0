// Stands in for UniRx as the engine build uses it, handing on to System.Reactive. As inside the engine, time-based
// operators run by default on the main-thread scheduler: its clock is engine time (Time.time) and its work runs in
// a frame on the frame thread. Scheduler.ThreadPool runs in real time on the pool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Rx = System.Reactive.Linq.Observable;
using RxScheduler = System.Reactive.Concurrency.IScheduler;

namespace UniRx
{
    public readonly struct Unit
    {
        public static Unit Default => default;
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;
    }

    public interface IScheduler
    {
    }

    public static class Scheduler
    {
        /// <summary>Pool threads (no dedicated thread per subscription).</summary>
        public static readonly IScheduler ThreadPool =
            new Handle(System.Reactive.Concurrency.Scheduler.DisableOptimizations(ThreadPoolScheduler.Instance, typeof(ISchedulerLongRunning)));
        public static readonly IScheduler MainThread = new Handle(MainThreadScheduler.Instance);

        internal static RxScheduler Of(IScheduler scheduler) => ((Handle)scheduler).Rx;

        sealed class Handle : IScheduler
        {
            internal readonly RxScheduler Rx;
            internal Handle(RxScheduler rx) => Rx = rx;
        }
    }

    /// <summary>Engine time for a clock; work is posted to the next frame, or runs in the first frame due.</summary>
    sealed class MainThreadScheduler : RxScheduler
    {
        internal static readonly MainThreadScheduler Instance = new();

        public DateTimeOffset Now => DateTimeOffset.UnixEpoch.AddSeconds(Time.Now);

        public IDisposable Schedule<TState>(TState state, Func<RxScheduler, TState, IDisposable> action) =>
            Schedule(state, TimeSpan.Zero, action);

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<RxScheduler, TState, IDisposable> action) =>
            Schedule(state, dueTime - Now, action);

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<RxScheduler, TState, IDisposable> action)
        {
            var work = new SingleAssignmentDisposable();
            Action run = () => { if (!work.IsDisposed) work.Disposable = action(this, state); };
            if (dueTime <= TimeSpan.Zero) EngineLoop.Post(run);
            else EngineLoop.At(Time.Now + dueTime.TotalSeconds, run);
            return work;
        }
    }

    public static class Observable
    {
        static RxScheduler Main => MainThreadScheduler.Instance;

        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

        public static IObservable<T> Throw<T>(Exception error) => Rx.Throw<T>(error);

        /// <summary>Runs the function on the thread pool for each subscription.</summary>
        public static IObservable<T> Start<T>(Func<T> function) => Rx.Defer(() => Rx.Start(function, ThreadPoolScheduler.Instance));

        public static IObservable<Unit> Start(Action action) => Start(() =>
        {
            action();
            return Unit.Default;
        });

        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, Main);
        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, Main);

        /// <summary>One Unit once every source has completed.</summary>
        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources) =>
            Rx.Concat(Rx.IgnoreElements(Rx.Merge(sources)), Rx.Return(Unit.Default));

        /// <summary>Runs the routine as a coroutine on the frame thread; disposing the subscription stops it.</summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine) =>
            Rx.Create<T>(observer =>
            {
                var cancel = new CancellationTokenSource();
                Action start = () => _ = new Coroutine(null, coroutine(observer, cancel.Token), cancel.Token);
                if (EngineLoop.OnFrameThread) start();
                else EngineLoop.Post(start);
                return cancel.Cancel;
            });

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine) =>
            FromCoroutine<T>((observer, _) => coroutine(observer));

        /// <summary>A counter raised once per frame.</summary>
        public static IObservable<long> EveryUpdate() => Rx.Create<long>(observer =>
        {
            long frame = 0;
            Action tick = () => observer.OnNext(frame++);
            EngineLoop.Updated += tick;
            return () => EngineLoop.Updated -= tick;
        });

        /// <summary>Delivers in the next frame, on the frame thread.</summary>
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => Rx.ObserveOn(source, Main);

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);

        /// <summary>After the source completes, continues with the observable made from its last value.</summary>
        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) =>
            Rx.SelectMany(Rx.TakeLast(source, 1), selector);

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Timeout(source, dueTime, Main);
        public static IObservable<T> ObserveOn<T>(this IObservable<T> source, IScheduler scheduler) => Rx.ObserveOn(source, Scheduler.Of(scheduler));
        public static IObservable<T> SubscribeOn<T>(this IObservable<T> source, IScheduler scheduler) => Rx.SubscribeOn(source, Scheduler.Of(scheduler));

        /// <summary>Blocks the calling thread for the last value; never call it on the frame thread.</summary>
        public static T Wait<T>(this IObservable<T> source) => Rx.Wait(source);

        /// <summary>On a TException: calls errorAction and completes.</summary>
        public static IObservable<TSource> CatchIgnore<TSource, TException>(this IObservable<TSource> source, Action<TException> errorAction)
            where TException : Exception => Rx.Catch(source, (TException e) =>
        {
            errorAction(e);
            return Rx.Empty<TSource>();
        });

        /// <summary>
        /// On a TException: calls onError, then subscribes again after the delay (engine time), at most retryCount
        /// subscriptions in all; the last error goes on.
        /// </summary>
        public static IObservable<TSource> OnErrorRetry<TSource, TException>(this IObservable<TSource> source, Action<TException> onError,
            int retryCount, TimeSpan delay) where TException : Exception => Rx.Defer(() =>
        {
            var count = 0;
            IObservable<TSource> self = null;
            self = Rx.Catch(source, (TException e) =>
            {
                onError(e);
                return ++count >= retryCount ? Rx.Throw<TSource>(e) : delay > TimeSpan.Zero ? Rx.DelaySubscription(self, delay, Main) : self;
            });
            return self;
        });
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            System.ObservableExtensions.Subscribe(source, onNext);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            System.ObservableExtensions.Subscribe(source, onNext, onError);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) =>
            System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
    }

    public static class ObservableWWW
    {
        /// <summary>GET over HttpClient; the text, or a WWWErrorException, arrives in a frame on the frame thread.</summary>
        public static IObservable<string> Get(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null) =>
            Rx.ObserveOn(Rx.FromAsync(cancel => Fetch(url, headers, progress, cancel)), MainThreadScheduler.Instance);

        static async Task<string> Fetch(string url, Dictionary<string, string> headers, IProgress<float> progress, CancellationToken cancel)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            foreach (var (name, value) in headers ?? new()) request.Headers.TryAddWithoutValidation(name, value);
            HttpResponseMessage response;
            try { response = await UnityWebRequest.Http.SendAsync(request, cancel); }
            catch (HttpRequestException e) { throw new WWWErrorException(e.GetBaseException().Message, 0, new(), null); }

            using (response)
            {
                var text = await response.Content.ReadAsStringAsync(cancel);
                progress?.Report(1);
                if (response.IsSuccessStatusCode) return text;
                var received = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                throw new WWWErrorException($"{(int)response.StatusCode} {response.ReasonPhrase}", response.StatusCode, received, text);
            }
        }
    }

    /// <summary>A failed ObservableWWW request; with no response, StatusCode is 0 and the headers are empty.</summary>
    public class WWWErrorException : Exception
    {
        internal WWWErrorException(string rawErrorMessage, HttpStatusCode statusCode, Dictionary<string, string> responseHeaders, string text)
            : base(rawErrorMessage)
        {
            RawErrorMessage = rawErrorMessage;
            StatusCode = statusCode;
            ResponseHeaders = responseHeaders;
            Text = text;
        }

        public string RawErrorMessage { get; }
        public bool HasResponse => StatusCode != 0;
        public HttpStatusCode StatusCode { get; }
        public Dictionary<string, string> ResponseHeaders { get; }
        public string Text { get; }
    }
}
