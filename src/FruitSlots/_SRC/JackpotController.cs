using SolreTec;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC
{
    /// <summary>
    /// One jackpot's name and amount; shown once it has a value.
    /// </summary>
    public class JackpotController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _name;
        [SerializeField] private TMP_Text _value;

        public void SetValue(string name, ulong value)
        {
            _name.text = name;
            _value.text = ((long)value).FormatValue();
            SetActive(true);
        }

        public void SetActive(bool active) => gameObject.SetActive(active);
    }
}
