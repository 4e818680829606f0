/*
 * Registers the shared fruit-slot client as a GameClient handler when this component starts.
 */
using org.ElvoMex.Core;
using SolreTec.Common.Internal.Client;
using UnityEngine;

namespace FruitSlots.InternalFruit
{
    public class FruitGameClientRegister : MonoBehaviour
    {
        void Start()
        {
            GameClient.Instance.RegisterHandler(FruitGameClient.Instance);
        }
    }
}
