/*
 * Publishes this object's transform to the shared model under a per-player key whenever Index is
 * set, so others can look up each seat's anchor.
 */
using SolreTec.Common.Tools.Indexing;
using org.ElvoMex.Core;
using static org.ElvoMex.Core.Settings;
using UnityEngine;

namespace RocketGame.UI.Players
{
    public class PlayerAnchor : MonoBehaviour, IIndexed
    {
        private int _index;

        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                Model.Set($"P{_index}Anchor", transform);
            }
        }
    }
}
