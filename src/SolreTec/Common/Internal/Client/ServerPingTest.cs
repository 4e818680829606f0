/*
 * Unity component that starts a server ping check for its configured URL type without using the
 * saved best address, and ignores the chosen address.
 */
using org.ElvoMex.Tools.Internal;
using UnityEngine;

namespace SolreTec.Common.Internal.Client
{
    public class ServerPingTest : MonoBehaviour
    {
        [SerializeField] private UrlType _urlType;
        
        public void PingStart() {
            var pinger = new ServerPinger(); 
            pinger.Start(_urlType, GetBestAddressCallback, false);
        }

        private void GetBestAddressCallback(ServerAddressData address) {
            
        }
    }
}
