// Stand-in for the Unity engine's ParticleSystem (UnityEngine). No particle is drawn: the system keeps
// its modules' values and a plain count, more than zero while it emits (playing, emission on, looping
// or within main.duration) and for startLifetime after that or after Emit, 0 after Clear. A
// non-looping system stops playing once its duration has passed and its particles are gone. The
// module structs are views onto the system, as in the engine.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }

            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }

            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            internal ParticleSystem system;

            public float duration { get { return system.duration; } set { system.duration = value; } }
            public bool loop { get { return system.loop; } set { system.loop = value; } }
            public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
            public MinMaxCurve startSize { get { return system.startSize; } set { system.startSize = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;

            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
        }

        float duration = 5f;
        bool loop = true;
        MinMaxCurve startLifetime = 5f;
        MinMaxCurve startSize = 1f;
        bool emissionEnabled = true;
        bool playing;
        bool paused;
        float playTime;
        float age;
        float aliveUntil;
        int count;

        public MainModule main { get { return new MainModule { system = this }; } }
        public EmissionModule emission { get { return new EmissionModule { system = this }; } }

        public bool isPlaying { get { return playing && !paused; } }

        public int particleCount { get { return age < aliveUntil ? count : 0; } }

        float lifetime { get { return startLifetime.mode == ParticleSystemCurveMode.TwoConstants ? startLifetime.constantMax : startLifetime.constant; } }

        bool emitting { get { return playing && emissionEnabled && (loop || playTime < duration); } }

        public void Play()
        {
            if (!playing)
                playTime = 0f;
            paused = false;
            playing = true;
            Refresh(1);
        }

        public void Pause() { paused = true; }

        public void Clear() { aliveUntil = age; count = 0; }

        public void Emit(int count)
        {
            this.count = particleCount + count;
            aliveUntil = age + lifetime;
        }

        void Refresh(int atLeast)
        {
            if (!emitting)
                return;
            count = Math.Max(particleCount, atLeast);
            aliveUntil = age + lifetime;
        }

        // Deactivating the object stops the system and drops its particles.
        void OnDisable()
        {
            playing = paused = false;
            Clear();
        }

        void Update()
        {
            if (paused)
                return;
            float dt = Time.deltaTime;
            age += dt;
            if (!playing)
                return;
            playTime += dt;
            Refresh(1);
            if (!loop && playTime >= duration && particleCount == 0)
                playing = false;
        }
    }
}
