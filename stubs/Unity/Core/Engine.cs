// Stand-in for Unity's player loop (internal to the stand-in): the registry of live GameObjects and
// MonoBehaviours, the messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy,
// found by reflection on any visibility, base classes too), coroutines, Invoke, the animators' clips (before
// LateUpdate), and Destroy at the end of the frame. Host.RunFrame drives one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    /// <summary>
    /// All state is static and shared for the whole run: behaviours, coroutines, pending Invokes
    /// and queued destroys each sit in their own list, and RunFrame walks them in Unity's order.
    /// Each walk goes over a snapshot of its list, so messages that add or destroy objects do not
    /// disturb the loop in progress. Message lookups are cached by type and name, and a missing
    /// method is cached too.
    /// </summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> s_Destroy = new List<(Object, float)>();
        static readonly List<Invocation> s_Invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        class Invocation { public MonoBehaviour owner; public string method; public float time; public float repeat; }

        internal static void Register(GameObject go) => s_Objects.Add(go);

        // While a scene builder runs, messages wait until the whole scene is made (as when Unity loads a scene).
        internal static int s_Loading;
        // Prefabs the host makes (Host.CreatePrefab) live in no scene and get no messages.
        internal const int AssetScene = -1;
        internal static bool IsAsset(GameObject go) => go.transform.root.gameObject.m_Scene == AssetScene;
        static bool Live(GameObject go) => s_Loading == 0 && !IsAsset(go);

        // ---- messages ----
        static MethodInfo FindMessage(Type type, string message)
        {
            if (s_Methods.TryGetValue((type, message), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_Methods[(type, message)] = m;
            return m;
        }

        internal static bool HasMessage(Object target, string message) => FindMessage(target.GetType(), message) != null;

        internal static object SendMessage(Object target, string message)
        {
            var m = FindMessage(target.GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); return null; }
        }

        /// <summary>A message with one bool argument (OnApplicationPause, OnApplicationFocus).</summary>
        internal static void SendMessage(Object target, string message, bool value)
        {
            MethodInfo m = null;
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(bool) }, null);
            if (m == null) return;
            try { m.Invoke(target, new object[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
        }

        // ---- components ----
        internal static Component AddComponentInternal(GameObject go, Type type, bool sendMessages, bool addRequired = true)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"AddComponent: {type} is not a component type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // Adding a RectTransform turns the object's Transform into one (as in Unity).
                if (go.m_Transform != null && type.IsInstanceOfType(go.m_Transform)) return go.m_Transform;
                var t = (Transform)Activator.CreateInstance(type, true);
                t.m_GameObject = go;
                var old = go.m_Transform;
                if (old != null)
                {
                    t.CopyFrom(old);
                    t.m_Parent = old.m_Parent;
                    if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
                    foreach (var c in old.m_Children) { c.m_Parent = t; t.m_Children.Add(c); }
                    old.m_Children.Clear();
                    old.m_Destroyed = true;
                    go.m_Components[go.m_Components.IndexOf(old)] = t;
                }
                else go.m_Components.Insert(0, t);
                go.m_Transform = t;
                return t;
            }
            // [RequireComponent] adds what the component needs first (a RectTransform for UI graphics, ...)
            if (addRequired)
                foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                        if (needed != null && !needed.IsAbstract && go.GetComponent(needed) == null)
                            AddComponentInternal(go, needed, sendMessages);
            var comp = (Component)Activator.CreateInstance(type, true);
            comp.m_GameObject = go;
            go.m_Components.Add(comp);
            if (comp is MonoBehaviour mb)
            {
                s_Behaviours.Add(mb);
                if (sendMessages && go.activeInHierarchy && Live(go)) AwakeAndEnable(mb);
            }
            return comp;
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                SendMessage(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableSent && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_OnEnableSent = true;
                SendMessage(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableSent) return;
            mb.m_OnEnableSent = false;
            SendMessage(mb, "OnDisable");
        }

        // Called when go has just become active in the hierarchy: Awake/OnEnable down the tree.
        internal static void Activate(GameObject go)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed || !Live(go)) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb) AwakeAndEnable(mb);
            foreach (var child in go.m_Transform.m_Children.ToArray()) Activate(child.gameObject);
        }

        // Called when go has just stopped being active in the hierarchy: OnDisable down the tree.
        internal static void Deactivate(GameObject go) => Deactivate(go, true);
        static void Deactivate(GameObject go, bool top)
        {
            if (!top && !go.m_ActiveSelf) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopAllCoroutines(mb);
                }
            foreach (var child in go.m_Transform.m_Children.ToArray()) Deactivate(child.gameObject, false);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy || !Live(mb.m_GameObject)) return;
            if (mb.m_Enabled) AwakeAndEnable(mb);
            else Disable(mb);
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float t) => s_Destroy.Add((obj, Time.time + Math.Max(0f, t)));

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    DestroyTree(go);
                    go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                    go.m_Transform.m_Parent = null;
                    break;
                case Transform t:
                    Debug.LogError($"Destroying the Transform of '{t.name}' is not permitted; destroy the GameObject instead");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                        StopAllCoroutines(mb);
                        if (mb.m_Awoken) SendMessage(mb, "OnDestroy");
                        s_Behaviours.Remove(mb);
                    }
                    c.m_GameObject?.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                case ScriptableObject so:
                    SendMessage(so, "OnDisable");
                    SendMessage(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    StopAllCoroutines(mb);
                    if (mb.m_Awoken) SendMessage(mb, "OnDestroy");
                    s_Behaviours.Remove(mb);
                }
            foreach (var child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive, bool includeAssets = false)
        {
            foreach (var go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy) || (!includeAssets && IsAsset(go))) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // Roots of one scene, in creation order.
        internal static List<GameObject> Roots(int scene)
            => s_Objects.Where(go => !go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene == scene).ToList();

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (var c in s_Coroutines)
                if (c.m_Owner == owner && (c == co || (routine != null && c.m_Routine == routine))) c.m_Done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in s_Coroutines) if (c.m_Owner == owner) c.m_Done = true;
        }

        // Runs the coroutine until it yields something that waits, or ends.
        static void Step(Coroutine co)
        {
            co.m_SteppedFrame = Time.frameCount;
            co.m_Wait = null;
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_Owner); co.m_Done = true; return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) co.m_Done = true;
                    continue;
                }
                var y = top.Current;
                switch (y)
                {
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        co.m_Wait = w;
                        co.m_ResumeTime = Time.time + w.m_Seconds;
                        return;
                    default:
                        co.m_Wait = y;  // null, WaitForEndOfFrame, Coroutine, AsyncOperation, anything else: next frame
                        return;
                }
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.m_Done) return false;
            if (!Object.IsAlive(co.m_Owner) || !co.m_Owner.m_GameObject.activeInHierarchy) { co.m_Done = true; return false; }
            switch (co.m_Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= co.m_ResumeTime;
                case Coroutine other: return !endOfFrame && (other.m_Done || other == co);
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame && co.m_SteppedFrame != Time.frameCount;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_Coroutines.ToArray())
                if (Ready(co, endOfFrame)) Step(co);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- Invoke ----
        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
            => s_Invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method)
            => s_Invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => s_Invokes.Any(i => i.owner == owner && i.method == method);

        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (!Object.IsAlive(inv.owner)) { s_Invokes.Remove(inv); continue; }
                if (Time.time < inv.time || !inv.owner.m_GameObject.activeInHierarchy) continue;
                if (inv.repeat > 0f) inv.time += inv.repeat; else s_Invokes.Remove(inv);
                var m = FindMessage(inv.owner.GetType(), inv.method);
                if (m == null) { Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called."); continue; }
                try { m.Invoke(inv.owner, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, inv.owner); }
            }
        }

        // ---- the frame ----
        static bool Eligible(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_Enabled && mb.m_Awoken && mb.m_GameObject.activeInHierarchy;

        internal static void RunFrame()
        {
            UnityEngine.SceneManagement.SceneManager.ProcessPending();
            UnityEngine.Networking.UnityWebRequest.PollAll();
            foreach (var mb in s_Behaviours.ToArray())
                if (Eligible(mb) && !mb.m_Started)
                {
                    mb.m_Started = true;
                    // IEnumerator Start() runs as a coroutine, as in Unity
                    if (SendMessage(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
                }
            RunFixedUpdates();
            foreach (var mb in s_Behaviours.ToArray())
                if (Eligible(mb) && mb.m_Started) SendMessage(mb, "Update");
            RunInvokes();
            RunCoroutines(false);
            Animator.UpdateAll(Time.deltaTime);
            foreach (var mb in s_Behaviours.ToArray())
                if (Eligible(mb) && mb.m_Started) SendMessage(mb, "LateUpdate");
            // The immediate-mode GUI: the frame's labels are those its OnGUI calls draw
            GUI.s_Labels.Clear();
            // OnGUI is sent once per frame here; Unity sends it at least twice a frame, for the
            // layout and the repaint events, and once more for each input event.
            foreach (var mb in s_Behaviours.ToArray())
                if (Eligible(mb) && mb.m_Started) SendMessage(mb, "OnGUI");
            RunCoroutines(true);
            DestroyDue();
        }

        static float s_FixedAccumulator;

        // FixedUpdate as many times as whole fixed steps fit in the time that passed (at most a third of a second).
        static void RunFixedUpdates()
        {
            // The cap is fixed at a third of a second, which is the default of Unity's
            // Time.maximumDeltaTime; in Unity, a project or a script can change that value.
            s_FixedAccumulator += Math.Min(Time.deltaTime, 1f / 3f);
            while (Time.fixedDeltaTime > 0f && s_FixedAccumulator >= Time.fixedDeltaTime)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.s_InFixedUpdate = true;
                try
                {
                    foreach (var mb in s_Behaviours.ToArray())
                        if (Eligible(mb) && mb.m_Started) SendMessage(mb, "FixedUpdate");
                }
                finally { Time.s_InFixedUpdate = false; }
            }
        }

        internal static void DestroyDue()
        {
            while (true)
            {
                var due = s_Destroy.Where(d => d.time <= Time.time).ToList();
                if (due.Count == 0) return;
                s_Destroy.RemoveAll(d => d.time <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }
    }
}
