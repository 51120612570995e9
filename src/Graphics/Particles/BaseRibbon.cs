using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using Source.Game.Graphics;

/// <summary>
/// The base class for any ribbon that needs to be rendered.
/// </summary>
public class BaseRibbon : MonoBehaviour
{
    protected Dictionary<int, MeshBuffer> _bufferMap;

    #region Unity Functions

    /// <summary>
    /// Initialization
    /// </summary>
	void Awake()
	{
        _bufferMap = new Dictionary<int, MeshBuffer>();
	}

    /// <summary>
    /// Cleanup of resources
    /// </summary>
    void OnDestroy()
    {
        if (_bufferMap != null)
        {
            _bufferMap.Clear();
        }
        _bufferMap = null;
    }

    #endregion
}
