// Stand-in for Unity's animation classes in UnityEngine (Animator, AnimatorStateInfo,
// RuntimeAnimatorController, AnimationClip, AnimationEvent, StateMachineBehaviour). No clips are
// sampled and no state machine runs: the Animator keeps its parameters, IK targets and the state
// last started with Play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash) { this.fullPathHash = fullPathHash; }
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

        public float length { get; set; }

        public void AddEvent(AnimationEvent evt) => m_Events.Add(evt);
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
        public void SetTrigger(string name) => Set(StringToHash(name), 1f);
        public void SetTrigger(int id) => Set(id, 1f);
        public void ResetTrigger(string name) => Set(StringToHash(name), 0f);
        public void ResetTrigger(int id) => Set(id, 0f);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_StateHash = stateNameHash;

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
