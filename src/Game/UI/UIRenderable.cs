/*
 * Applies one set of stencil settings to the materials of the renderers under this object, so a
 * stencil-based render area can mask it. Bounds caches the object's own RectTransform in Awake,
 * while CollisionRect exposes a separately assigned rect.
 */
using UnityEngine;

public class UIRenderable : MonoBehaviour {
    public RectTransform Bounds { get; private set; }

    private Material[] _objectMaterials;

    [SerializeField]
    private RectTransform _collisionRect;

    /// <summary>
    /// Returns the rect transform collider for this renderable.
    /// </summary>
    public RectTransform CollisionRect {
        get { return this._collisionRect; }
    }

    private void Awake() {
        this.Bounds = this.GetComponent<RectTransform>();
    }

    public void SetStencilInfo(ValidRenderArea.StencilInfo stencilInfo) {
        // Materials are gathered on the first call and reused afterwards, so renderers added later
        // are not picked up; an object with no renderers rescans on every call.
        if (this._objectMaterials == null || this._objectMaterials.Length == 0) {
            Renderer[] renderers = this.GetComponentsInChildren<Renderer>();

            this._objectMaterials = new Material[renderers.Length];

            for (int i = 0; i < renderers.Length; i++) {
                // Reading Renderer.material gives each renderer its own copy of its first
                // material, so these stencil writes leave the shared asset untouched.
                this._objectMaterials[i] = renderers[i].material;
            }
        }

        int materialCount = this._objectMaterials.Length;

        for (int i = 0; i < materialCount; ++i) {
            Material material = this._objectMaterials[i];
            material.SetInt(ValidRenderArea.ShaderStencilPropertyIDs.StencilCompID, stencilInfo.CompareFunction);
            material.SetInt(ValidRenderArea.ShaderStencilPropertyIDs.StencilOpID, stencilInfo.StencilOperation);
            material.SetInt(ValidRenderArea.ShaderStencilPropertyIDs.StencilReferenceValueID, stencilInfo.ReferenceValue);
            material.SetInt(ValidRenderArea.ShaderStencilPropertyIDs.StencilReadMask, stencilInfo.ReadMask);
            material.SetInt(ValidRenderArea.ShaderStencilPropertyIDs.StencilWriteMask, stencilInfo.WriteMask);
        }
    }
}
