/*
 * Looks up layer indices by name once, during static initialization. An unknown name yields -1.
 */
using UnityEngine;

namespace Source.Game.Util
{
    public static class LayerMaskIDs
    {
        public static readonly int BackgroundUI = LayerMask.NameToLayer("BackgroundUI");

        public static readonly int ThreeDUI = LayerMask.NameToLayer("3DUI");
    }
}
