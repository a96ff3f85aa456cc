// Stand-in for Unity's animation components (Animator, Animation, AnimationClip,
// RuntimeAnimatorController and their info structs), written for the scripts under src/. Not the
// engine's code: no state machine, blending or pose is computed. An Animator keeps what the scripts
// set (parameters, triggers, IK goals, hints and weights) for the host to read back, and plays one
// clip per layer by name, whose normalizedTime the frame loop advances.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }

    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }

    public class AnimationClip : Object
    {
        public AnimationClip() { }

        /// <summary>Host-side: a clip with its name, length in seconds and frame rate.</summary>
        public AnimationClip(string name, float length, float frameRate = 60f)
        {
            this.name = name;
            this.length = length;
            this.frameRate = frameRate;
        }

        /// <summary>Seconds; settable by the host (in Unity it comes from the curves).</summary>
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
    }

    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController() { }

        /// <summary>Host-side: a controller whose states are these clips, each state named as its clip.</summary>
        public RuntimeAnimatorController(params AnimationClip[] clips) { animationClips = clips; }

        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip, float weight) { this.clip = clip; this.weight = weight; }

        public AnimationClip clip { get; }
        public float weight { get; }
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;

        internal AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            m_Name = name;
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        /// <summary>Not wrapped: 1.5 is halfway through the second pass.</summary>
        public float normalizedTime { get; }
        public float length { get; }

        /// <summary>The state's name, or its full path on the base layer ("Base Layer.Name").</summary>
        public bool IsName(string name) { return m_Name != null && (name == m_Name || name == "Base Layer." + m_Name); }
    }

    public class Animator : Behaviour
    {
        class State
        {
            public AnimationClip clip;
            public float normalizedTime;
        }

        readonly Dictionary<string, int> m_Integers = new Dictionary<string, int>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly HashSet<string> m_SetTriggers = new HashSet<string>();
        readonly Dictionary<int, State> m_States = new Dictionary<int, State>();
        readonly Vector3[] m_IKPositions = new Vector3[4];
        readonly Quaternion[] m_IKRotations = { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
        readonly float[] m_IKPositionWeights = new float[4], m_IKRotationWeights = new float[4];
        readonly Vector3[] m_IKHintPositions = new Vector3[4];
        readonly float[] m_IKHintPositionWeights = new float[4];
        RuntimeAnimatorController m_Controller;

        static Animator() { EngineLoop.Updating += Advance; }

        /// <summary>Setting another controller stops what was playing.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_States.Clear(); }
        }


        // Parameters: plain records, 0/false when never set.
        public void SetInteger(string name, int value) { m_Integers[name] = value; }
        public int GetInteger(string name) { return m_Integers.TryGetValue(name, out var v) ? v : 0; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { return m_Floats.TryGetValue(name, out var v) ? v : 0f; }

        /// <summary>Host-side: every SetTrigger call, in order.</summary>
        public readonly List<string> TriggersSet = new List<string>();

        /// <summary>No transition consumes a trigger here: it stays set.</summary>
        public void SetTrigger(string name)
        {
            TriggersSet.Add(name);
            m_SetTriggers.Add(name);
        }


        /// <summary>Host-side: whether the trigger is set and not reset since.</summary>
        public bool IsTriggerSet(string name) { return m_SetTriggers.Contains(name); }

        /// <summary>Host-side: how many times SetTrigger was called with this name.</summary>

        // IK: goals, hints and look-at as plain records.
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { m_IKPositions[(int)goal] = goalPosition; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { return m_IKPositions[(int)goal]; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { m_IKRotations[(int)goal] = goalRotation; }
        public Quaternion GetIKRotation(AvatarIKGoal goal) { return m_IKRotations[(int)goal]; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { m_IKPositionWeights[(int)goal] = value; }
        public float GetIKPositionWeight(AvatarIKGoal goal) { return m_IKPositionWeights[(int)goal]; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { m_IKRotationWeights[(int)goal] = value; }
        public float GetIKRotationWeight(AvatarIKGoal goal) { return m_IKRotationWeights[(int)goal]; }
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { m_IKHintPositions[(int)hint] = hintPosition; }
        public Vector3 GetIKHintPosition(AvatarIKHint hint) { return m_IKHintPositions[(int)hint]; }
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { m_IKHintPositionWeights[(int)hint] = value; }
        public float GetIKHintPositionWeight(AvatarIKHint hint) { return m_IKHintPositionWeights[(int)hint]; }

        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f)
        {
            LookAtWeight = weight;
            LookAtBodyWeight = bodyWeight;
            LookAtHeadWeight = headWeight;
            LookAtEyesWeight = eyesWeight;
            LookAtClampWeight = clampWeight;
        }

        public void SetLookAtPosition(Vector3 lookAtPosition) { LookAtPosition = lookAtPosition; }

        /// <summary>Host-side: the last SetLookAtWeight and SetLookAtPosition values.</summary>
        public float LookAtWeight { get; private set; }
        public float LookAtBodyWeight { get; private set; }
        public float LookAtHeadWeight { get; private set; } = 1f;
        public float LookAtEyesWeight { get; private set; }
        public float LookAtClampWeight { get; private set; } = 0.5f;
        public Vector3 LookAtPosition { get; private set; }

        /// <summary>
        /// Plays the controller's clip of that name on the layer (-1 is the base layer). The default
        /// normalizedTime keeps the time of a state already playing and starts another at 0. An
        /// unknown name warns and changes nothing, as in Unity.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var clip = FindClip(stateName);
            if (clip == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            if (layer < 0) layer = 0;
            m_States.TryGetValue(layer, out var current);
            if (float.IsNegativeInfinity(normalizedTime))
                normalizedTime = current != null && current.clip == clip ? current.normalizedTime : 0f;
            m_States[layer] = new State { clip = clip, normalizedTime = normalizedTime };
        }

        /// <summary>Switches at once: no transition is blended, whatever its duration.</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1,
            float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }

        /// <summary>The clip playing on the layer at weight 1; empty when nothing plays there.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return m_States.TryGetValue(layerIndex, out var s)
                ? new[] { new AnimatorClipInfo(s.clip, 1f) }
                : new AnimatorClipInfo[0];
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return m_States.TryGetValue(layerIndex, out var s)
                ? new AnimatorStateInfo(s.clip.name, s.normalizedTime, s.clip.length)
                : new AnimatorStateInfo(null, 0f, 0f);
        }

        AnimationClip FindClip(string name)
        {
            if (m_Controller == null || m_Controller.animationClips == null) return null;
            foreach (var clip in m_Controller.animationClips)
                if (clip != null && clip.name == name) return clip;
            return null;
        }

        /// <summary>Each frame: every enabled animator on an active object moves its states on by deltaTime / length.</summary>
        static void Advance(float deltaTime)
        {
            foreach (var animator in FindObjectsOfType<Animator>())
            {
                if (!animator.enabled) continue;
                foreach (var s in animator.m_States.Values)
                    if (s.clip.length > 0f) s.normalizedTime += deltaTime / s.clip.length;
            }
        }
    }

    /// <summary>The legacy animation component: records whether it plays (no clip is sampled).</summary>
    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            isPlaying = true;
            return true;
        }

        public void Stop() { isPlaying = false; }
    }
}
