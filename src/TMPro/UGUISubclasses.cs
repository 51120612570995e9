using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Removing all culling efforts from UGUI components
/// </summary>
public class SBM_Image : Image
{
    /// <summary>
    /// An empty override means this image is never culled against the clip rect.
    /// </summary>
    public override void Cull(Rect clipRect, bool validRect)
    {
    }
}

namespace TMPro
{
    public class SBM_TMPUGUI : TextMeshProUGUI
    {
        /// <summary>
        /// Like SBM_Image, this text is never culled against the clip rect.
        /// </summary>
        public override void Cull(Rect clipRect, bool validRect)
        {

        }
    }
}
