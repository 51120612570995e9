using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SBM.DependencyInjection.Context;
using UnityEngine;

namespace Boot
{
    /// <summary>
    /// The project's prefabs and data assets that no scene holds, as Unity's asset database would have them: each a
    /// resource under its name (the entity manifest's facades, the visual data's in-game, menu and store item prefabs), and the
    /// visual data assets the build ships in VisualData/&lt;TypeName&gt;.json (arrays of assets), loaded as Unity loads
    /// an asset bundle's assets.
    /// </summary>
    internal static class Prefabs
    {
        /// <summary>
        /// Each prefab: its name, then its behaviours; a prefab with behaviours holds a GameObjectContext (with its
        /// installers), so that its copies are injected.
        /// </summary>
        private static readonly string[][] All =
        {
            new[] { "PawnFacade", "PawnFacade", "PawnFacadeInstaller" },
            new[] { "PlayerFacade", "PlayerFacade" },
            new[] { "RobotFacade", "NeonRobotFacade", "RobotFacadeInstaller" },
            new[] { "PawnView", "PawnView", "PawnBones", "Ragdoll", "PawnViewInstaller", "BatchInstanceInfo", "BatchInstanceInfoInstaller" },
            new[] { "RobotView", "RobotView", "RobotBones", "RobotViewInstaller" },
            new[] { "ProjectileFacade", "ProjectileFacade" },
            new[] { "JetpackDeathProjectile", "ProjectileFacade", "JetpackDeath" },
            new[] { "PickupFacade", "NeonPickupFacade" },
            new[] { "BombPickupFacade", "BombPickupFacade" },
            new[] { "MenuAvatarView", "MenuAvatarView" },
            new[] { "MenuAvatarWeapon", "MenuAvatarWeapon" },
            new[] { "WeaponModel", "VisualWeapon" },
            new[] { "Gib", "Gib3d" },
            new[] { "StoreItem" }
        };

        private static readonly string[] VisualData = { "AvatarVisualData", "WeaponVisualData", "PerkVisualData", "RobotVisualData", "StoreVisualData" };

        /// <summary>
        /// The data assets the game loads from its Resources folder by path: blank, their prefabs placeholders (the gib
        /// settings: a gib for each of the ragdoll's six parts).
        /// </summary>
        private static readonly (string Path, string Type, JObject Values)[] Assets =
        {
            ("Data/UI/PlayerAttachments", "PlayerAttachements", new JObject()),
            ("Data/Gibs/GibSettings", "GibSettings", new JObject { ["_gibPrefabs"] = new JArray("Gib", "Gib", "Gib", "Gib", "Gib", "Gib") })
        };

        private static readonly Type[] GameTypes = typeof(SceneContext).Assembly.GetTypes();

        public static void Register()
        {
            foreach (string[] prefab in All)
            {
                Make(prefab[0], prefab.Skip(1).ToArray());
            }

            // Blank art the visual data names: a material, a sprite (a weapon's outline and card background), an atlas of it (the card)
            Host.AddResource("BlankMaterial", new Material(Shader.Find("Sprites/Default")) { name = "BlankMaterial" });
            Sprite blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            blank.name = "BlankSprite";
            Host.AddResource(blank.name, blank);
            var atlas = new UnityEngine.U2D.SpriteAtlas { name = "BlankAtlas" };
            Host.PackSprites(atlas, blank.name);
            Host.AddResource(atlas.name, atlas);

            foreach ((string path, string type, JObject values) in Assets)
            {
                Host.AddResource(path, Placeholders.Asset(GameTypes.First(t => t.Name == type), values));
            }

            foreach (string kind in VisualData)
            {
                string file = Path.Combine(Host.ResourcesFolder, "VisualData", kind + ".json");
                Type type = GameTypes.First(t => t.Name == kind);
                foreach (JObject values in File.Exists(file) ? JArray.Parse(File.ReadAllText(file)).Cast<JObject>() : Enumerable.Empty<JObject>())
                {
                    ScriptableObject asset = Placeholders.Asset(type, values);
                    Host.AddResource($"VisualData/{kind}/{asset.name}", asset);
                }
            }
        }

        private static void Make(string name, string[] behaviours)
        {
            GameObject prefab = Host.CreatePrefab(name);
            Component[] components = behaviours.Select(b => prefab.AddComponent(GameTypes.First(t => t.Name == b && typeof(MonoBehaviour).IsAssignableFrom(t)))).ToArray();
            if (components.Length > 0)
            {
                prefab.AddComponent<GameObjectContext>();
            }

            foreach (Component component in components)
            {
                Placeholders.Fill(component, prefab.transform);
            }

            // The ragdoll's root holds the body that the ragdoll drives
            foreach (Transform root in prefab.GetComponentsInChildren<Transform>(true).Where(t => t.name == "ragDollRoot"))
            {
                root.gameObject.AddComponent<Rigidbody>();
            }

            Host.AddResource(name, prefab);
        }
    }
}
