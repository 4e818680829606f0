using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// Items are the T components under the pool. GetItem hands out an inactive one, activated,
    /// or a new copy of the first item when all are in use.
    /// </summary>
    public class ObjectPool<T> : MonoBehaviourTool where T : Component
    {
        private List<T> _items;

        public T GetItem()
        {
            _items ??= GetComponentsInChildren<T>(true).ToList();
            var item = _items.FirstOrDefault(i => !i.gameObject.activeSelf);
            if (item == null)
            {
                item = Instantiate(_items[0], transform);
                _items.Add(item);
            }
            item.gameObject.SetActive(true);
            return item;
        }
    }
}
