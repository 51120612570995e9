/*
 * Wraps a SpriteAtlas for medals and exposes the sprite name MysteryMedalAsset as a shared
 * constant.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    public sealed class MedalsAtlas : Atlas
    {
        public const string MysteryMedalAsset = "MedalMissing";

        public MedalsAtlas(SpriteAtlas atlas)
            : base(atlas)
        {
        }
    }
}
