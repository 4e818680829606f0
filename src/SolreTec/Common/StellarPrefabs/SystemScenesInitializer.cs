/*
 * Displays, under a container, the prefab for the currently selected game as read from
 * CommonUtils.CurrentSelectedGame. Each game type's prefab is instantiated once, and only the
 * selected instance is kept active.
 */
using System.Collections.Generic;
using UnityEngine;
using org.ElvoMex.Core;
using SolreTec.Common.SystemSrc;

namespace SolreTec.Common.StellarPrefabs
{
    public class SystemScenesInitializer : Binder
    {
        [SerializeField] private GamePrefabCollection _gamePrefabCollection;
        [SerializeField] private Transform _container;
        [SerializeField] private EGameType _defaultValue;
        
        private Dictionary<EGameType, GameObject> _stellarObjectsCache = new Dictionary<EGameType, GameObject>();

        public SystemScenesInitializer()
        {
            AddStart(StartThis);
        }

        private void StartThis()
        {
            // Applies the current selection once before subscribing, so the right object shows
            // even if no change event ever fires.
            OnCurrentSelectedGameChanged();
            AutoBind("OnCurrentSelectedGameChanged", OnCurrentSelectedGameChanged);
        }

        private void OnCurrentSelectedGameChanged()
        {
            EnableObject(CommonUtils.CurrentSelectedGame);
        }

        private void EnableObject(EGameType gameType)
        {
            if (!_stellarObjectsCache.ContainsKey(gameType))
            {
                var prefabObject = _gamePrefabCollection.GetObject(gameType);
                // Missing prefabs are not cached; every cached instance is then hidden.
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
