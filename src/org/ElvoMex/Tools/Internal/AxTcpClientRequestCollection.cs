using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;

namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// The requests waiting for a response, keyed by trx: trxRequest gives a request's trx, trxResponse the
    /// trx a response answers. Thread-safe.
    /// </summary>
    public class AxTcpClientRequestCollection<TRequest, TResponse>
    {
        public Func<TRequest, ByteString> trxRequest;
        public Func<TResponse, ByteString> trxResponse;

        readonly Dictionary<ByteString, IObserver<TResponse>> _waiting = new();

        internal void Add(TRequest request, IObserver<TResponse> observer)
        {
            lock (_waiting)
                _waiting[trxRequest(request)] = observer;
        }

        internal void Remove(TRequest request, IObserver<TResponse> observer)
        {
            var trx = trxRequest(request);
            lock (_waiting)
                if (_waiting.TryGetValue(trx, out var waiting) && waiting == observer)
                    _waiting.Remove(trx);
        }

        /// <summary>
        /// Removes and returns the observer of the request this response answers, or null.
        /// </summary>
        internal IObserver<TResponse> Take(TResponse response)
        {
            lock (_waiting)
                return _waiting.Remove(trxResponse(response), out var observer) ? observer : null;
        }

        internal List<IObserver<TResponse>> TakeAll()
        {
            lock (_waiting)
            {
                var all = _waiting.Values.ToList();
                _waiting.Clear();
                return all;
            }
        }
    }
}
