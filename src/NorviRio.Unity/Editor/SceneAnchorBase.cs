/*
 * The non-generic base lets callers gather mixed anchor components and call CreateAnchor on each
 * one. The generic base builds the typed anchor, and subclasses extend it by overriding
 * CreateSceneAnchor and calling base first.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor;

public abstract class SceneAnchorBase : MonoBehaviour
{
    public string Tag = string.Empty;

    public abstract SceneAnchor CreateAnchor();
}

public abstract class SceneAnchorBase<T> : SceneAnchorBase where T : SceneAnchor, new()
{
    public virtual T CreateSceneAnchor()
    {
        T anchor = new T();
        // Only x and y are kept, and the transform's z is dropped.
        anchor.Position = new Vector2D(transform.position.x, transform.position.y);
        anchor.Name = gameObject.name;
        anchor.Tag = Tag;
        
        return anchor;
    }

    public override SceneAnchor CreateAnchor()
    {
        return CreateSceneAnchor();
    }
}
