using org.ElvoMex.Core;
using SolreTec.Common.Tools.Indexing;
using UnityEngine;

namespace SolreTec.Common.GameComponents.GameEvent.Popup
{
    /// <summary>
    /// Shows a seat's money events, one popup per EGameEventType in its order; a missing popup
    /// shows nothing.
    /// </summary>
    public class PlayerPopupController : MonoBehaviour, IIndexed
    {
        [SerializeField] private APlayerPopup[] _popups;

        public int Index { get; set; }

        public void Show(EGameEventType type, string title, long value, string sound)
        {
            var popup = (int)type < _popups.Length ? _popups[(int)type] : null;
            if (popup == null) return;
            Settings.Model.EventManager.Invoke("OnSoundManagerPlay", sound);
            popup.Show(title, GameUtils.GetFormattedValueString(value), Index);
        }
    }
}
