/*
 * On start, hides the serialized error panel and changes straight to the ScreenSelector scene.
 */
using org.ElvoMex.Tools;
using UnityEngine;

namespace SolreTec.Common.SystemSrc.Tools
{
    public class DeviceChecker : MonoBehaviour
    {
        [SerializeField]
        private GameObject _errorPanel;
        
        private void Start()
        {
            _errorPanel.SetActive(false);
            SceneLogger.ChangeScene("ScreenSelector");
        }
    }
}
