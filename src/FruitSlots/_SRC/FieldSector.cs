/*
 * Drives the look of one slot field cell: icon scale, frame and background sprites, an animator
 * win flag, and glow and shine values on a private copy of the glow material. StartThis must run
 * before any other method, since it makes that material copy and records the icon's resting scale
 * that the scale animations are based on. The animation methods replace Path with a new eased
 * path, and ResetThis also clears the running one first. Lucky types get their own background
 * sprites in ResetThis and Forever. IsLucky keeps the background unchanged when a highlight path
 * ends.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;
using UnityEngine.UI;

namespace FruitSlots._SRC
{
	public class FieldSector : MonoBehaviourTool
	{
		[SerializeField] private Image icon;
		[SerializeField] private Image frame;
		[SerializeField] private Image background;
		[SerializeField] private Animator animator;
		[SerializeField] private Image _bgGlow;
		[SerializeField] private SectorConfig sectorConfig;
		public bool IsLucky = false;
		private Material _material;

		public EFruitsType currentType;
		private Vector3 _targetScale;

		public FieldSector()
		{
			AddStart(StartThis);
		}

		private void StartThis()
		{
			// Copied so glow and shine changes on this cell do not alter other images that share
			// the same material.
			_material = new Material(_bgGlow.material);
			_bgGlow.material = _material;
			// Captured once as the base scale; later animations lerp back to it or multiply it by
			// a curve value.
			_targetScale = icon.transform.localScale;
		}

		public void SetHighlight(bool value)
		{
			// Only true starts the idle glow; false leaves whatever path is running untouched.
			if (value)
			{
				HighlightIdle();
			}
		}

		public void ResetThis()
		{
			Path?.Clear();
			animator.SetBool("IsWin", false);
			frame.sprite = sectorConfig.NormalFrame;

			// Scales from wherever an interrupted animation left the icon back to its resting
			// scale over 0.2 seconds.
			var initScale = icon.transform.localScale;
			Path = EasingPath.EasingLinear(new CPath(), 0.2f, 0, 1, (t) =>
			{
				icon.transform.localScale = Vector3.Lerp(initScale, _targetScale, t);
			});
			
			_material.SetColor("_ShineColor", sectorConfig.ShineColor.Evaluate(0));
			_material.SetFloat("_Glow", sectorConfig.HighlightGlowEffect.Evaluate(0));
			switch (currentType)
			{
				case EFruitsType.LuckyBlue: background.sprite = sectorConfig.BlueLuckyBack;
					break;
				case EFruitsType.LuckyPurple: background.sprite = sectorConfig.PurpleLuckyBack;
					break;
				default: background.sprite = sectorConfig.NormalBackground;
					break;
			}
		}


		private void HighlightIdle()
		{
			Path = EasingPath.EasingLinear(new CPath(), sectorConfig.HighlightIdleTime, 0, 2, (t) =>
				{
					_material.SetFloat("_Glow", sectorConfig.HighlightIdleGlowEffect.Evaluate(t));
				})
				.Action(() =>
				{
					frame.sprite = sectorConfig.NormalFrame;
					if (IsLucky)
					{
						return;
					}

					background.sprite = sectorConfig.NormalBackground;
				});
		}

		public void Highlight(float? time = null)
		{
			// A null time falls back to the configured duration; for example, Highlight() uses
			// sectorConfig.Time while Highlight(0.5f) uses 0.5.
			Path = EasingPath.EasingLinear(new CPath(), time ?? sectorConfig.Time, 0, 1, (t) =>
				{
					_material.SetFloat("_Glow", sectorConfig.HighlightGlowEffect.Evaluate(t));
					icon.transform.localScale = _targetScale * sectorConfig.IconScale.Evaluate(t);
				})
				.Action(() =>
				{
					frame.sprite = sectorConfig.NormalFrame;
					if (IsLucky)
					{
						return;
					}

					background.sprite = sectorConfig.NormalBackground;
				});
		}

		public void Forever()
		{
			frame.sprite = sectorConfig.WinFrame;
			switch (currentType)
			{
				// Lucky cells leave the animator win flag off and only swap to their lucky win
				// backgrounds.
				case EFruitsType.LuckyBlue:
					background.sprite = sectorConfig.BlueLuckyWin;
					break;
				case EFruitsType.LuckyPurple:
					background.sprite = sectorConfig.PurpleLuckyWin;
					break;
				default:
					animator.SetBool("IsWin", true);
					background.sprite = sectorConfig.WinBackground;
					break;
			}

			Path = EasingPath.EasingLinear(new CPath(true), sectorConfig.WinTime, 0, 1, (t) =>
			{
				_material.SetColor("_ShineColor", sectorConfig.ShineColor.Evaluate(t));
				_material.SetFloat("_ShineLocation", sectorConfig.ShineLocation.Evaluate(t));
				icon.transform.localScale = _targetScale * sectorConfig.WinIconScale.Evaluate(t);

				// Frame and background fade from the highlight colour to the default colour as t
				// goes from 0 to 1.
				frame.color = Color.Lerp(sectorConfig.HighlightSectorColor, sectorConfig.DefaultSectorColor, t);
				background.color = Color.Lerp(sectorConfig.HighlightSectorColor, sectorConfig.DefaultSectorColor, t);
			});
		}
	}
}
