/*
 * Shows, under a container, the prefab for the game type currently selected in the model. Each
 * type's prefab is instantiated once and cached, and the cached instances are toggled so only the
 * selected one is active. It refreshes on Awake and whenever the selection-changed event fires.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Tools.Indexing;

namespace SolreTec.Common.StellarPrefabs
{
    public class GamePrefabItem : Binder
    {
        [SerializeField] private GamePrefabCollection _gamePrefabCollection;
        [SerializeField] private Transform _container;
        [SerializeField] private EGameType _defaultValue;

        private Dictionary<EGameType, GameObject> _stellarObjectsCache = new Dictionary<EGameType, GameObject>();

        public GamePrefabItem()
        {
            AddAwake(OnCurrentSelectedGameChanged);
        }

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind("OnCurrentSelectedGameChanged", OnCurrentSelectedGameChanged);
        }

        private void OnCurrentSelectedGameChanged()
        {
            // Uses the inspector default when the model has no selected game.
            EnableObject(Model.Get("CurrentSelectedGame", _defaultValue));
        }

        private void EnableObject(EGameType gameType)
        {
            if (!_stellarObjectsCache.ContainsKey(gameType))
            {
                var prefabObject = _gamePrefabCollection.GetObject(gameType);
                // A type without a prefab is not cached, so the loop below deactivates every
                // cached instance and nothing is shown.
                if (prefabObject != null)
                {
                    _stellarObjectsCache.Add(gameType, Instantiate(prefabObject, _container));
                }
            }

            foreach (var item in _stellarObjectsCache)
            {
                item.Value.SetActive(item.Key == gameType);
            }
        }
    }
}
