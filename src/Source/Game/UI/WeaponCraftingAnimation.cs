/*
 * Plays a one-shot crafting animation. It copies the given image's sprite onto the slam image,
 * moves that image in front of its siblings and fires the animator's Craft trigger. When the
 * sequence-done relay signals the end, it raises CraftingAnimationCompleteEvent. Calls made while
 * an animation is playing are ignored.
 */
using Source.Core.Util;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public class WeaponCraftingAnimation : MonoBehaviour
    {
        [SerializeField]
        private Image _weaponSlamRoot = null;

        [SerializeField]
        private Animator _animator = null;

        [SerializeField]
        private AE_SequenceDone _sequenceDone;

        public CraftingAnimationComplete CraftingAnimationCompleteEvent;

        private bool _isPlaying = false;

        public void StartCraftingAnimation(Image weaponImage)
        {
            if (!_isPlaying)
            {
                _isPlaying = true;
                _weaponSlamRoot.sprite = weaponImage.sprite;
                _weaponSlamRoot.rectTransform.SetAsLastSibling();

                _animator.SetTrigger("Craft");

                // Removed again in OnSequenceDone, so each play holds only one subscription.
                _sequenceDone.SequenceDone += OnSequenceDone;
            }
        }

        private void OnSequenceDone()
        {
            CraftingAnimationCompleteEvent?.Invoke();

            _isPlaying = false;

            _sequenceDone.SequenceDone -= OnSequenceDone;
        }
    }
}
