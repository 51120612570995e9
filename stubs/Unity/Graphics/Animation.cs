// Stand-in for Unity's animation classes in UnityEngine (Animator, AnimatorStateInfo,
// RuntimeAnimatorController, AnimationClip, AnimationEvent, StateMachineBehaviour). No state machine
// runs: the Animator keeps its parameters, IK targets and the state last started with Play. A state
// played or a trigger set starts the controller's clip of that name, if it has one: as its time passes,
// the clip's curves set their float fields (on the components at their paths below the animator's
// GameObject) and its events call their methods on the animator's GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash) { this.fullPathHash = fullPathHash; }
        /// <summary>
        /// This holds whatever hash Play got, such as a bare state name's. Unity's fullPathHash
        /// hashes the layer-qualified path.
        /// </summary>
        public int fullPathHash { get; }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = string.Empty;
        public string stringParameter { get; set; } = string.Empty;
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public float time { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        private readonly List<(string Path, Type Type, string Property, AnimationCurve Curve)> m_Curves = new List<(string, Type, string, AnimationCurve)>();

        public float length { get; set; }

        public AnimationEvent[] events => m_Events.ToArray();

        public void AddEvent(AnimationEvent evt) => m_Events.Add(evt);

        /// <summary>A curve of the float field or property of the component of that type at the path (from the animator's object).</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) => m_Curves.Add((relativePath, type, propertyName, curve));

        internal IEnumerable<(string Path, Type Type, string Property, AnimationCurve Curve)> Curves => m_Curves;

        internal AnimationEvent[] SortedEvents => m_Events.OrderBy(e => e.time).ToArray();
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        // Parameters by id (bools and triggers as 1/0). A write makes a new table, so a clone made by
        // Instantiate never shares changes with its original.
        private Dictionary<int, float> m_Params = new Dictionary<int, float>();
        private readonly Vector3[] m_IKPositions = new Vector3[4], m_IKHintPositions = new Vector3[4];
        private readonly Quaternion[] m_IKRotations = new Quaternion[4];
        private readonly float[] m_IKPositionWeights = new float[4], m_IKRotationWeights = new float[4], m_IKHintWeights = new float[4];
        private float m_LookAtWeight;
        private int m_StateHash;

        // The clip playing (started by a state or trigger of its name), its time and the events still to come
        private static readonly List<Animator> s_Playing = new List<Animator>();
        private AnimationClip m_Clip;
        private float m_ClipTime;
        private Queue<AnimationEvent> m_Events;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool isInitialized => runtimeAnimatorController != null && isActiveAndEnabled;

        /// <summary>CRC-32 of the name: the same name always gives the same id.</summary>
        public static int StringToHash(string name)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty);
            return unchecked((int)ImageConversion.Crc32(bytes, 0, bytes.Length));
        }

        private void Set(int id, float value) => m_Params = new Dictionary<int, float>(m_Params) { [id] = value };

        public void SetFloat(string name, float value) => Set(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, value);
        public void SetInteger(int id, int value) => Set(id, value);
        public void SetBool(string name, bool value) => Set(StringToHash(name), value ? 1f : 0f);
        public void SetBool(int id, bool value) => Set(id, value ? 1f : 0f);
        public bool GetBool(int id) => m_Params.TryGetValue(id, out float v) && v != 0f;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { Set(id, 1f); StartClip(id); }
        public void ResetTrigger(string name) => Set(StringToHash(name), 0f);
        public void ResetTrigger(int id) => Set(id, 0f);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// Layer and normalizedTime are ignored, so the clip always restarts at time 0. Unity
        /// starts the state at normalizedTime when one is given.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { m_StateHash = stateNameHash; StartClip(stateNameHash); }

        private void StartClip(int id)
        {
            AnimationClip clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && StringToHash(c.name) == id);
            if (clip == null) return;
            m_Clip = clip;
            m_ClipTime = 0f;
            m_Events = new Queue<AnimationEvent>(clip.SortedEvents);
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }

        /// <summary>
        /// Once a frame after Update, as Unity's animators: the playing clips of active animators move on, and the events
        /// they reach call their methods on the animator's GameObject.
        /// </summary>
        internal static void UpdateAll(float deltaTime)
        {
            foreach (Animator animator in s_Playing.ToArray())
            {
                if (!IsAlive(animator)) s_Playing.Remove(animator);
                else if (animator.isActiveAndEnabled) animator.Advance(deltaTime);
            }
        }

        private void Advance(float deltaTime)
        {
            AnimationClip clip = m_Clip;
            m_ClipTime += deltaTime * speed;
            Sample(clip);
            while (m_Clip == clip && m_Events.Count > 0 && m_Events.Peek().time <= m_ClipTime) Send(m_Events.Dequeue());
            if (m_Clip == clip && m_Events.Count == 0 && m_ClipTime >= clip.length) s_Playing.Remove(this);
        }

        /// <summary>Sets each curve's field or property to the curve's value at the clip's time.</summary>
        private void Sample(AnimationClip clip)
        {
            foreach (var curve in clip.Curves)
            {
                Component target = transform.Find(curve.Path)?.GetComponent(curve.Type);
                if (target == null) continue;
                float value = curve.Curve.Evaluate(m_ClipTime);
                FieldInfo field = curve.Type.GetField(curve.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) field.SetValue(target, value);
                else curve.Type.GetProperty(curve.Property)?.SetValue(target, value);
            }
        }

        /// <summary>Calls the event's method on each behaviour of the GameObject that has it (with the event or its parameter).</summary>
        private void Send(AnimationEvent evt)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = null;
                for (Type t = behaviour.GetType(); t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == evt.functionName && m.GetParameters().Length <= 1);
                if (method == null) continue;
                received = true;
                Type parameter = method.GetParameters().Select(p => p.ParameterType).FirstOrDefault();
                // A parameter of any other type gets null. Unity would pass
                // objectReferenceParameter to an Object parameter, which these events lack.
                object argument = parameter == typeof(AnimationEvent) ? evt : parameter == typeof(int) ? evt.intParameter :
                    parameter == typeof(float) ? evt.floatParameter : parameter == typeof(string) ? (object)evt.stringParameter : null;
                try { method.Invoke(behaviour, parameter == null ? null : new[] { argument }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, behaviour); }
            }
            if (!received) Debug.LogError($"AnimationEvent '{evt.functionName}' on animation '{m_Clip.name}' has no receiver! Are you missing a component?");
        }

        /// <summary>Leaves the recorder's playback mode; no recording is kept here.</summary>
        public void StopPlayback() { }

        /// <summary>The state last started with Play (no state machine runs).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(m_StateHash);

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => m_IKPositions[(int)goal] = goalPosition;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => m_IKRotations[(int)goal] = goalRotation;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_IKPositionWeights[(int)goal] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => m_IKRotationWeights[(int)goal] = value;
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) => m_IKHintPositions[(int)hint] = hintPosition;
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => m_IKHintWeights[(int)hint] = value;
        public void SetLookAtWeight(float weight) => m_LookAtWeight = weight;
    }
}
