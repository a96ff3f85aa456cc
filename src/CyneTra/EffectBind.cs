/*
 * Plays a particle and animation effect after a delay, for a set duration, placed relative to a
 * target. Play resets the state, starts the delay timer, and then either places the effect once
 * beside the target or looks up a bone under it by name. Refesh must be called repeatedly. Once
 * the delay has ended, it starts the duration timer and plays the cached particle systems and
 * animations. In follow mode it keeps the effect on the bone, and it marks the effect complete
 * when the duration ends. Stop ends the effect at any point.
 */
using UnityEngine;
using DG.Tweening;

namespace CyneTra
{
    public class EffectBind : MonoBehaviour
    {
        /// <summary>
        /// With none, Play places the effect once. Any other value makes Play search the target for
        /// boneName.
        /// </summary>
        public BindType bindType = BindType.none;

        public string boneName = string.Empty;

        public Transform bone;

        public bool applyTerrain = false;

        public Vector3 positionOffset = Vector3.zero;

        public Vector3 rotateOffset = Vector3.zero;

        public float heightOffset = 0.0f;

        public float trackSpeed = 0.0f;

        public float delay = 0.0f;

        public float duration = 0.0f;

        private FiniteTime m_delay = new FiniteTime();

        private FiniteTime m_duration = new FiniteTime();

        private ParticleSystem[] m_particleSystems;

        private Animation[] m_animations;

        /// <summary>
        /// Set by Stop, or by Refesh when the duration ends. Play resets it, so the same effect can
        /// be replayed.
        /// </summary>
        private bool m_isComplete = false;

        public bool isEnd
        {
            get
            {
                // The effect counts as finished once it completed or was stopped, or once its
                // started duration timer has run out.
                return m_isComplete || (m_duration.isRunning && m_duration.isEnd);
            }
        }

        void Awake()
        {
            // Children are cached once here. Particle systems or animations added later are not
            // played, stopped or recoloured, except trails, which SetColor fetches on each call.
            m_particleSystems = GetComponentsInChildren<ParticleSystem>();

            m_animations = GetComponentsInChildren<Animation>();
        }

        public void Play(Transform target)
        {
            m_isComplete = false;

            m_delay.Start(delay);

            if (target != null)
            {
                if (bindType == BindType.none)
                {
                    transform.position = target.position + positionOffset;

                    transform.eulerAngles = target.eulerAngles + rotateOffset;
                }
                else
                {
                    // Only the bone is stored here. Following it happens in Refesh while the
                    // duration runs, and only for follow.
                    bone = GetChildByName(target, boneName);
                }
            }
        }

        public void SetColor(Color color)
        {

            foreach (var particleSystem in m_particleSystems)
            {
                // Reading material gives each renderer its own material instance, so the shared
                // asset keeps its color.
                Renderer render = particleSystem.GetComponent<Renderer>();
                if (render != null)
                    render.material.color = color;
                var main = particleSystem.main;
                main.startColor = color;
            }

            var trailRenders = GetComponentsInChildren<TrailRenderer>();
            foreach (TrailRenderer trailRender in trailRenders)
            {
                trailRender.startColor = color;
                trailRender.endColor = color;
            }
        }

        public void Stop()
        {
            if (m_particleSystems != null)
            {
                foreach (var particleSystem in m_particleSystems)
                {
                    particleSystem.Stop();
                }
            }

            if (m_animations != null)
            {
                foreach (var animation in m_animations)
                {
                    animation.Stop();
                }
            }

            m_duration.Stop();

            m_isComplete = true;
        }

        public void Refesh()
        {
            // Once the effect is complete, further calls do nothing until Play runs again.
            if (m_isComplete)
                return;

            if (isEnd)
            {
                m_duration.Stop();

                m_isComplete = true;

                return;
            }

            // The !isRunning guard makes this run once per Play, not on every call while the delay
            // stays ended.
            if (m_delay.isEnd && !m_duration.isRunning)
            {
                m_duration.Start(duration);

                foreach (var ptc in m_particleSystems)
                {
                    ptc.Play();
                }

                foreach (var animation in m_animations)
                {
                    animation.Play();
                }
            }

            // Tracking happens only inside the running duration. Bind types other than none and
            // follow only log a message.
            if (m_duration.isRunning && !m_duration.isEnd && bindType != BindType.none)
            {
                if (bindType == BindType.follow)
                {
                    if (bone != null)
                    {
                        transform.position = bone.position + positionOffset;

                        transform.eulerAngles = bone.eulerAngles + rotateOffset;
                    }
                }
                else
                {

                    Debug.Log("<color=#ff0000>跟踪尚未支持,马上支持...</color>");
                }
            }
        }

        private Transform GetChildByName(Transform root, string name)
        {
            if (root == null)
                return null;

            // A depth-first, case-insensitive search that tests the root before its children and
            // returns the first match in child order.
            if (root.name.ToLower() == name.ToLower())
                return root;

            foreach (Transform child in root)
            {
                Transform trans = GetChildByName(child, name);
                if (trans != null)
                    return trans;
            }

            return null;
        }
    }
}
