using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Utils;
using org.ElvoMex.Tools;
using SolreTec.Common.Device;
using SolreTec.Common.Tools.Indexing;
using UnityEngine;

namespace SolreTec.SingleGameCommon.Players
{
    /// <summary>
    /// One seat of a game: its seat number (1-based) comes from the scene and is taken at Start,
    /// after Awake and OnEnable. Then the seat's FSM is made and put in the model as
    /// "player_{seat}_fsm" and in "playerfsms", the IIndexed components of this object and its
    /// children get the seat, its IPlayerDeviceSubscriber components get the seat's panel from
    /// GlobalModel "PlayersDevices", and the panel's buttons reach the FSM as "OnDeviceEvent" while
    /// the model's "DeviceAvailable" is set. The FSM runs every frame.
    /// </summary>
    public abstract class PlayerMain : Binder
    {
        [SerializeField] private int _index;

        protected int Index { get; private set; }

        protected FSM Fsm { get; private set; }

        protected PlayerMain()
        {
            AddUpdate(() => Fsm?.DoUpdate(Time.deltaTime));
            AddDestroy(DestroyThis);
        }

        protected override void BindOnStart()
        {
            base.BindOnStart();
            Index = _index;
            Fsm = CreatePlayerFsm(Index);
            // A subclass may have started its FSM already; otherwise it starts in "Init".
            Fsm.Change("Init", false);
            Model.Set($"player_{Index}_fsm", Fsm);
            var fsms = Model.Get<List<FSM>>("playerfsms");
            if (fsms == null) Model.Set("playerfsms", fsms = new List<FSM>());
            fsms.Add(Fsm);
            SetIndexToComponents();
            Bind();
        }

        protected abstract FSM CreatePlayerFsm(int playerIndex);

        protected virtual void SetIndexToComponents()
        {
            GetComponentsInChildren<IIndexed>(true).ForEach(c => c.Index = Index);
            OnPlayersDevicesChanged();
        }

        protected virtual void Bind()
        {
            Model.EventManager.Bind<ECustomInputCode, bool>(Event("DeviceBtn"), OnDeviceBtn);
            Settings.GlobalModel.EventManager.Bind(Constants.OnChanged("PlayersDevices"), OnPlayersDevicesChanged);
        }

        protected virtual void Unbind()
        {
            Model.EventManager.UnBind<ECustomInputCode, bool>(Event("DeviceBtn"), OnDeviceBtn);
            Settings.GlobalModel.EventManager.UnBind(Constants.OnChanged("PlayersDevices"), OnPlayersDevicesChanged);
        }

        /// <summary>
        /// The seat's place among the connected panels: all of them, and this one from 0.
        /// </summary>
        public virtual void SetBorderSettings(int all, int current)
        {
        }

        protected string Field(string field) => CommonUtils.Field(Index, field);

        protected string Event(string eventName) => CommonUtils.Event(Index, eventName);

        private void OnDeviceBtn(ECustomInputCode code, bool value)
        {
            if (Model.GetBool("DeviceAvailable")) Fsm.Invoke("OnDeviceEvent", code, value);
        }

        /// <summary>
        /// A seat without a panel keeps what its components had.
        /// </summary>
        private void OnPlayersDevicesChanged()
        {
            var devices = Settings.GlobalModel.Get("PlayersDevices", new List<APlayerDevice>());
            Model.Set("PlayersCount", devices.Count);
            var device = devices.FirstOrDefault(d => d.PlayerIndex == Index);
            if (device == null) return;
            GetComponentsInChildren<IPlayerDeviceSubscriber>(true).ForEach(s => s.PlayerDeviceUpdate(device));
            SetBorderSettings(devices.Count, devices.IndexOf(device));
        }

        private void DestroyThis()
        {
            if (Fsm == null) return;
            Unbind();
            Model.Get<List<FSM>>("playerfsms")?.Remove(Fsm);
        }
    }
}
