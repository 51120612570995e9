// Stand-in for Unity's UnityEngine.U2D (SpriteAtlas, SpriteAtlasManager). No art is packed here:
// an atlas holds no sprites, and no late-bound atlas is ever requested.
using System;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public int spriteCount => 0;

        /// <summary>The packed sprite of that name; null, as the atlas holds none.</summary>
        public Sprite GetSprite(string name) => null;
    }

    public class SpriteAtlasManager
    {
#pragma warning disable CS0067 // Unity raises it when a scene needs an atlas that is not loaded; scenes hold no atlases here
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;
#pragma warning restore CS0067
    }
}
