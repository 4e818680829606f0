using org.ElvoMex.Core;
using TMPro;
using UnityEngine;

namespace SolreTec.Common.GameComponents.GameEvent.Popup
{
    /// <summary>
    /// A seat's popup: Show fills the texts and activates it; subclasses animate and hide it.
    /// </summary>
    public abstract class APlayerPopup : MonoBehaviourTool
    {
        [SerializeField] private TMP_Text _title;
        [SerializeField] private TMP_Text _value;

        public virtual void Show(string title, string value, int playerIndex)
        {
            gameObject.SetActive(true);
            _title.text = title;
            _value.text = value;
        }
    }
}
