/*
 * Button form of a player sector. It plays a click animation, shows a disabled overlay while
 * inactive, and drives the active highlight from the base class's selection flags.
 */
using FruitSlots._SRC.Sectors;
using org.ElvoMex.Core;
using AnimCore = org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using UnityEngine;
using UnityEngine.UI;

namespace FruitSlots._SRC
{
    public class FruitPlayerSectorButton : FruitPlayerSector
    {
        [SerializeField] private AnimCore.AxAnim _clickAnim;
        [SerializeField] private AnimCore.AxAnim _activeAnim;
        [SerializeField] private AnimCore.AxAnim _disableObj;
        
        protected override void PlayClick()
        {
            _clickAnim.Play();
        }

        protected override void SetInactiveState()
        {
            _activeAnim.Stop();
            _disableObj.Play();
        }

        protected override void SetActiveState()
        {
            // When the sector becomes active, the highlight shows only if it is already selected.
            if (IsAlreadySelect)
            {
                _activeAnim.Play();
            }
            else
            {
                _activeAnim.Stop();
            }
            _disableObj.Stop();
        }

        protected override void SetSelector(bool isEnable)
        {
            base.SetSelector(isEnable);
            
            // Selector changes only move the highlight while the sector is active, so inactive
            // sectors keep the disabled look.
            if(!IsAlreadyActive)
                return;
            
            if (isEnable)
            {
                _activeAnim.Play();
            }
            else
            {
                _activeAnim.Stop();
            }
        }
    }
}
