/*
 * Subclass of Unity's ScrollRect whose startup runs through the base ScrollRect.Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public sealed class SBMScrollRect : ScrollRect
    {
        private const int WindowsScrollMultiplier = 32;
        private const int MacScrollMultiplier = 8;

        protected override void Awake()
        {
            base.Awake();

            if(Application.isPlaying)
            {
            }
        }
    }
}
