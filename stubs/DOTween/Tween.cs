// Stand-in for DOTween (DG.Tweening, DG.Tweening.Core), the tween library the scripts under src/
// call: a small tween engine that the stand-in frame loop advances. Written from the scripts' calls,
// not the library's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, InOutCubic }

    /// <summary>
    /// A tween: waits its delay, then starts (reads its start value, fires OnPlay) and runs; when it
    /// completes it fires OnComplete and is killed (auto-kill). Kill stops it where it is.
    /// </summary>
    public abstract class Tween
    {
        internal float m_Delay;
        internal Ease m_Ease = Ease.OutQuad;
        internal bool m_AutoKill = true;
        internal TweenCallback m_OnPlay, m_OnComplete;
        internal Sequence m_Owner;
        internal readonly Object m_Target;
        float m_DelayElapsed;
        bool m_Started, m_Completed, m_Killed;

        internal Tween(Object target) { m_Target = target; }

        /// <summary>False once killed (by Kill, by auto-kill on completion, or because its target was destroyed).</summary>
        public bool IsActive() { return !m_Killed; }

        public void Kill()
        {
            if (m_Killed) return;
            m_Killed = true;
            OnKill();
        }

        internal bool Killed { get { return m_Killed; } }

        /// <summary>Advances by dt; true once finished (completed or killed), with dt set to the time left over.</summary>
        internal bool Step(ref float dt)
        {
            if (m_Killed || m_Completed) return true;
            if (!ReferenceEquals(m_Target, null) && m_Target == null)
            {
                Kill();
                return true;
            }
            if (!m_Started)
            {
                m_DelayElapsed += dt;
                if (m_DelayElapsed < m_Delay - DOTween.Epsilon) { dt = 0f; return false; }
                dt = Mathf.Max(0f, m_DelayElapsed - m_Delay);
                m_Started = true;
                Startup();
                m_OnPlay?.Invoke();
                if (m_Killed) return true;
            }
            if (!Run(ref dt)) return m_Killed;
            m_Completed = true;
            m_OnComplete?.Invoke();
            if (m_AutoKill && m_Owner == null) Kill();
            return true;
        }

        /// <summary>Reads the start value, once the delay has passed.</summary>
        internal virtual void Startup() { }
        /// <summary>Runs by dt; true when done, with dt set to the time left over.</summary>
        internal abstract bool Run(ref float dt);
        internal virtual void OnKill() { }
    }

    /// <summary>A tween of one value from its start (read when it starts) to its end over a duration.</summary>
    public class Tweener : Tween
    {
        readonly float m_Duration;
        readonly Action m_ReadStart;
        readonly Action<float> m_Apply;
        float m_Elapsed;

        /// <summary>apply(1) must set the exact end value.</summary>
        internal Tweener(Object target, float duration, Action readStart, Action<float> apply) : base(target)
        {
            m_Duration = duration;
            m_ReadStart = readStart;
            m_Apply = apply;
        }

        internal override void Startup() { m_ReadStart(); }

        internal override bool Run(ref float dt)
        {
            m_Elapsed += dt;
            if (m_Elapsed >= m_Duration - DOTween.Epsilon)
            {
                dt = Mathf.Max(0f, m_Elapsed - m_Duration);
                m_Apply(1f);
                return true;
            }
            dt = 0f;
            m_Apply(DOTween.Evaluate(m_Ease, m_Elapsed / m_Duration));
            return false;
        }

        /// <summary>A tween of a value through a getter and setter, with the given interpolation.</summary>
        internal static Tweener Of<T>(Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            T start = default(T);
            return new Tweener(target, duration, () => start = getter(), u => setter(u >= 1f ? endValue : lerp(start, endValue, u)));
        }
    }

    /// <summary>Runs its appended tweens and intervals one after another, then completes.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<Tween> m_Items = new List<Tween>();
        int m_Index;

        internal Sequence() : base(null) { }

        public Sequence Append(Tween t)
        {
            DOTween.Detach(t);
            t.m_Owner = this;
            m_Items.Add(t);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            m_Items.Add(new Interval { m_Owner = this, m_Delay = interval });
            return this;
        }

        internal override bool Run(ref float dt)
        {
            while (m_Index < m_Items.Count)
            {
                var item = m_Items[m_Index];
                if (!item.Step(ref dt)) return false;
                if (item.Killed)
                {
                    Kill();
                    return false;
                }
                m_Index++;
            }
            return true;
        }

        internal override void OnKill()
        {
            foreach (var item in m_Items) item.Kill();
        }

        /// <summary>A pause in a sequence: only its delay.</summary>
        sealed class Interval : Tween
        {
            public Interval() : base(null) { }
            internal override bool Run(ref float dt) { return true; }
        }
    }

    /// <summary>Keeps the running tweens and advances them each frame with the frame's deltaTime.</summary>
    public static class DOTween
    {
        /// <summary>Time tolerance for reaching a delay's or a duration's end despite float sums.</summary>
        internal const float Epsilon = 1e-4f;
        static readonly List<Tween> s_Tweens = new List<Tween>();

        static DOTween()
        {
            EngineLoop.Updating += Update;
            EngineLoop.Resetting += () => s_Tweens.Clear();
        }

        public static Tweener To(Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
        {
            return Add(Tweener.Of(null, () => getter(), v => setter(v), endValue, duration, Mathf.LerpUnclamped));
        }

        public static Sequence Sequence() { return Add(new Sequence()); }

        internal static T Add<T>(T t) where T : Tween
        {
            s_Tweens.Add(t);
            return t;
        }

        internal static void Detach(Tween t) { s_Tweens.Remove(t); }

        /// <summary>Kills the running tweens on the target where they are (not those in a sequence); returns how many.</summary>
        internal static int Kill(Object target)
        {
            var killed = s_Tweens.FindAll(t => !t.Killed && ReferenceEquals(t.m_Target, target));
            foreach (var t in killed) t.Kill();
            return killed.Count;
        }

        static void Update(float deltaTime)
        {
            foreach (var t in s_Tweens.ToArray())
            {
                float dt = deltaTime;
                t.Step(ref dt);
            }
            s_Tweens.RemoveAll(t => t.Killed);
        }

        /// <summary>The standard easing curves, progress 0..1 in and out.</summary>
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) * (2f - 2f * t) / 2f;
                default: return t;
            }
        }
    }
}
