/*
 * Each frame, writes one float shader property on a renderer, interpolated between start and end
 * by value. It goes through a MaterialPropertyBlock, so the shared material asset stays unchanged.
 */
using UnityEngine;

public class AE_LerpMaterialProperty : MonoBehaviour
{
    [SerializeField]
    private Renderer _renderer;

    [SerializeField]
    private string _materialAttrubute;

    [SerializeField]
    private float _startValue;

    [SerializeField]
    private float _endValue;

    private int _matID;
    private MaterialPropertyBlock _materialPropertyBlock;

    public float value;

    private void Start()
    {
        _matID = Shader.PropertyToID(_materialAttrubute);
        _materialPropertyBlock = new MaterialPropertyBlock();
    }

    void Update()
    {
        float v = Mathf.Lerp(_startValue, _endValue, value);
        // Reading the current block first keeps any other per-renderer overrides already stored on
        // it.
        _renderer.GetPropertyBlock(_materialPropertyBlock);

        _materialPropertyBlock.SetFloat(_matID, v);
        _renderer.SetPropertyBlock(_materialPropertyBlock);
    }
}
