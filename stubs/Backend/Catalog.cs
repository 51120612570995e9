// Stands in for the game's web backend: its copy of the game's static catalog (Data/GameData.json, the file the
// client reads too): weapons and their recipes, packs, challenges, directives, store bundles.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public sealed class Catalog
    {
        private readonly JObject _data;

        private Catalog(JObject data)
        {
            _data = data;
        }

        public static Catalog Load(string file)
        {
            return new Catalog(JObject.Parse(File.ReadAllText(file)));
        }

        /// <summary>
        /// The entry of the list (e.g. "weapons") with that id, or null.
        /// </summary>
        public JObject Find(string list, int id)
        {
            foreach (JToken entry in _data[list] ?? new JArray())
            {
                if ((int)entry["id"] == id)
                {
                    return (JObject)entry;
                }
            }

            return null;
        }

        public JObject[] All(string list)
        {
            return (_data[list] ?? new JArray()).Select(entry => (JObject)entry).ToArray();
        }

        public JObject Get(string list, int id)
        {
            return Find(list, id) ?? throw new Refusal(404, 404, "No " + list + " entry " + id);
        }
    }
}
