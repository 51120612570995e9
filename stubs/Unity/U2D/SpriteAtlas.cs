// Stand-in for Unity's UnityEngine.U2D (SpriteAtlas, SpriteAtlasManager). No art is packed here: an atlas
// holds the blank sprites the host packs into it (Host.PackSprites, as Unity's build packs an atlas's
// sprites), none by default, and no late-bound atlas is ever requested.
using System;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal Sprite[] m_PackedSprites = new Sprite[0];

        public int spriteCount => m_PackedSprites.Length;

        /// <summary>The packed sprite of that name, else null.</summary>
        public Sprite GetSprite(string name) => Array.Find(m_PackedSprites, sprite => sprite.name == name);
    }

    public class SpriteAtlasManager
    {
#pragma warning disable CS0067 // Unity raises it when a scene needs an atlas that is not loaded; scenes hold no atlases here
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;
#pragma warning restore CS0067
    }
}
