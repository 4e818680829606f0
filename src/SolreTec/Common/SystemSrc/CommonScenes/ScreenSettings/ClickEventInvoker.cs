/*
 * Forwards every pointer click on this object to the model's event manager as an OnClickEvent with
 * no arguments.
 */
using static org.ElvoMex.Core.Settings;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SolreTec.Common.SystemSrc.CommonScenes.ScreenSettings
{
    public class ClickEventInvoker : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            Model.EventManager.Invoke("OnClickEvent");
        }
    }
}
