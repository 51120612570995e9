/*
 * Scrolls a renderer's texture by writing one shader vector per frame, in edit mode too. Start
 * caches the Renderer and a property block; Update fills the block and writes it back rather than
 * editing the material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TextureScroller : MonoBehaviour
{
    private static readonly int _textureParamPropertyID = Shader.PropertyToID("_TextureParameters");
    private MaterialPropertyBlock _propertyBlock;
    private Renderer _renderer;
    [SerializeField]
    private Vector4 _textureParameters = new Vector4(0, 0, 1, 1);

    void Start()
    {
        _propertyBlock = new MaterialPropertyBlock();
        _renderer = GetComponent<Renderer>();

        if (_renderer == null)
        {
            Debug.LogError("No Renderer Is Present On This GameObject");
        }
    }

    private void Update()
    {
        if (_renderer != null && _propertyBlock !=null)
        {
            // Reading first keeps other values already set on this renderer's block.
            _renderer.GetPropertyBlock(_propertyBlock);
            // With x = 0.5, at Time.time 4 the first component is 2.
            _propertyBlock.SetVector(_textureParamPropertyID, new Vector4(_textureParameters.x * Time.time, _textureParameters.y * Time.time, _textureParameters.z, _textureParameters.w));
            _renderer.SetPropertyBlock(_propertyBlock);
        }
    }
}
