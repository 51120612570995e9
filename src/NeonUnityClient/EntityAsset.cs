/*
 * Keeps an INetworkedEntity instance inside a Unity asset by storing it as JSON text in
 * SerializedInfo, with its type name in TypeName. ChangeType swaps in a new instance and MarkDirty
 * sets a flag; OnBeforeSerialize then copies the asset name and EntityGUID into the instance and
 * rewrites the JSON, doing nothing while the flag is clear. OnAfterDeserialize rebuilds the
 * instance from that JSON on load, and UpdateSerialize forces the rewrite at once.
 */
using System;
using Neon.Core.Entities;
using Neon.Core.Utils;
using SBM.DependencyInjection.Installers;
using Newtonsoft.Json;
using UnityEngine;

namespace NeonUnityClient
{
    /// <summary>
    /// Scriptable object testing entity asset. 
    /// </summary>
    [CreateAssetMenu(fileName = "NewEntityAsset", menuName = "Neon/EntityAsset")]
    public class EntityAsset : ScriptableObject, ISerializationCallbackReceiver
    {
        public string TypeName;
        public GameObject Facade;
        public string SerializedInfo;

        public string EntityGUID;

        /// <summary>
        /// Not saved by Unity; rebuilt from SerializedInfo on load, and null if that fails.
        /// </summary>
        [NonSerialized] private INetworkedEntity _entityInstance;
        [NonSerialized] private bool _isDirty;

        public object EntityInstance => _entityInstance;

        public void ChangeType(Type newType)
        {
            // A call with the instance's current type keeps the existing object and its values.
            if (_entityInstance == null ||
                _entityInstance.GetType() != newType)
            {
                // Activator.CreateInstance needs a public parameterless constructor, and the cast
                // throws if newType does not implement INetworkedEntity.
                _entityInstance = (INetworkedEntity)Activator.CreateInstance(newType);
                TypeName = newType.AssemblyQualifiedName;
                MarkDirty();
            }
        }

        public void MarkDirty()
        {
            _isDirty = true;
        }

        public void UpdateSerialize()
        {
            MarkDirty();
            OnBeforeSerialize();
        }

        #region Serialization callbacks

        public void OnAfterDeserialize()
        {
            try
            {
                // TypeNameHandling.Auto honours the $type entries that OnBeforeSerialize writes
                // with TypeNameHandling.All, so the concrete class is rebuilt behind the
                // interface.
                _entityInstance = (INetworkedEntity)JsonConvert.DeserializeObject(SerializedInfo, typeof(INetworkedEntity), new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    Formatting = Formatting.Indented
                });
            }
            catch
            {
                // A null or malformed SerializedInfo ends here, so a failed load leaves no
                // instance instead of throwing out of the callback.
                _entityInstance = null;
            }
        }

        public void OnBeforeSerialize()
        {
            if (!_isDirty)
            {
                return;
            }

            // Json serializer may need to create a deep copy of the instance to get its concrete type
            // The copy will fire this callback, so only inject updated info when necessary

            if (_entityInstance != null)
            {
                _entityInstance.Name = base.name;
                _entityInstance.GUID = EntityGUID;
                TypeName = _entityInstance.GetType().AssemblyQualifiedName;
            }
            else
            {
                TypeName = null;
            }

            try
            {
                // TypeNameHandling.All writes the $type metadata the load side needs;
                // DefaultValueHandling.Ignore omits members at their default values. A null
                // instance is written as the JSON text null.
                SerializedInfo = JsonConvert.SerializeObject(_entityInstance, new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.All,
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
            }
            catch (Exception e)
            {
                // On failure SerializedInfo keeps its previous text, yet the flag below is still
                // cleared.
                Debug.LogWarning($"Failed to serialize entity: {e}");
            }

            _isDirty = false;
        }

        #endregion
    }
}
