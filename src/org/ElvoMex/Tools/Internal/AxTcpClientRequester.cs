/*
 * Matches protobuf responses to requests by trx over one TCP transport. Init must run before
 * anything else: it creates the request collection and the transport and hooks Receive and FailAll
 * to it. Subscribing only registers and queues a request; nothing goes out until Flush runs while
 * connected. Each Pending is held by both the queue and the collection. Its End removes it from
 * the collection exactly once, whichever of response, error, timeout or dispose comes first.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Google.Protobuf;
using log4net;

namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// Request/response client over a TcpTransport. Each subscription to ObservableSend queues the request
    /// (with a new trx if it has none) for the next Flush; the observable emits the response carrying the
    /// same trx and completes, or fails with TimeoutException after RequestTimeout or with
    /// DisconnectException when the connection closes. Responses answering no request go to OnReceiveEvent.
    /// Responses and pushes arrive on the transport's reading thread.
    /// </summary>
    public abstract class AxTcpClientRequester<TRequest, TResponse> : ITcpClient<TRequest, TResponse>
        where TRequest : IMessage<TRequest>
        where TResponse : IMessage<TResponse>, new()
    {
        /// <summary>
        /// The timer starts when the subscription is made, not when Flush sends, so time spent
        /// waiting in the queue counts toward the 10 s.
        /// </summary>
        static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

        readonly ConcurrentQueue<Pending> _queue = new();
        AxTcpClientRequestCollection<TRequest, TResponse> _requests;

        public TcpTransport TcpTransport { get; private set; }
        public Action<TResponse> OnReceiveEvent { get; set; }

        public void Init(TcpConfig config, ILog log)
        {
            _requests = CreateRequestCollection();
            TcpTransport = new TcpTransport(config, log) { Received = Receive, Disconnected = FailAll };
        }

        public void Flush()
        {
            // Stops as soon as the connection drops and leaves the rest queued for a later Flush.
            // Entries that have already ended are dequeued and dropped without being sent.
            while (TcpTransport.Connected && _queue.TryDequeue(out var pending))
                if (pending.Active)
                    TcpTransport.Send(pending.Request.ToByteArray());
        }

        public IObservable<TResponse> ObservableSend(TRequest request) => new Send(this, request);

        protected abstract AxTcpClientRequestCollection<TRequest, TResponse> CreateRequestCollection();

        protected abstract ByteString GetTrx(TResponse response);

        protected abstract ByteString GetTrx(TRequest request);

        protected abstract void SetTrx(TRequest request, ByteString trx);

        IDisposable Subscribe(TRequest request, IObserver<TResponse> observer)
        {
            // The trx is written back into the request before registration, so the collection can
            // match the response that carries it.
            SetTrx(request, GetTrx(request).CheckAndGetTrx());
            var pending = new Pending(_requests, request, observer);
            // Registered before queuing, so the request is known to the collection before Flush
            // can send it.
            _requests.Add(request, pending);
            _queue.Enqueue(pending);
            // Disposing the returned subscription ends the Pending. If it is still queued, Flush
            // then skips it because Active is false.
            return pending;
        }

        void Receive(byte[] payload)
        {
            var response = new TResponse();
            response.MergeFrom(payload);
            // A response with an empty trx never consults the collection and goes straight to
            // OnReceiveEvent. Either way the observer or handler runs on the transport's reading
            // thread, not the caller's.
            var pending = GetTrx(response).IsEmpty ? null : _requests.Take(response);
            if (pending != null)
                pending.OnNext(response);
            else
                OnReceiveEvent?.Invoke(response);
        }

        void FailAll()
        {
            // Ended entries that are still in the queue stay there but are inactive, so Flush
            // drops them.
            foreach (var pending in _requests.TakeAll())
                pending.OnError(new DisconnectException());
        }

        /// <summary>
        /// Each Subscribe call creates a new Pending for the same request object, so subscribing
        /// twice queues it twice.
        /// </summary>
        sealed class Send(AxTcpClientRequester<TRequest, TResponse> owner, TRequest request) : IObservable<TResponse>
        {
            public IDisposable Subscribe(IObserver<TResponse> observer) => owner.Subscribe(request, observer);
        }

        /// <summary>
        /// One subscription: ends once (response, error, timeout or dispose) and then leaves the collection.
        /// </summary>
        sealed class Pending : IObserver<TResponse>, IDisposable
        {
            public readonly TRequest Request;
            readonly AxTcpClientRequestCollection<TRequest, TResponse> _requests;
            readonly Timer _timer;
            IObserver<TResponse> _observer;

            public Pending(AxTcpClientRequestCollection<TRequest, TResponse> requests, TRequest request, IObserver<TResponse> observer)
            {
                _requests = requests;
                Request = request;
                _observer = observer;
                // Fires once on a timer thread after RequestTimeout; the infinite period means it
                // never repeats. With 10 s the message reads "No response in 10 s".
                _timer = new Timer(_ => OnError(new TimeoutException($"No response in {RequestTimeout.TotalSeconds} s")),
                    null, RequestTimeout, Timeout.InfiniteTimeSpan);
            }

            public bool Active => _observer != null;

            public void OnNext(TResponse value)
            {
                // The Pending ends before delivery, so a second response with the same trx finds
                // nothing to deliver to. The observer then gets OnNext followed by OnCompleted.
                var observer = End();
                observer?.OnNext(value);
                observer?.OnCompleted();
            }

            public void OnError(Exception error) => End()?.OnError(error);

            /// <summary>
            /// Does nothing; a Pending completes only through OnNext.
            /// </summary>
            public void OnCompleted()
            {
            }

            public void Dispose() => End();

            IObserver<TResponse> End()
            {
                // The exchange lets exactly one caller among the reading thread, the timer thread
                // and the disposer get the observer. Every later caller gets null and does
                // nothing.
                var observer = Interlocked.Exchange(ref _observer, null);
                if (observer != null)
                {
                    // Only that first caller disposes the timer and removes the entry from the
                    // collection.
                    _timer.Dispose();
                    _requests.Remove(Request, this);
                }
                return observer;
            }
        }
    }
}
