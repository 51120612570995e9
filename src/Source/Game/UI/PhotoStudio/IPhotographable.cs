/*
 * GetSubject takes a parent Transform and returns a GameObject.
 */
using UnityEngine;

namespace Source.Game.UI.PhotoStudio
{
    public interface IPhotographable
    {
        GameObject GetSubject(Transform parent);
    }
}
