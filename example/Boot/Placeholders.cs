using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Context;
using SBM.DependencyInjection.Installers;
using SBM.Tickers;
using Source.Core.UI;
using Source.Core.WebServices;
using Source.Game.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Boot
{
    /// <summary>
    /// Fills the serialized fields that a scene would fill, with blank objects named after their fields:
    /// - a component field: a child GameObject (with a RectTransform) holding a component of the field's type
    ///   (a UI element, a view), under the object the code shows or hides for it (Parents), some starting hidden
    ///   (Hidden) or disabled (Disabled), or on that object itself (OnParentObject), some in a section that only a phone
    ///   shows (PhoneOnly); an event system has its input module beside it; a label's GameObject holds a blank text
    ///   (Labelled); a view's Canvas and CanvasGroup, and a selection button's Button, are on its own object; an Animator
    ///   gets a controller with the clips its code plays (Clips), else a blank one with one clip; a slider gets its handle,
    ///   in its range (SliderRanges); a scroll carousel's scroll rect is on its object and moves its content, a row;
    /// - a prefab field (named so, an entry that an installer's factory copies, or one an installer binds as a
    ///   prefab), a GameObject field with no owner, a list of one of the game's abstract behaviours (the menu
    ///   screens: one of each kind, no test views): a prefab, i.e. a GameObject in no scene; a prefab of a
    ///   behaviour with injected members (or a ticked one) holds a GameObjectContext, so that a plain copy of it
    ///   is injected; some prefabs hold views (PrefabViews), the cozy bar's a second bar;
    /// - a list the code indexes: as many items as it takes (Sizes); a list of views: those of that kind the
    ///   object holds, else (category views) one view for each category of that kind in the game's data;
    /// - a sprite atlas: the blank sprites the code asks it for by name (AtlasSprites);
    /// - a settings asset or serializable class: a default instance (made without a constructor if it has none
    ///   without arguments, as Unity does); a serializable struct: its fields filled so; another asset: a blank one
    ///   if it can be made; a string: empty; other lists: empty.
    /// A field of one of the game's types takes the object of that type that the scope already holds (an
    /// installer naming its scene's views; SceneObjects for a GameObject field), unless it gets its own (OwnObjects);
    /// some fields hold values set in the scene (Values), or the object another field's object holds (SameAs), or, a list's
    /// items, each its own object of the list's owner (ItemLinks); some objects sit in a drawer that their animator opens
    /// (Drawers). Filled objects get OnAfterDeserialize, as Unity calls it.
    /// </summary>
    internal static class Placeholders
    {
        /// <summary>
        /// Fill returns at a depth above 5, so objects nested that deep keep their blank fields.
        /// This also ends chains of types that hold each other.
        /// </summary>
        private const int MaxDepth = 5;

        private static readonly Assembly Game = typeof(SceneContext).Assembly;
        private static readonly Type[] GameTypes = Game.GetTypes();
        /// <summary>
        /// AtlasSprites reads Data.Value in its initializer, so the data service is built as soon
        /// as this class is first used. Data must stay declared above AtlasSprites: static
        /// initializers run in text order, and Data would still be null there.
        /// </summary>
        private static readonly Lazy<IDataService> Data = new Lazy<IDataService>(() => new DataService());

        /// <summary>
        /// Fills the component's blank serialized fields; with a scope, fields of the game's types take the objects
        /// of those types under it (an installer naming its scene's views).
        /// </summary>
        public static void Fill(Component target, Transform scope = null)
        {
            Fill(target, target.gameObject, scope, 0);
        }

        /// <summary>
        /// The assets of a type that the game's data asset bundle holds, shipped as "Data/&lt;TypeName&gt;.json" (an
        /// array of their values) in the resources folder: each read, its other fields filled, and loaded as a resource.
        /// </summary>
        public static void LoadDataAssets(string typeName)
        {
            // First throws if the game has no ScriptableObject type of that name.
            Type type = GameTypes.First(t => t.Name == typeName && typeof(ScriptableObject).IsAssignableFrom(t));
            var values = Resources.Load<TextAsset>("Data/" + typeName);
            // A missing "Data/<TypeName>" text asset loads no assets. Each array item must be a
            // JSON object.
            foreach (JToken value in values == null ? new JArray() : JArray.Parse(values.text))
            {
                var asset = (ScriptableObject)Read(type, value);
                Fill(asset, null, null, 1);
                // The resource path uses the asset's name, read from the values' "name" property.
                Host.AddResource("Data/" + typeName + "/" + asset.name, asset);
            }
        }

        private static void Fill(object target, GameObject owner, Transform scope, int depth)
        {
            if (depth > MaxDepth)
            {
                return;
            }

            // The objects that others sit under are made first
            string kind = target.GetType().Name;
            // Fields run in three passes, and OrderBy keeps declaration order within each pass.
            // First come the fields that some Parents entry names as a parent, so the object
            // exists when Parent looks it up. Next come all other fields. Last come the SameAs
            // fields, so the field they copy from already holds its object. The Parents check
            // matches a value from any type's entry, so a field called "root" or "panel" on any
            // type is made first. Without this order, a child made before its parent falls back to
            // the owner.
            foreach (FieldInfo field in SerializedFields(target.GetType())
                .OrderBy(f => Parents.ContainsValue(f.Name.TrimStart('_')) ? 0 : SameAs.ContainsKey(kind + "." + f.Name.TrimStart('_')) ? 2 : 1))
            {
                object current = field.GetValue(target);
                string name = field.Name.TrimStart('_');
                // Values are set even over a field that already holds something.
                if (Values.TryGetValue(kind + "." + name, out object set))
                {
                    field.SetValue(target, set);
                }
                else if (SameAs.TryGetValue(kind + "." + name, out string path) && IsBlank(current))
                {
                    // The path is "otherField.itsField". If the other field is empty, this one is
                    // set to null.
                    string[] fields = path.Split('.');
                    object other = FieldValue(target, fields[0]);
                    field.SetValue(target, other == null ? null : FieldValue(other, fields[1]));
                }
                else if (IsBlank(current))
                {
                    // ComponentTypes replaces the field's declared type. OwnObjects keys pass no
                    // scope, so they never take the scene's object of their type.
                    object value = Make(ComponentTypes.TryGetValue(kind + "." + name, out Type held) ? held : field.FieldType, name, Parent(target, kind, name, owner),
                        OwnObjects.Contains(kind + "." + name) ? null : scope, depth, IsPrefabField(field), kind + "." + name);
                    // A type that cannot be made leaves the field as it was.
                    if (value != null)
                    {
                        // Hidden keys must name GameObject or Component fields, or the cast
                        // throws.
                        if (Hidden.Contains(kind + "." + name))
                        {
                            (value as GameObject ?? ((Component)value).gameObject).SetActive(false);
                        }

                        // Disabled keys must name Behaviour fields.
                        if (Disabled.Contains(kind + "." + name))
                        {
                            ((Behaviour)value).enabled = false;
                        }

                        field.SetValue(target, value);
                    }
                }
                else if (field.FieldType.IsValueType && field.FieldType.Assembly == Game && field.FieldType.IsSerializable && !field.FieldType.IsEnum)
                {
                    // A serializable struct is filled as a class is (its lists start empty): the boxed copy, set back
                    Fill(current, owner, scope, depth + 1);
                    // GetValue returned a boxed copy, so without this SetValue the filled struct
                    // would be lost. A struct is never blank, so every serializable game struct
                    // reaches this branch and is refilled on each pass.
                    field.SetValue(target, current);
                }
            }

            // Each item of a list that points at one of its owner's objects points at its own (a tab at its list)
            foreach (KeyValuePair<string, (string Field, string[] Targets)> link in ItemLinks.Where(l => l.Key.StartsWith(kind + ".")))
            {
                // Item i links to Targets[i], so Targets must have at least as many entries as the
                // list has items. LeaderboardView.tabButtons gets 3 items from Sizes and names 3
                // targets. This runs after the field loop, because the list and the targets must
                // already be made.
                var items = (IList)FieldValue(target, link.Key.Substring(kind.Length + 1));
                for (int i = 0; i < items.Count; i++)
                {
                    object linked = FieldValue(target, link.Value.Targets[i]);
                    // A component target is linked through its GameObject, so the item's field
                    // must accept a GameObject.
                    Fields(items[i].GetType()).First(f => f.Name.TrimStart('_') == link.Value.Field).SetValue(items[i], (linked as Component)?.gameObject ?? linked);
                }
            }

            // As Unity does once it has read an object's serialized fields
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        /// <summary>
        /// A data asset the build ships: read from its JSON values, its other fields filled; a field its values set to
        /// null references nothing (a weapon's perk visual data).
        /// </summary>
        public static ScriptableObject Asset(Type type, JObject values)
        {
            var asset = (ScriptableObject)Read(type, (JToken)values);
            Fill(asset, null, null, 1);
            // This must run after Fill. Fill would otherwise replace these nulls with blank
            // objects, since a null field counts as blank. Names are matched exactly, leading
            // underscores included.
            foreach (JProperty none in values.Properties().Where(p => p.Value.Type == JTokenType.Null))
            {
                SerializedFields(type).FirstOrDefault(f => f.Name == none.Name)?.SetValue(asset, null);
            }

            return asset;
        }

        private static object Make(Type type, string name, GameObject owner, Transform scope, int depth, bool prefab, string key = null)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }

            if (type == typeof(GameObject))
            {
                // The lookup is by field name, not "Type.field". Find takes a path relative to the
                // scope. A name missing in the scope falls through to a new object.
                if (scope != null && SceneObjects.TryGetValue(name, out string sceneObject) && scope.Find(sceneObject) != null)
                {
                    return scope.Find(sceneObject).gameObject;
                }

                // An object with no owner cannot be a child, so it becomes a prefab.
                GameObject made = Create(name, owner, prefab || owner == null);
                if (Labelled.Contains(key ?? string.Empty))
                {
                    made.AddComponent<TextMeshProUGUI>();
                }

                if (PrefabViews.TryGetValue(name, out string[] views))
                {
                    if (prefab || owner == null)
                    {
                        made.AddComponent<GameObjectContext>();
                    }

                    foreach (string view in views)
                    {
                        MakeView(view, made);
                    }

                    SceneStates.Apply(name, made.transform);
                }

                return made;
            }

            if (typeof(Component).IsAssignableFrom(type))
            {
                if (scope != null && SceneObjects.TryGetValue(name, out string sceneView) && scope.Find(sceneView) != null)
                {
                    return scope.Find(sceneView).GetComponent(type);
                }

                // An abstract field type gets its first concrete type by name.
                return MakeComponent(Concrete(type), name, owner, scope, depth, prefab || owner == null, key);
            }

            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                // An abstract asset type cannot be instantiated, so the field stays blank.
                if (type.IsAbstract)
                {
                    return null;
                }

                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                asset.name = name;
                // A settings asset that the build ships as "<TypeName>.json" in the resources folder: its values
                var values = Resources.Load<TextAsset>(type.Name);
                if (values != null)
                {
                    Read(asset, JObject.Parse(values.text));
                }

                // Fill runs after Read, so only the fields the JSON left blank get blanks.
                Fill(asset, null, null, depth + 1);
                return asset;
            }

            if (typeof(Object).IsAssignableFrom(type))
            {
                return MakeAsset(type, name);
            }

            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return MakeList(type, name, owner, depth, key);
            }

            if (type.IsClass && !type.IsAbstract && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type))
            {
                // As Unity, which makes a serializable class with no constructor without arguments all the same
                object value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                Fill(value, owner, scope, depth + 1);
                return value;
            }

            // Primitives, enums, interfaces and delegates are left as they are.
            return null;
        }

        private static Component MakeComponent(Type type, string name, GameObject owner, Transform scope, int depth, bool prefab, string key = null)
        {
            if (type == null)
            {
                return null;
            }

            bool game = type.Assembly == Game;
            // A prefab never reuses a scene object. A scene view reuses the scope's component of
            // its type, inactive ones included, so an installer and the view it names share one
            // object.
            if (game && !prefab && scope != null)
            {
                Component existing = scope.gameObject.GetComponentInChildren(type, true);
                if (existing != null)
                {
                    return existing;
                }
            }

            // A view's canvas and canvas group, and a selection button's button (it looks there), are on its own object
            if ((type == typeof(Canvas) || type == typeof(CanvasGroup) || type == typeof(Button) && owner?.GetComponent<SelectionButton>() != null) && owner != null &&
                !OwnObjects.Contains(key ?? string.Empty))
            {
                // The existing component is reused, if any. The "Button" case only applies when
                // the owner is a SelectionButton, and OwnObjects keys always get their own child.
                return owner.GetComponent(type) ?? owner.AddComponent(type);
            }

            bool onParent = OnParentObject.Contains(key ?? string.Empty) && owner != null;
            GameObject gameObject = onParent ? owner : Create(name, owner, prefab);
            // A Transform field takes the object's own transform. Create has already replaced it
            // with a RectTransform, and a second Transform cannot be added. An on-parent component
            // reuses the one the owner already holds, if any.
            Component component = typeof(Transform).IsAssignableFrom(type) ? gameObject.transform : (onParent ? gameObject.GetComponent(type) : null) ?? gameObject.AddComponent(type);
            if (component is Animator animator)
            {
                // An animator's controller holds its clips; a blank one holds one empty clip
                animator.runtimeAnimatorController = new RuntimeAnimatorController
                {
                    name = name,
                    animationClips = Clips.TryGetValue(key ?? string.Empty, out var clips) ? clips.Select(Clip).ToArray() : new[] { new AnimationClip { name = name } }
                };
                // Each curve's clip name must be among the Clips entries of the same key, or First
                // throws. The curve goes from 0 at time 0 to 1 at the clip's length. For "Play" of
                // length 2, that is 0.5 after one second.
                foreach ((string clip, string path, Type curveType, string field) in Curves.GetValueOrDefault(key ?? string.Empty, new (string, string, Type, string)[0]))
                {
                    AnimationClip made = animator.runtimeAnimatorController.animationClips.First(c => c.name == clip);
                    made.SetCurve(path, curveType, field, AnimationCurve.Linear(0f, 0f, made.length, 1f));
                }
            }

            // Blank art: a renderer (a particle system's too) draws with a plain material, a skinned one a blank mesh, a sprite
            // renderer a blank sprite
            foreach (Renderer renderer in gameObject.GetComponents<Renderer>().Where(r => r.sharedMaterial == null))
            {
                renderer.sharedMaterial = BlankMaterial(name);
            }

            if (component is SkinnedMeshRenderer skinnedRenderer)
            {
                skinnedRenderer.sharedMesh = new Mesh { name = name };
            }

            if (component is SpriteRenderer spriteRenderer)
            {
                // 1×1 texture, with the pivot at its bottom-left corner.
                spriteRenderer.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            }

            if (component is EventSystem)
            {
                // As Unity makes an event system: its input module beside it
                gameObject.AddComponent<StandaloneInputModule>();
            }

            if (component is Button button)
            {
                // As Unity makes a button: an image on its object is its target graphic
                button.targetGraphic = gameObject.GetComponent<Image>() ?? gameObject.AddComponent<Image>();
            }

            // Injection only counts [Inject] properties or ITickable; see NeedsInjection.
            if (game && prefab && NeedsInjection(type))
            {
                // The game copies its prefabs with plain Instantiate too: their context injects the copy
                gameObject.AddComponent<GameObjectContext>();
            }

            // A game component is keyed by its type name, other components by field name. For
            // example, KillLogView gets four KillLogEntry rows.
            if (PrefabViews.TryGetValue(game ? type.Name : name, out string[] views))
            {
                foreach (string view in views)
                {
                    MakeView(view, gameObject);
                }
            }

            if (component is Slider || ButtonImages.Contains(key ?? string.Empty))
            {
                // A slider's handle, a tab button's image: its target graphic
                ((Selectable)component).targetGraphic = gameObject.GetComponent<Image>() ?? gameObject.AddComponent<Image>();
            }

            if (game)
            {
                // NameScreen runs before Fill, but Fill never touches the enum id, since an enum
                // is neither blank nor filled as a struct.
                NameScreen(component);
                // Nested fields are filled with no scope, so they make their own objects rather
                // than reuse the scene's.
                Fill(component, gameObject, null, depth + 1);
                // This runs after Fill, so the held value wins over anything Fill set.
                if (HeldValues.TryGetValue(key ?? string.Empty, out (string Field, object Value) held))
                {
                    // First throws if the made type has no field of that name.
                    Fields(type).First(f => f.Name.TrimStart('_') == held.Field).SetValue(component, held.Value);
                }
            }

            if (Drawers.TryGetValue(type.Name, out (string Parameter, string[] Fields) drawer))
            {
                // Its objects that its animator shows only while the drawer is open sit in the drawer
                GameObject shown = Create("drawer", gameObject, false);
                foreach (string field in drawer.Fields)
                {
                    ((Component)FieldValue(component, field)).transform.SetParent(shown.transform, false);
                }

                Drawer opener = gameObject.AddComponent<Drawer>();
                // The type must have a field named "animator", and each drawer field must hold a
                // Component, or FieldValue and the cast throw.
                opener._animator = (Animator)FieldValue(component, "animator");
                opener._parameter = drawer.Parameter;
                opener._drawer = shown;
            }

            if (component is ScrollCarousel)
            {
                // A carousel's scroll rect, on its object, moves its content in one axis: a row, laid out by a layout group
                var content = (RectTransform)FieldValue(component, "content");
                // The scroll rect must already be on this object, which OnParentObject's
                // "ScrollCarousel.scrollRect" entry ensures during Fill. Without it, GetComponent
                // returns null here.
                ScrollRect scrollRect = gameObject.GetComponent<ScrollRect>();
                scrollRect.content = content;
                scrollRect.vertical = false;
                // The content must be a RectTransform field named "content", already made by Fill.
                content.gameObject.AddComponent<HorizontalLayoutGroup>();
            }

            // The cozy bar's prefab holds a second bar, the notification bar (CozyBarInstaller takes the second one)
            if (game && prefab && type.Name == "CozyBarView")
            {
                // The second CozyBarView sits on the same object and gets its own child objects.
                Fill(gameObject.AddComponent(type), gameObject, null, depth + 1);
            }

            // Sliders are set last, so those Fill made and those under the views all get the
            // range, inactive ones included.
            if (SliderRanges.TryGetValue(type.Name, out (float Min, float Max) range))
            {
                foreach (Slider ranged in gameObject.GetComponentsInChildren<Slider>(true))
                {
                    ranged.minValue = range.Min;
                    ranged.maxValue = range.Max;
                }
            }

            return component;
        }

        /// <summary>
        /// A view that a scene or a prefab holds, "Type" or "Type:Value" (its enum field set to that value, as a nav
        /// button's screen; else a number telling views of a kind apart), under the owner on an object named after the entry.
        /// </summary>
        public static Component MakeView(string entry, GameObject owner)
        {
            string[] parts = entry.Split(':');
            // First throws InvalidOperationException if no concrete MonoBehaviour of the game has
            // that name.
            Type type = GameTypes.First(t => t.Name == parts[0] && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract);
            Component view = MakeComponent(type, entry, owner, null, 0, false);
            // Enum.IsDefined with a string matches member names only. "MapVoteButton:0" therefore
            // sets no field, and the number only gives each object a distinct name
            // ("MapVoteButton:0", "MapVoteButton:1", ...). The first enum field whose type defines
            // the name is the one set.
            FieldInfo field = parts.Length > 1 ? Fields(type).FirstOrDefault(f => f.FieldType.IsEnum && Enum.IsDefined(f.FieldType, parts[1])) : null;
            field?.SetValue(view, Enum.Parse(field.FieldType, parts[1]));
            return view;
        }

        /// <summary>
        /// A list of one of the game's abstract behaviours (the menu screens) holds a prefab of each kind; a list
        /// of views holds those of that kind its object holds, else (category views) a view for each category of
        /// that kind in the game's data; other lists start empty.
        /// </summary>
        private static object MakeList(Type type, string name, GameObject owner, int depth, string key)
        {
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var items = new List<object>();
            bool view = element.Assembly == Game && typeof(Component).IsAssignableFrom(element);
            // A Sizes entry wins over the other cases. Items are named after the field plus an
            // index, such as "fields0" to "fields5" for VerifyCode's 6. Items are made with no
            // key, so their own keys do not apply.
            if (key != null && Sizes.TryGetValue(key, out int size))
            {
                for (int i = 0; i < size; i++)
                {
                    items.Add(Make(element, name + i, owner, null, depth, false));
                }
            }
            else if (view && element.IsAbstract)
            {
                // Test and dev views stay out of the program's scenes
                foreach (Type kind in GameTypes.Where(t => element.IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType && !IsTest(t)).OrderBy(t => t.Name))
                {
                    items.Add(MakeComponent(kind, kind.Name, null, null, depth, true));
                }
            }
            else if (view && owner != null && owner.GetComponentsInChildren<Component>(true).Any(element.IsInstanceOfType))
            {
                // These are views made earlier in this Fill, inactive ones included.
                // GetComponentsInChildren also returns the owner's own component if it is of the
                // element type.
                items.AddRange(owner.GetComponentsInChildren<Component>(true).Where(element.IsInstanceOfType));
            }
            else if (view && owner != null)
            {
                // For example, "badgeCategoryViews" makes one view per badge category. A count of
                // 0 leaves the list empty.
                for (int i = 0; i < CategoryCount(name); i++)
                {
                    items.Add(MakeComponent(element, name + i, owner, null, depth, false));
                }
            }

            if (type.IsArray)
            {
                // An array needs the exact element type, so the items are copied one by one.
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }

                return array;
            }

            var list = (IList)Activator.CreateInstance(type);
            foreach (object item in items)
            {
                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// The number of categories the game's data lists for a field named after them (badgeCategoryViews: the
        /// badge categories), else 0.
        /// </summary>
        private static int CategoryCount(string name)
        {
            // "badgeCategoryViews" gives at = 5 and kind "badge". A name that starts with
            // "Category", or does not contain it, gives 0.
            int at = name.IndexOf("Category", StringComparison.OrdinalIgnoreCase);
            if (at <= 0)
            {
                return 0;
            }

            string kind = name.Substring(0, at);
            PropertyInfo categories = typeof(IDataService).GetProperties()
                .FirstOrDefault(p => p.Name.StartsWith(kind, StringComparison.OrdinalIgnoreCase) && p.Name.Contains("Categ"));
            return categories?.GetValue(Data.Value) is ICollection list ? list.Count : 0;
        }

        /// <summary>
        /// Sets the serialized fields a JSON object names (and "name", an asset's name), as Unity reads an asset: a
        /// string for a field of another type names a resource file (a TextAsset, else JSON read into the field);
        /// objects and arrays of them for asset fields are new assets read so.
        /// </summary>
        private static void Read(object target, JObject values)
        {
            foreach (JProperty property in values.Properties())
            {
                // Names must match exactly, leading underscores included. Properties naming no
                // field are skipped.
                FieldInfo field = SerializedFields(target.GetType()).FirstOrDefault(f => f.Name == property.Name);
                // "name" sets the asset's name only when no field is called "name".
                if (field == null && target is Object asset && property.Name.Equals("name", StringComparison.OrdinalIgnoreCase))
                {
                    asset.name = (string)property.Value;
                }
                else if (field != null)
                {
                    field.SetValue(target, Read(field.FieldType, property.Value));
                }
            }

            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object Read(Type type, JToken value)
        {
            if (value.Type == JTokenType.Null)
            {
                return null;
            }

            // A string for a Unity object is its resource path. For any other type, the string
            // names a TextAsset whose text is read as JSON. Strings for enums and strings go to
            // ToObject.
            if (value.Type == JTokenType.String && type != typeof(string) && !type.IsEnum)
            {
                if (typeof(Object).IsAssignableFrom(type))
                {
                    return Resources.Load((string)value, type);
                }

                value = JToken.Parse(Resources.Load<TextAsset>((string)value).text);
            }

            Type element = type.IsArray ? type.GetElementType() : null;
            Type listed = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : element;
            if (listed != null && typeof(Object).IsAssignableFrom(listed) && value is JArray names && names.All(n => n.Type == JTokenType.String))
            {
                // A list of assets named by their resources
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(listed));
                foreach (JToken named in names)
                {
                    list.Add(Resources.Load((string)named, listed));
                }

                // A list field gets the List itself. An array field gets the list copied by
                // List<T>.ToArray.
                return type.IsArray ? list.GetType().GetMethod("ToArray").Invoke(list, null) : list;
            }

            if (element != null && typeof(ScriptableObject).IsAssignableFrom(element))
            {
                Array array = Array.CreateInstance(element, value.Count());
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(Read(element, value[i]), i);
                }

                return array;
            }

            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                Read(asset, (JObject)value);
                return asset;
            }

            if (type.Assembly == Game && type.IsSerializable && value is JObject fields)
            {
                // The game's serializable classes and structs by their serialized fields, as Unity reads them
                object made = RuntimeHelpers.GetUninitializedObject(type);
                Read(made, fields);
                return made;
            }

            // Primitives, enums and other values go through Json.NET's own conversion.
            return value.ToObject(type);
        }

        private static Object MakeAsset(Type type, string name)
        {
            if (type.IsAbstract)
            {
                return null;
            }

            if (type == typeof(Material))
            {
                return BlankMaterial(name);
            }

            try
            {
                // A type without a parameterless constructor gives null through the catch below,
                // and its field stays blank.
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
                if (asset is SpriteAtlas atlas && AtlasSprites.TryGetValue(name, out string[] sprites))
                {
                    Host.PackSprites(atlas, sprites);
                }

                return asset;
            }
            catch (MissingMethodException)
            {
                return null;
            }
        }

        private static Material BlankMaterial(string name)
        {
            return new Material(Shader.Find("Sprites/Default")) { name = name };
        }

        /// <summary>
        /// The views that the prefabs hold, by the name of their GameObject field (the settings screen's panel: its
        /// tabs' views, and its tab row's buttons; under a context; the clan search screen's panel), of their behaviour (the omni menu: its tray and nav buttons; the armory's
        /// loadouts: a slot for each of the player's three; the in-game nav bar: its scoreboard, invite and settings tabs;
        /// the kill log: its rows; the lobby's map vote: a button for each of its three
        /// candidates) or of their transform or GameObject field (the tray's contents; the HUD's weapon
        /// buttons and perk button).
        /// </summary>
        private static readonly Dictionary<string, string[]> PrefabViews = new Dictionary<string, string[]>
        {
            ["settingsPanelPrefab"] = new[] { "SettingsScrollView", "AudioSettingsView", "GameplaySettingsOptionsView", "SettingsControlsView", "AccountSettingsView" },
            ["settingsViewPrefab"] = new[] { "SettingsScrollView", "AudioSettingsView", "GameplaySettingsOptionsView", "SettingsControlsView", "AccountSettingsView" },
            ["SettingsScrollView"] = new[] { "SettingsTabButton:Gameplay", "SettingsTabButton:Controls", "SettingsTabButton:Audio", "SettingsTabButton:Account" },
            ["OmniMenu"] = new[] { "OmniTray", "OmniNavButton:GuidedPlay", "OmniNavButton:Inbox", "OmniNavButton:Friends" },
            ["LoadoutCollection"] = new[] { "LoadoutSlotView", "LoadoutSlotView", "LoadoutSlotView" },
            ["OtherMenuSystem"] = new[] { "Spinner", "BlockingMessage" },
            ["guidedPlayContent"] = new[] { "BountyCollection", "DirectivesTray" },
            ["inboxContent"] = new[] { "InboxList" },
            ["friendsContent"] = new[] { "FriendList" },
            ["HomeView"] = new[] { "NewsFeedView" },
            ["InGameMenuView"] = new[] { "RoomCodeView" },
            ["NavigationBar"] = new[] { "TabButton:Scoreboard", "TabButton:InviteFriend", "TabButton:Settings" },
            ["KillLogView"] = new[] { "KillLogEntry", "KillLogEntry", "KillLogEntry", "KillLogEntry" },
            ["weaponButtonsRootObj"] = new[] { "WeaponButton:Primary", "WeaponButton:Secondary" },
            ["perkButtonObj"] = new[] { "PerkButtonDisplay" },
            ["MapVoteView"] = new[] { "MapVoteButton:0", "MapVoteButton:1", "MapVoteButton:2" },
            ["clanSearchPrefab"] = new[] { "ClanSearch" }
        };

        /// <summary>
        /// The installers' fields that they bind as prefabs (copied when bound, or by a factory).
        /// </summary>
        private static readonly HashSet<string> PrefabFields = new HashSet<string>
        {
            "DebugMenuInstaller.view", "DebugMenuInstaller.overlay", "DebugMenuInstaller.debugMenuItem",
            "PhotographerInstaller.photographer", "GamePhotographerInstaller.photographer"
        };

        /// <summary>
        /// "Type.field": the field of the same object its object sits under, the one the code shows or hides for it
        /// ("Type.*": every other field; a field named as its own: on the object itself, as a directive entry's state
        /// groups); "..": beside the object (under its parent).
        /// </summary>
        private static readonly Dictionary<string, string> Parents = new Dictionary<string, string>
        {
            ["MessageBox.*"] = "root",
            ["BlockingMessage.messageText"] = "root",
            ["WeaponEntry.editModButton"] = "unlockedLayout",
            ["WeaponEntry.editModButtonAlt"] = "unlockedLayout",
            ["WeaponEntry.equipButton"] = "unlockedLayout",
            ["PerkEntry.lockedDetailText"] = "lockedLayout",
            ["PerkEntry.lockedName"] = "lockedLayout",
            ["PerkEntry.blueprintSlider"] = "lockedLayout",
            ["PerkEntry.name"] = "unlockedLayout",
            ["PerkEntry.equipButton"] = "unlockedLayout",
            ["EquipButton.levelLockText"] = "levelLayout",
            ["CraftingEquipButton.levelLockText"] = "levelLayout",
            ["FlightSuitEntry.lockedDetailText"] = "lockedLayout",
            ["FlightSuitEntry.lockedCardView"] = "lockedLayout",
            ["FlightSuitEntry.buyButton"] = "lockedLayout",
            ["FlightSuitEntry.unlockedDetailText"] = "unlockedLayout",
            ["FlightSuitEntry.unlockedCardView"] = "unlockedLayout",
            ["FlightSuitEntry.equipButton"] = "unlockedLayout",
            ["DirectiveEntry.*"] = "directiveInfoRoot",
            ["DirectiveEntry.replaceConfirmationRoot"] = "replaceConfirmationRoot",
            ["DirectiveEntry.skipConfirmButton"] = "replaceConfirmationRoot",
            ["DirectiveEntry.skipSpinnerTarget"] = "replaceConfirmationRoot",
            ["DirectiveEntry.skipCancelButton"] = "replaceConfirmationRoot",
            ["DirectiveEntry.nextDirectiveTimerRoot"] = "nextDirectiveTimerRoot",
            ["DirectiveEntry.nextDirectiveTimerText"] = "nextDirectiveTimerRoot",
            ["DebugView.mainMenuItemContainer"] = "mainMenuCanvasGroup",
            ["DebugView.searchInput"] = "mainMenuCanvasGroup",
            ["DebugView.quitButton"] = "debugViewCanvasGroup",
            ["DebugView.debugMenuContainer"] = "menusCanvasGroup",
            ["Spinner.inactiveParent"] = "..",
            ["ScoreboardView.gameOverLocation"] = "..",
            ["OmniTray.*"] = "tray",
            ["ChatMenuView.inputField"] = "chatMenu",
            ["InputDeviceInstaller.left"] = "virtualController",
            ["InputDeviceInstaller.right"] = "virtualController",
            ["ProfileView.friendAcceptButton"] = "friendRequestedButtonGroup",
            ["ProfileView.friendRejectButton"] = "friendRequestedButtonGroup",
            ["CozyBarView.titleText"] = "panel",
            ["CozyBarView.titleImage"] = "panel",
            ["CozyBarView.subtitleText"] = "panel",
            ["CozyBarView.minibarContent"] = "panel",
            ["CozyBarView.minibarText"] = "minibarContent",
            ["CozyBarView.button"] = "panel",
            ["EndRoundRewardsView.sequenceDone"] = "animator",
            ["WeaponCraftingAnimation.sequenceDone"] = "animator"
        };

        /// <summary>
        /// "Type.field": the components that sit on the object of their Parents entry itself, not under it (what an
        /// animator's clips call is on the animator's object; a scroll carousel's scroll rect is on its object; the mod
        /// screen's craft animation and its animator on the screen's object, whose weapon slam its clip calls; the
        /// end-of-round rewards' animator on the rewards' object, whose contents its clip animates; the camera
        /// controller's game camera and its rig, the rig's boundaries and shake: those its object requires, one camera);
        /// one that the object already holds is the one.
        /// </summary>
        private static readonly HashSet<string> OnParentObject = new HashSet<string>
        {
            "EndRoundRewardsView.sequenceDone", "WeaponCraftingAnimation.sequenceDone", "ScrollCarousel.scrollRect",
            "ModSelection.craftingAnimation", "WeaponCraftingAnimation.animator", "EndRoundRewardsView.animator",
            "CameraController.camera", "CameraController.proCamera", "CameraController.boundaries", "CameraController.shake"
        };

        /// <summary>
        /// "Type.field": the clips of an animator that the code waits for, each started by the state or trigger of its
        /// name: its length, and the methods its events call at its end (the end-of-round rewards' skip and a craft end
        /// their sequence; a craft's weapon slam shows the crafted weapon's count; the rewards' play animates their
        /// contents and waits for the skip); or a state that shows while its bool is on (the bounty over a pawn that is a
        /// bounty target).
        /// </summary>
        private static readonly Dictionary<string, (string, float, string)[]> Clips = new Dictionary<string, (string, float, string)[]>
        {
            // Each clip is (name, length, event functions joined by commas). Events fire at the
            // clip's end, so "Skip" of length 0 calls SequenceOver at once, and "Play" waits 2
            // seconds.
            ["EndRoundRewardsView.animator"] = new[] { ("Skip", 0f, "SequenceOver"), ("Play", 2f, "") },
            ["WeaponCraftingAnimation.animator"] = new[] { ("Craft", 1f, "OnWeaponSlam,SequenceOver") },
            ["PawnView.effectAnimator"] = new[] { ("Bounty", 0f, "") }
        };

        /// <summary>
        /// "Type.field": the curves of an animator's clips, each from 0 to 1 over its clip: the clip, the path of the
        /// object from the animator's, the component and its float field (the rewards' rank bar and valor count up).
        /// </summary>
        private static readonly Dictionary<string, (string, string, Type, string)[]> Curves = new Dictionary<string, (string, string, Type, string)[]>
        {
            ["EndRoundRewardsView.animator"] = new[]
            {
                ("Play", "rankContentsView/levelXPView", typeof(AE_AnimateSlider), "value"),
                ("Play", "valorContentsView/valorTotal", typeof(AE_AnimateNumber), "value")
            }
        };

        /// <summary>
        /// "Type.field": "other.itsField", a field that holds what the object in another of its object's fields holds
        /// (an image carousel fills its scroll carousel's content).
        /// </summary>
        private static readonly Dictionary<string, string> SameAs = new Dictionary<string, string> { ["ImageCarousel.content"] = "scrollSnap.content" };

        /// <summary>
        /// "Type": the bool parameter of its animator that opens its drawer, and the fields whose objects sit in the drawer
        /// (a challenge level's maximized mode objects, shown while its entry is maximized).
        /// </summary>
        private static readonly Dictionary<string, (string, string[])> Drawers = new Dictionary<string, (string, string[])>
        {
            // The animator's bool "DrawerOpen" opens the drawer. The type also needs an "animator"
            // field.
            ["ChallengeEntryLevel"] = ("DrawerOpen", new[] { "collectButton", "collectSpinnerTarget", "progressText", "descriptionText" })
        };

        /// <summary>
        /// "Type.list": the field of each item that points at an object of the list's owner, and the owner's fields, one an
        /// item (the leaderboard's tabs: each shows its own list, players, clans and friends, as the tabs' indices).
        /// </summary>
        private static readonly Dictionary<string, (string Field, string[] Targets)> ItemLinks = new Dictionary<string, (string, string[])>
        {
            // The three targets line up with the three tab buttons from Sizes, item i with target
            // i.
            ["LeaderboardView.tabButtons"] = ("panel", new[] { "playerScrollContents", "clanList", "friendsScrollContents" })
        };

        /// <summary>
        /// "Type.field": the buttons whose image the code reads (a tab button keeps its sprite).
        /// </summary>
        private static readonly HashSet<string> ButtonImages = new HashSet<string> { "TabButton.button" };

        /// <summary>
        /// "Type.field": the objects that start hidden in the scene (a message until it shows, the omni menu's closed tray,
        /// the phone's virtual controller until its input device shows it, a directive entry's state groups until it has a
        /// state).
        /// </summary>
        private static readonly HashSet<string> Hidden = new HashSet<string>
        {
            "BlockingMessage.root", "OmniTray.tray", "InputDeviceInstaller.virtualController", "DirectiveEntry.directiveInfoRoot",
            "DirectiveEntry.replaceConfirmationRoot", "DirectiveEntry.nextDirectiveTimerRoot"
        };

        /// <summary>
        /// "Type.field": the objects in a section of their owner (phoneSection) that shows only on a phone (the controls
        /// settings' phone options).
        /// </summary>
        private static readonly HashSet<string> PhoneOnly = new HashSet<string>
        {
            "SettingsControlsView.virtualJoystickOption", "SettingsControlsView.hideJoystickOption",
            "SettingsControlsView.virtualJoystickLayout", "SettingsControlsView.hapticsOption"
        };

        /// <summary>
        /// "Type.field": the fields that get their own object, not the one of their type that the scope holds (the phone's
        /// two joysticks) nor their view's own (the chat's input panel, which closes while the chat's lines stay).
        /// </summary>
        private static readonly HashSet<string> OwnObjects = new HashSet<string> { "InputDeviceInstaller.left", "InputDeviceInstaller.right", "ChatMenuView.chatMenu" };

        /// <summary>
        /// "Type.field": the component a prefab holds where the field names its base type (the pawn's model is drawn by a
        /// skinned mesh renderer, as its ragdoll and its batching read it).
        /// </summary>
        private static readonly Dictionary<string, Type> ComponentTypes = new Dictionary<string, Type> { ["PawnView.renderer"] = typeof(SkinnedMeshRenderer) };

        /// <summary>
        /// "Type.field": a value set in the scene on the object of that field, its field and value (the custom game's create
        /// screen's invite list toggles the friends, whom the screen invites once its game is created, and so does each of its
        /// entries, the menus' entry prefab).
        /// </summary>
        private static readonly Dictionary<string, (string, object)> HeldValues = new Dictionary<string, (string, object)>
        {
            // The field names must exist on the made component's type, or First throws.
            ["CreateCustomGameController.inviteList"] = ("isInviteToggle", true),
            ["FriendInviteFactoryInstaller.friendInviteEntry"] = ("isToggle", true)
        };

        /// <summary>
        /// "Type.field": the GameObject fields whose object holds a blank text (the controls settings' controller header
        /// and the controller layout's labels).
        /// </summary>
        private static readonly HashSet<string> Labelled = new HashSet<string>
        {
            "SettingsControlsView.controllerDisplayHeader", "SettingsControlsView.controllerLayout"
        };

        /// <summary>
        /// "Type.field": the behaviours that start disabled in the scene (the network graph, until the debug menu shows it; a
        /// badge entry's equipped frame and text, until its badge is the equipped one).
        /// </summary>
        private static readonly HashSet<string> Disabled = new HashSet<string>
        {
            "NetworkMonitorGraphInstaller.graphComponent", "BadgeEntry.equippedFrameImage", "BadgeEntry.equippedText"
        };

        /// <summary>
        /// A scene's GameObject or component field that names one of the scene's views, by field name (the camera
        /// installer binds the scene's camera controller).
        /// </summary>
        private static readonly Dictionary<string, string> SceneObjects = new Dictionary<string, string>
        {
            ["backButton"] = "MenusBackButton",
            ["cameraControllerPrefab"] = "CameraController"
        };

        /// <summary>
        /// "Type.field": the length of the lists the code indexes (the leaderboard's three tabs, the kill/death graph's
        /// five rounds, the rarity groups: one for each mod rarity, 0-3; the mod screen's four ingredient places; a verification code's six characters; a
        /// challenge's five levels; the bounty slots' three boxes; the three animators a bounty box's animation plays; a
        /// weapon entry's inventory icon and its count of each rarity its weapon type has in the game's data: the weapon
        /// and its mod; the health HUD's five displays, an image each; the lobby's avatar slots of each team: one for each
        /// of a playlist's eight players, as a free-for-all puts all in one; a ragdoll's six parts; the login select's
        /// remembered logins).
        /// </summary>
        private static readonly Dictionary<string, int> Sizes = new Dictionary<string, int>
        {
            ["LeaderboardView.tabButtons"] = 3,
            ["ModListView.rarityLists"] = 4,
            ["ModRarityGroup.listRoots"] = 1,
            ["ModSelection.craftingDependencyLocators"] = 4,
            ["KillDeathGraph.graphNodeSliders"] = 5,
            ["DirectivesTray.directiveEntries"] = 3,
            ["AE_PlayAnimation.animator"] = 3,
            ["VerifyCode.fields"] = 6,
            ["ChallengeEntry.challengeLevels"] = 5,
            ["BountyCollection.entries"] = 3,
            ["LoadoutContentsView.entries"] = 3,
            ["WeaponEntry.weaponInventoryIcons"] = 1,
            ["WeaponEntry.inventoryItems"] = 2,
            ["HealthHudView.healthDisplays"] = 5,
            ["PlayerHealthDisplay.images"] = 1,
            ["LobbyView.teamAlpha"] = 8,
            ["LobbyView.teamBravo"] = 8,
            ["Ragdoll.ragDollTransforms"] = 6,
            ["DORLANIXLoginSelect.loginEntries"] = 3
        };

        /// <summary>
        /// "Type.field": values set in the scene (a rarity group's list holds up to all mods of one rarity of a weapon; the
        /// audio's attenuation curve maps a volume of 0..1 to 0..1, from mute to full; the edge indicators show teammates,
        /// deaths, pickups and the bounty target; the program's options set others, as the editor's inspector would).
        /// </summary>
        internal static readonly Dictionary<string, object> Values = new Dictionary<string, object>
        {
            ["ModRarityGroup.elementsPerList"] = 20,
            ["AudioServiceInstaller.attenuationCurve"] = AnimationCurve.Linear(0f, 0f, 1f, 1f),
            ["EdgeIndicatorInstaller.showPlayers"] = true,
            ["EdgeIndicatorInstaller.showDeath"] = true,
            ["EdgeIndicatorInstaller.showPickups"] = true,
            ["EdgeIndicatorInstaller.showBounty"] = true
        };

        /// <summary>
        /// The range of the sliders under a view (the audio volumes: 0-100; the mouse sensitivity: 1-100; the kill/death
        /// graph's rounds: -1-1, below and above the average).
        /// </summary>
        private static readonly Dictionary<string, (float, float)> SliderRanges = new Dictionary<string, (float, float)>
        {
            // The key is the view's type name. Every slider under the view gets this range.
            ["AudioSettingsView"] = (0f, 100f),
            ["SettingsControlsView"] = (1f, 100f),
            ["KillDeathGraph"] = (-1f, 1f)
        };

        /// <summary>
        /// The blank sprites an atlas holds, by field name: those the code asks for (the clan tag's blank, its
        /// standard symbol 0 and the 60 symbols to choose from; the HUD's: the phone's joysticks' knobs; the directives',
        /// the challenges', the medals' and the badges' icons, by their assets in the game's data, and the unknown medal's
        /// and badge's).
        /// </summary>
        private static readonly Dictionary<string, string[]> AtlasSprites = new Dictionary<string, string[]>
        {
            ["clanAtlas"] = new[] { "ClanTagBlank" }.Concat(Enumerable.Range(0, 61).Select(i => "ClanTagSymbol" + i)).ToArray(),
            ["uiHUDAtlas"] = new[] { "TouchPadShootOn", "TouchPadShootOff", "TouchPadMoveOn", "TouchPadMoveOff" },
            ["directivesAtlas"] = new[] { "directive_kills", "directive_primary", "directive_tdm" },
            ["challengesAtlas"] = new[] { "challenge_kills", "challenge_assists" },
            ["medalsAtlas"] = new[] { "MedalMissing" }.Concat(Data.Value.Medals.Select(m => m.Asset)).ToArray(),
            ["badgesAtlas"] = new[] { "BadgeMissing" }.Concat(Data.Value.Badges.Select(b => b.Asset)).ToArray()
        };

        /// <summary>
        /// The screens whose views are named otherwise.
        /// </summary>
        private static readonly Dictionary<string, string> ScreenViews = new Dictionary<string, string>
        {
            ["LoadoutSelection"] = "Armory",
            ["MenuSetingsView"] = "Settings"
        };

        /// <summary>
        /// A menu view's screen is set in the scene: the screen named like the view (HomeView: Home), or as listed; and
        /// its vertical offset.
        /// </summary>
        private static void NameScreen(Component component)
        {
            FieldInfo id = Fields(component.GetType()).FirstOrDefault(f => f.Name == "_id" && f.FieldType.IsEnum);
            if (id == null)
            {
                return;
            }

            // ScreenViews entries name the screen directly, for example "MenuSetingsView" →
            // "Settings".
            string screen = ScreenViews.TryGetValue(component.GetType().Name, out string other) ? other : component.GetType().Name;
            foreach (string suffix in new[] { "View", "Menu" })
            {
                // "View" is tried before "Menu", and each is cut only if the shorter name is an
                // enum member. "HomeView" becomes "Home", and "XMenuView" can become "XMenu" and
                // then "X". Without a matching member, the id is left as it is.
                if (screen.EndsWith(suffix) && Enum.IsDefined(id.FieldType, screen.Substring(0, screen.Length - suffix.Length)))
                {
                    screen = screen.Substring(0, screen.Length - suffix.Length);
                }
            }

            if (Enum.IsDefined(id.FieldType, screen))
            {
                id.SetValue(component, Enum.Parse(id.FieldType, screen));

                // The screens the nav bar scrolls between sit one below the other, in the order of their ids
                Fields(component.GetType()).FirstOrDefault(f => f.Name == "_verticalOffset")?.SetValue(component, (int)id.GetValue(component));
            }
        }

        private static bool NeedsInjection(Type type)
        {
            if (typeof(ITickable).IsAssignableFrom(type))
            {
                return true;
            }

            // Only properties are checked, on each game class up the chain. [Inject] fields or
            // methods alone do not count.
            const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t.Assembly == Game; t = t.BaseType)
            {
                if (t.GetProperties(Members | BindingFlags.DeclaredOnly).Any(p => p.IsDefined(typeof(InjectAttribute), true)))
                {
                    return true;
                }
            }

            return false;
        }

        private static GameObject Child(string name, GameObject owner)
        {
            var gameObject = new GameObject(name);
            // false keeps the child's local position, rotation and scale.
            gameObject.transform.SetParent(owner.transform, false);
            return gameObject;
        }

        /// <summary>
        /// The scenes are mostly UI: placeholder objects get a RectTransform (harmless on the others).
        /// </summary>
        private static GameObject Create(string name, GameObject owner, bool prefab)
        {
            GameObject gameObject = prefab ? Host.CreatePrefab(name) : Child(name, owner);
            // Adding a RectTransform replaces the object's Transform.
            gameObject.AddComponent<RectTransform>();
            return gameObject;
        }

        private static Type Concrete(Type type)
        {
            if (!type.IsAbstract)
            {
                return type;
            }

            // Candidates are sorted by name, so the same concrete type is always chosen. Null when
            // there is none.
            return GameTypes.Concat(type.Assembly.GetTypes()).Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType).OrderBy(t => t.Name).FirstOrDefault();
        }

        private static bool IsTest(Type type)
        {
            // Only a namespace segment exactly "Test" counts; "Tests" does not.
            return type.Namespace != null && type.Namespace.Split('.').Contains("Test");
        }

        /// <summary>
        /// Prefabs: fields named so, the entries (rows) that installers hand to factories, and the installers' fields
        /// that they bind as prefabs.
        /// </summary>
        private static bool IsPrefabField(FieldInfo field)
        {
            // "Prefab" matches in any case. Entry fields count only on installers. PrefabFields is
            // keyed by the declaring type's name, so a field inherited from a base installer uses
            // the base's name.
            return field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 ||
                field.FieldType.Name.EndsWith("Entry") && typeof(MonoInstaller).IsAssignableFrom(field.DeclaringType) ||
                PrefabFields.Contains(field.DeclaringType.Name + "." + field.Name.TrimStart('_'));
        }

        /// <summary>
        /// The object a field's object goes under: its owner's phone section (PhoneOnly), the one the code shows or hides
        /// for it (Parents), else the owner.
        /// </summary>
        private static GameObject Parent(object target, string kind, string name, GameObject owner)
        {
            if (PhoneOnly.Contains(kind + "." + name) && owner != null)
            {
                // The section is made once per owner and reused for its other phone-only fields.
                // It is active only on a mobile platform.
                Transform section = owner.transform.Find("phoneSection");
                if (section == null)
                {
                    section = Create("phoneSection", owner, false).transform;
                    section.gameObject.SetActive(Application.isMobilePlatform);
                }

                return section.gameObject;
            }

            // The exact "Type.field" entry wins over "Type.*". An entry naming the field itself
            // keeps it under the owner. For example, DirectiveEntry.replaceConfirmationRoot would
            // otherwise go under directiveInfoRoot through the wildcard.
            if (!Parents.TryGetValue(kind + "." + name, out string parent) && !Parents.TryGetValue(kind + ".*", out parent) || parent == name)
            {
                return owner;
            }

            if (parent == "..")
            {
                // For an owner with no parent (a prefab root), ".." falls back to the owner
                // itself.
                return owner?.transform.parent?.gameObject ?? owner;
            }

            // First throws if the owner type has no field by the parent's name. A parent field
            // that holds nothing yet sends the object to the owner, which is why Fill makes parent
            // fields first.
            object value = Fields(target.GetType()).First(f => f.Name.TrimStart('_') == parent).GetValue(target);
            return value is GameObject gameObject ? gameObject : value is Component component ? component.gameObject : owner;
        }

        /// <summary>
        /// A clip that the state or trigger of its name starts, with its events at its end.
        /// </summary>
        private static AnimationClip Clip((string Name, float Length, string Event) clip)
        {
            var made = new AnimationClip { name = clip.Name, length = clip.Length };
            // An empty event string adds no events, as empty entries are dropped.
            foreach (string function in clip.Event.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                made.AddEvent(new AnimationEvent { functionName = function, time = clip.Length });
            }

            return made;
        }

        private static object FieldValue(object target, string name)
        {
            // Leading underscores are stripped, so "_animator" is found as "animator". First
            // throws if there is no such field.
            return Fields(target.GetType()).First(f => f.Name.TrimStart('_') == name).GetValue(target);
        }

        private static bool IsBlank(object value)
        {
            // Unity's overloaded == makes a destroyed Unity object count as blank. An empty array
            // or list counts too, so empty lists are filled again. A non-null string is never
            // blank.
            return value == null || value is Object unityObject && unityObject == null || value is ICollection collection && collection.Count == 0;
        }

        /// <summary>
        /// The fields Unity serializes, declared by the game's own classes.
        /// </summary>
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Readonly and [NonSerialized] fields are left out, and a private field needs
            // [SerializeField]. Static fields never appear, since Fields asks for instance fields
            // only.
            return Fields(type).Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)));
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            // The walk stops at the first base type outside the game's assembly, so Unity's own
            // fields are never returned.
            for (Type t = type; t != null && t.Assembly == Game; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return field;
                }
            }
        }
    }
}
