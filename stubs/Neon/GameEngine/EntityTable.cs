// Stand-in for the Neon engine's entity table (GameEngine/GameClient/GameServer.EntityTable): the
// entity templates read from the entity manifest, by name, GUID and spawn id.
// Manifest format (the project's exporter isn't in the repo; this follows EntityAsset's fields): a JSON
// array in spawn-id order of { "Name", "EntityGUID", "TypeName", "SerializedInfo" }, where
// SerializedInfo is the entity serialised by Newtonsoft with TypeNameHandling.All, as EntityAsset does.
using System;
using System.Collections.Generic;
using Neon.Core.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Neon.Core.GameEngine
{
    public class EntityTable
    {
        private readonly List<INetworkedEntity> _templates = new List<INetworkedEntity>();
        private readonly Dictionary<string, INetworkedEntity> _byName = new Dictionary<string, INetworkedEntity>();
        private readonly Dictionary<string, INetworkedEntity> _byGuid = new Dictionary<string, INetworkedEntity>();

        private static readonly JsonSerializerSettings EntitySettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
        };

        public IList<INetworkedEntity> Templates => _templates;

        public void LoadTypes(string manifestText)
        {
            _templates.Clear();
            _byName.Clear();
            _byGuid.Clear();

            JArray entries = JArray.Parse(manifestText);
            for (int i = 0; i < entries.Count; ++i)
            {
                JObject entry = (JObject)entries[i];
                string info = (string)entry["SerializedInfo"];
                string typeName = (string)entry["TypeName"];
                INetworkedEntity template = null;
                if (!string.IsNullOrEmpty(info))
                {
                    Type type = string.IsNullOrEmpty(typeName) ? typeof(INetworkedEntity) : Type.GetType(typeName, true);
                    template = (INetworkedEntity)JsonConvert.DeserializeObject(info, type, EntitySettings);
                }
                if (template != null)
                {
                    template.Name = (string)entry["Name"] ?? template.Name;
                    template.GUID = (string)entry["EntityGUID"] ?? template.GUID;
                    if (template is GameEntity ge)
                        ge.SpawnID = (uint)i;
                    if (template.Name != null)
                        _byName[template.Name] = template;
                    if (template.GUID != null)
                        _byGuid[template.GUID] = template;
                }
                _templates.Add(template);
            }
        }

        public INetworkedEntity FindByName(string name)
        {
            return name != null && _byName.TryGetValue(name, out INetworkedEntity e) ? e : null;
        }

        public T FindByName<T>(string name) where T : class, INetworkedEntity
        {
            return FindByName(name) as T;
        }

        public INetworkedEntity FindByGUID(string guid)
        {
            return guid != null && _byGuid.TryGetValue(guid, out INetworkedEntity e) ? e : null;
        }

        public T FindByGUID<T>(string guid) where T : class, INetworkedEntity
        {
            return FindByGUID(guid) as T;
        }

        public INetworkedEntity FindBySpawnID(uint spawnID)
        {
            return spawnID < _templates.Count ? _templates[(int)spawnID] : null;
        }
    }
}
