/*
 * Response module whose handler only reads the double-game part of a response into a local.
 */
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace FruitSlots.InternalFruit
{
    public class GameClientDoubleModule : AGameClientModule
    {
        public override void OnResponseHandler(PClientResponse res)
        {
            var doubleRes = res.Double;
        }
    }
}
