// Stand-in for Unity's effects, audio and device parts (ParticleSystem, ParticleSystemRenderer,
// AudioSource, Handheld), written for the scripts under src/. Not the engine's code: no particle is
// simulated and no sound is played; each keeps what the scripts set for the host to read back.
namespace UnityEngine
{
    /// <summary>
    /// Records whether it plays and its start colour. It starts stopped (no play on awake) and, with
    /// no duration modelled, plays until stopped. Like Unity's, it comes with its renderer.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);

        public bool isPlaying { get; private set; }

        /// <summary>A handle on the system: setting its properties writes through, even on a copy.</summary>
        public MainModule main { get { return new MainModule(this); } }

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.isPlaying = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.isPlaying = false;
        }

        /// <summary>Removes the particles; there are none to remove here.</summary>
        public void Clear(bool withChildren = true) { }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxGradient startColor
            {
                get { return m_System.m_StartColor; }
                set { m_System.m_StartColor = value; }
            }
        }

        /// <summary>A start colour; only the constant-colour mode is kept.</summary>
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    /// <summary>Records play and stop: with no clip length modelled, it plays until stopped.</summary>
    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        /// <summary>Host-side: how many times Play was called.</summary>
        public int PlayCount { get; private set; }

        public void Play()
        {
            isPlaying = true;
            PlayCount++;
        }

        public void Stop() { isPlaying = false; }
    }

    /// <summary>The device: a vibration only counts that it was asked for.</summary>
    public static class Handheld
    {
        static Handheld() { EngineLoop.Resetting += () => VibrateCount = 0; }

        /// <summary>Host-side: Vibrate calls since the last EngineLoop.Reset.</summary>
        public static int VibrateCount { get; private set; }

        public static void Vibrate() { VibrateCount++; }
    }
}
