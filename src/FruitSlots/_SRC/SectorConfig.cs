/*
 * Asset created from the editor menu that holds sector look settings. It covers idle and win
 * timings, curves for icon scale, glow and shine location, a shine gradient, the default and
 * highlight sector colours, and the frame, background, lucky and icon sprites.
 */
using UnityEngine;

namespace FruitSlots._SRC
{
    [CreateAssetMenu(menuName = "EvleNor/SectorConfig", fileName = "SectorConfig")]
    public class SectorConfig : ScriptableObject
    {
        /// <summary>
        /// field: SerializeField serializes the auto-property's backing field, so values set in the
        /// inspector are kept while code can only read them.
        /// </summary>
        [field: SerializeField] public float DarkenIdleTime { get; private set; }
        [field: SerializeField] public float HighlightIdleTime { get; private set; }
        
        [field: SerializeField] public float Time { get; private set; }
        [field: SerializeField] public float WinTime { get; private set; }
        
        /// <summary>
        /// Curves are evaluated by the code that reads them; their time and value ranges come from
        /// the asset.
        /// </summary>
        [field: SerializeField] public AnimationCurve IconScale { get; private set; }
        [field: SerializeField] public AnimationCurve IconScaleIdleAnim { get; private set; }
        [field: SerializeField] public AnimationCurve WinIconScale { get; private set; }
        [field: SerializeField] public AnimationCurve HighlightGlowEffect { get; private set; }
        [field: SerializeField] public AnimationCurve HighlightIdleGlowEffect { get; private set; }
        [field: SerializeField] public AnimationCurve ShineLocation { get; private set; }
        [field: SerializeField] public Gradient ShineColor { get; private set; }
        
        [field: SerializeField] public Color DefaultSectorColor { get; private set; }
        [field: SerializeField] public Color HighlightSectorColor { get; private set; }
        
        [field: SerializeField] public Sprite NormalFrame { get; private set; }
        [field: SerializeField] public Sprite NormalBackground { get; private set; }
        [field: SerializeField] public Sprite BlueLuckyBack { get; private set; }
        [field: SerializeField] public Sprite BlueLuckyWin { get; private set; }
        [field: SerializeField] public Sprite PurpleLuckyBack { get; private set; }
        [field: SerializeField] public Sprite PurpleLuckyWin { get; private set; }
        
        [field: SerializeField] public Sprite WinBackground { get; private set; }
        [field: SerializeField] public Sprite WinFrame { get; private set; }
        
        /// <summary>
        /// Sprite array whose length and indexing are set by the asset.
        /// </summary>
        [field: SerializeField] public Sprite[] SectorSprites { get; private set; }
    }
}
