using UnityEngine;

namespace NeonUnityClient
{
    /// <summary>
    /// Scriptable object listing entity assets. 
    /// </summary>
    [CreateAssetMenu(fileName = "NewEntityManifest", menuName = "Neon/EntityManifest")]
    public class EntityManifest : ScriptableObject
    {
        public EntityAsset[] Entities;
    }
}
