/*
 * Feeds a projection matrix to each prop's material that is the camera's own, with one element
 * replaced by the prop's depth.
 */
using SBM;
using UnityEngine;

namespace Source.Game.Graphics
{
    public class Prop : SBMBehaviour
    {
        private static readonly int CustomProjectionMatrixID = Shader.PropertyToID("_customProjectionMatrix");
        private Renderer _renderer;

        private void Start()
        {
            _renderer = GetComponent<Renderer>();
        }

        public void RenderProp(Camera camera)
        {
            if (camera != null && _transform != null)
            {
                Matrix4x4 matrix = camera.projectionMatrix;
                Vector4 row = matrix.GetRow(3);
                // In a standard perspective matrix row 3 is (0, 0, -1, 0), so a prop at z = -10
                // gets (0, 0, -1, 10).
                row.w = Mathf.Abs(_transform.position.z);
                matrix.SetRow(3, row);

                // The matrix goes into the shared material, so renderers sharing that material see
                // whichever prop wrote last.
                _renderer.sharedMaterial.SetMatrix(CustomProjectionMatrixID, matrix);
            }
        }
    }
}
