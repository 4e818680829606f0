/*
 * On start, fills three serialized text fields with the processor type, operating system and
 * memory size from Unity's SystemInfo, each formatted through a translation key.
 */
using org.ElvoMex.Core.Translation;
using TMPro;
using UnityEngine;

namespace SolreTec.Common.SystemSrc.Tools
{
    public class SystemCheckerInfo : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _tProcessor;
        [SerializeField]
        private TMP_Text _tRam;
        [SerializeField]
        private TMP_Text _tSystem;
        
        private void Start()
        {
            _tProcessor.text = Text.Get("app.system_info.processor", SystemInfo.processorType);
            _tSystem.text = Text.Get("app.system_info.operating_system", SystemInfo.operatingSystem);
            // Unity reports systemMemorySize in megabytes.
            _tRam.text = Text.Get("app.system_info.ram", SystemInfo.systemMemorySize);
        }
    }
}
