/*
 * Exports a bare SceneAnchor holding only the position, the GameObject name and the inspector Tag,
 * and draws no gizmo.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor;

public class EmptySceneAnchor : SceneAnchorBase<SceneAnchor>
{
}
