/*
 * Base for client modules that copy a server response into the shared Settings models.
 * OnResponseHandler applies balances before it forwards the game event. The other helpers store
 * RTP, value format, language, jackpots, client flags, the logo flag and a referrer id, and
 * subclasses call them as needed.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Google.Protobuf.Collections;
using SolreTec.Common.SystemSrc;
using ZalmeNo.Internal.Proto.QuadaNia;
using org.ElvoMex.Core;

namespace SolreTec.Common.Internal.Client {
    public abstract class AGameClientModule {
        protected ILog Log = LogManager.GetLogger("GAME");
        
        public virtual void OnResponseHandler(PClientResponse res) {
            UpdateBalance(res.Balances);
            UpdateEvents(res.Event);
        }

        /// <summary>
        /// A restart pilot event is raised only when both the stored and the new RTP are non-empty
        /// and differ, so the first RTP received causes no restart; the new RTP is stored after the
        /// event.
        /// </summary>
        protected virtual void UpdateInfo(string rtp, string valueFormat, string lang) {
            GameUtils.UpdateDeviceInfo(rtp);
            var oldRtp = Settings.Model.GetString("RTP");
            if (!string.IsNullOrEmpty(oldRtp) && !string.IsNullOrEmpty(rtp) && oldRtp != rtp) {
                Settings.Invoke("OnPilotEvent", new PPilotEvent() {Restart = new PPilotEventRestart()});
            }
            Settings.Model.Set("RTP", rtp);
            Settings.Model.Set("ValueFormat", valueFormat);
            GameUtils.UpdateLang(lang);
        }

        protected void UpdateJackpot(List<PEventJackpot> jps) {
            // The count check is needed because Aggregate without a seed throws on an empty
            // sequence.
            if (jps.Count > 0) {
                Log.Debug(string.Format("<color=green>OnJackpot:({0})</color>{1}", jps.Count,
                    jps.Select(item => string.Format("{0}:{1}", item.JackpotName, item.Accumulate))
                        .Aggregate((a, b) => a + ", " + b)));
            }
            else {
                Log.Debug("<color=green>OnJackpot EMPTY</color>");
            }
            Settings.Model?.Set("Jackpots", jps);
        }

        protected void UpdateFlagLogo(bool disableLogo) {
            if (StellarConfig.Instance.StellarConfigData == null) {
                StellarConfig.Instance.CreateData(new StellarConfigData() { DisableLogoFlag = disableLogo });
            }
            else if (StellarConfig.Instance.StellarConfigData.DisableLogoFlag != disableLogo) {
                // Existing data is written back only when the flag changes, so an unchanged flag
                // causes no save.
                StellarConfig.Instance.StellarConfigData.DisableLogoFlag = disableLogo;
                StellarConfig.Instance.Save();
            }
        }

        protected void UpdateClientFlags(List<PClientFlag> flags) {
            if (StellarConfig.Instance.StellarConfigData == null) {
                StellarConfig.Instance.CreateData(new StellarConfigData());
            }
            StellarConfig.Instance.UpdateFlags(flags);
        }

        protected void UpdateReferrer(ulong referrerId) {
            // The cast keeps the bits, so an id above long.MaxValue is stored as a negative
            // number.
            Settings.GlobalModel.Set("HomePlayReferrerId", (long)referrerId);
        }
        
        /// <summary>
        /// Each place's balance is its real value plus its offset. If that would go below zero and
        /// WinOffsetBlock is not set, the offset grows by the deficit and OnP{place}WinOffset gets
        /// its size. Example: value 100 and offset -150 give -50, so the offset becomes -100, the
        /// balance 0, and the event gets 50. With the block set, the balance stays -50.
        /// </summary>
        protected void UpdateBalance(RepeatedField<PBalance> balances) {
            foreach (var b in balances) {
                try {
                    Settings.Model.Set(string.Format("P{0}Currency", b.Place), b.Currency);
                    Settings.Model.SilentSet(string.Format("P{0}BalanceReal", b.Place), (long)b.Value);
                    var newOffset = Settings.Model.GetLong(string.Format("P{0}BalanceOffset", b.Place));
                    var newBalance = (long)b.Value+newOffset;
                    if (newBalance < 0) {
                        if (!Settings.Model.GetBool(string.Format("P{0}WinOffsetBlock", b.Place))) {
                            Settings.Model.Set(string.Format("P{0}BalanceOffset", b.Place), newOffset-newBalance);
                            Settings.Model.EventManager.Invoke(string.Format("OnP{0}WinOffset", b.Place), System.Math.Abs(newBalance));
                            
                        }
                    }
                    // The offset is read again so that a raise made just above is included.
                    Settings.Model.Set(string.Format("P{0}Balance", b.Place), (long)b.Value+Settings.Model.GetLong(string.Format("P{0}BalanceOffset", b.Place)));
                }
                catch (System.Exception e) {
                    // A failing entry is logged, and the loop goes on with the next place.
                    Log.Error(string.Format("Balance Update Error [{0}, {1}] for {2}", e, e.StackTrace, b));
                }
            }
        }
        
        protected void UpdateEvents(PGameEvent gameEvent) {
            if (gameEvent == null) {
                return;
            }
            Log.Info(string.Format("<color=green>OnEventGame:</color> {0}", gameEvent));
            Settings.Invoke("OnGameEvent", gameEvent);
        }

    }
}
