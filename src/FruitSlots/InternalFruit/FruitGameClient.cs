/*
 * Sends fruit-slot and double-game requests through the shared GameClient and runs each accepted
 * response past a list of response modules. Both Request overloads fill a PClientRequest with the
 * game payload, a checked transaction id, the client token and the player count. The
 * PClientRequest is either supplied by the caller or created new. They then forward it with that
 * transaction id. Replies are moved to the main thread. A missing payload or a non-OK status
 * becomes an exception in the stream, so modules see only accepted responses. ResponseHandle
 * passes responses to the same modules with no check, and RequestReconnect reuses the fruit-slot
 * path with an empty info request.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;

// ReSharper disable once CheckNamespace
namespace FruitSlots.InternalFruit
{
    public class FruitGameClient : IGameClientHandler
    {
        private static FruitGameClient _instance;
        /// <summary>
        /// Created on first read and reused afterwards, so the handler registration and every
        /// caller of Instance share one module list.
        /// </summary>
        public static FruitGameClient Instance => _instance ?? (_instance = new FruitGameClient());

        private readonly List<AGameClientModule> _modules;

        public FruitGameClient()
        {
            // Only the fruit-slot module is listed, so both request paths and ResponseHandle apply
            // fruit-slot settings and nothing else.
            _modules = new List<AGameClientModule>()
            {
                new GameClientFruitSlotModule()
            };
        }
        
        public IObservable<PClientResponse> Request(PInstantFruitSlotGameRequest requestFruit,
            PClientRequest request = null)
        {
            // Checked before the stream is built, so a null request throws straight to the caller
            // rather than through OnError.
            if (requestFruit == null)
            {
                throw new TcpException(ETcpExceptionType.RequestIsNull, "FruitSlotRequest Request is null");
            }

            // The normalised id is stored in the payload and also passed to GameClient.Request
            // alongside the request.
            requestFruit.Trx = requestFruit.Trx.CheckAndGetTrx();
            requestFruit.Token = GameClient.Instance.Token;

            // A caller may pass a partly filled request; module, payload, connection and player
            // count are overwritten, other fields are kept.
            request ??= new PClientRequest();
            request.Module = PModule.PGamesFruitSlot;
            request.InstantFruitSlot = requestFruit;
            // The connection is replaced on every call with a subscribe entry that lists only the
            // fruit-slot module.
            request.Connection = new PConnection()
            {
                Type = PRequestType.Subscribe
            };
            request.Connection.Modules.Add(PModule.PGamesFruitSlot);
            request.PlayersCount = GameClient.Instance.GetPlayerCount();

            return GameClient.Instance.Request(request, requestFruit.Trx)
                .ObserveOnMainThread()
                .Select(res =>
                {
                    // Throwing inside Select ends the stream with OnError, so the subscriber gets
                    // the failure and the modules are skipped.
                    if (res.InstantFruitSlot == null)
                    {
                        throw new TcpException(ETcpExceptionType.ResponseIsNull, "InstantFruitSlotResponse is null");
                    }

                    if (res.InstantFruitSlot.Status != PInstantFruitSlotsStatus.PInstantFruitSlotStatusOk)
                    {
                        throw new GameTcpException<PInstantFruitSlotsStatus>(res.InstantFruitSlot.Status,
                            res.InstantFruitSlot.StatusDescription);
                    }
                    
                    // Modules run on the main thread before the subscriber receives the response.
                    _modules.ForEach((m) => m.OnResponseHandler(res));

                    return res;
                });
        }

        /// <summary>
        /// Same flow as the fruit-slot overload, but it sets no connection subscription and can
        /// target a seat.
        /// </summary>
        public IObservable<PClientResponse> Request(PDoubleGameRequest requestDouble, PClientRequest request = null,
            int place = 0)
        {
            if (requestDouble == null)
            {
                throw new TcpException(ETcpExceptionType.RequestIsNull, "DoubleGameRequest Request is null");
            }

            requestDouble.Trx = requestDouble.Trx.CheckAndGetTrx();
            requestDouble.Token = GameClient.Instance.Token;

            request ??= new PClientRequest();
            request.Module = PModule.PGamesDouble;
            request.Double = requestDouble;
            request.PlayersCount = GameClient.Instance.GetPlayerCount();

            // Zero or a negative place leaves PlaceId as it was; for example place 3 sets PlaceId
            // 3, while place 0 keeps any value the caller set.
            if (place > 0)
            {
                request.PlaceId = (uint) place;
            }

            return GameClient.Instance.Request(request, requestDouble.Trx)
                .ObserveOnMainThread()
                .Select(res =>
                {
                    if (res.Double == null)
                    {
                        throw new TcpException(ETcpExceptionType.ResponseIsNull, "DoubleGameResponse is null");
                    }

                    if (res.Double.Status != PDoubleGameStatus.Ok)
                    {
                        throw new GameTcpException<PDoubleGameStatus>(res.Double.Status,
                            res.Double.StatusDescription);
                    }
                    
                    _modules.ForEach((m) => m.OnResponseHandler(res));

                    return res;
                });
        }

        /// <summary>
        /// Entry point for responses not produced by these Request calls; there is no null or
        /// status check, so each module must cope with any payload.
        /// </summary>
        public void ResponseHandle(PClientResponse clientResponse)
        {
            _modules.ForEach((m) => m.OnResponseHandler(clientResponse));
        }

        /// <summary>
        /// An info-only request; on success the fruit-slot module refreshes settings from the
        /// returned info.
        /// </summary>
        public IObservable<PClientResponse> RequestReconnect()
        {
            return Request(new PInstantFruitSlotGameRequest()
            {
                Info = new PInstantFruitSlotInfo()
            });
        }

        /// <summary>
        /// A bare request carrying only the module id. It has no payload, token, transaction id or
        /// main-thread hop. Its reply is neither checked nor passed to the modules.
        /// </summary>
        public IObservable<PClientResponse> RequestPin()
        {
            var req = new PClientRequest()
            {
                Module = PModule.PGamesFruitSlot
            };

            return GameClient.Instance.Request(req);
        }
    }
}
