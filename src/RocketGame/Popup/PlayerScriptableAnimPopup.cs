/*
 * Shows a jackpot popup for one player and then hides it on a timer. Show plays the open
 * animation, sets the model flag P{index}JackpotShow and plays the jackpot sound. After timeAnim
 * seconds it plays the close animation, clears the flag, fades the canvas group and deactivates
 * the object.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec.Common.GameComponents.GameEvent.Popup;
using UnityEngine;
using UnityEngine.UI;
using EasingPath = org.ElvoMex.Core.Path.EasingPath;
using Path = org.ElvoMex.Core.Path;

namespace RocketGame.Popup
{
    public class PlayerScriptableAnimPopup : APlayerPopup
    {
        [SerializeField] private AxAnim openAnim;
        [SerializeField] private AxAnim closeAnim;
        [SerializeField] private CanvasGroup alphaEffect;
        [SerializeField] private float timeAnim;
        [SerializeField] private float timeDisable;

        public override void Show(string title, string value, int playerIndex)
        {
            base.Show(title, value, playerIndex);
            openAnim.Play();
            Model.Set($"P{playerIndex}JackpotShow", true);
            alphaEffect.alpha = 1;
            Model.EventManager.Invoke(DEventManager.OnSoundManagerPlay, "jackpot");

            Path = org.ElvoMex.Core.Path.CPath.Create().Wait(timeAnim)
                .Action(() =>
                {
                    closeAnim.Play();
                    Model.Set($"P{playerIndex}JackpotShow", false);
                    // The fade runs on its own path over 75% of timeDisable, so with timeDisable 2
                    // the alpha reaches 0 at 1.5 s, before the object is deactivated at 2 s.
                    EasingPath.EasingLinear(CreateNewPath(false), timeDisable * .75f, 1, 0,
                        new Path.CPathEasingAction(f => { alphaEffect.alpha = f; }));
                })
                .Wait(timeDisable)
                .Action(() => gameObject.SetActive(false));
        }
    }
}
