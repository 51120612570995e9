/*
 * Moves an object onto a shared batch material and rebuilds its sprite from one rectangle of that
 * material's texture, identified by a serialized batch id.
 */
using UnityEngine;

namespace Source.Game.Util
{
    public class BaseBatchObject : MonoBehaviour, IBatchObject
    {
        [SerializeField]
        private string _batchId;

        public string BatchID => _batchId;

        public void SetBatchInfo(Material batchMaterial, RegionAtlas regionInfo)
        {
            Renderer renderer = GetComponent<Renderer>();

            if (renderer != null)
            {
                SpriteRenderer spriteRenderer = renderer as SpriteRenderer;

                renderer.material = batchMaterial;
                // The rectangle is in texture pixels. The pivot expression always reduces to 0.5
                // on each axis, which is the sprite's center: a width of 64 gives 32 / 64 = 0.5.
                // The sprite uses 32 pixels per world unit.
                spriteRenderer.sprite = Sprite.Create(batchMaterial.mainTexture as Texture2D,
                                                        new Rect(regionInfo._x, regionInfo._y, regionInfo._width, regionInfo._height),
                                                        new Vector2(regionInfo._width * 0.5f / regionInfo._width, regionInfo._height * 0.5f / regionInfo._height),
                                                        32.0f, 0, SpriteMeshType.Tight);
            }
            else
            {
                // When no Renderer is found, the object is left unchanged apart from this log.
                Debug.LogErrorFormat("{0} does not own a renderer component.", name);
            }
        }
    }
}
