/*
 * Shows a string over a backing label of '8' characters that is at least _minDigits long, copying
 * the first '.' into the backing label at the same index, or the first ',' if there is no '.'.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
	/// <summary>
	/// Text with a segment display background of eights.
	/// </summary>
	public class DigitalText : MonoBehaviour
	{
		[SerializeField]
		private TMP_Text _text;
		[SerializeField]
		private TMP_Text _textBack;
		[SerializeField]
		private int _minDigits;

		public void SetText(string text)
		{
			_text.text = text;
			// Example: "12.5" with _minDigits 6 gives length 6, and the backing label becomes
			// "88.888".
			var length = Mathf.Max(_minDigits, text.Length);
			var back = new StringBuilder(new string('8', length));
			var separatorIndex = text.IndexOf('.');
			if (separatorIndex >= 0)
			{
				back[separatorIndex] = '.';
			}
			else
			{
				separatorIndex = text.IndexOf(',');
				if (separatorIndex >= 0)
				{
					back[separatorIndex] = ',';
				}
			}

			_textBack.text = back.ToString();
		}
	}
}
