/*
 * Pairs a player colour with data of any type T. Both are serialized by the engine and are
 * read-only after construction.
 */
using System;
using UnityEngine;

namespace SolreTec.Common.GameComponents.Colors
{
    [Serializable]
    public class PlayerColorData<T>
    {
        [SerializeField] private EPlayerColor _type;
        [SerializeField] private T _data;

        public PlayerColorData(EPlayerColor type, T data)
        {
            _type = type;
            _data = data;
        }

        public EPlayerColor Type => _type;
        public T Data => _data;
    }
}
