// Stand-in for UnityEngine.ParticleSystem: keeps its settings and play state (on the scaled clock); emits and draws no particles.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_Looping = true;
        [SerializeField] float m_StartLifetime = 5f;
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] MinMaxCurve m_Rate = new MinMaxCurve(10f);
        [SerializeField] Burst[] m_Bursts = new Burst[0];
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_PlayedAt;

        public float duration { get { return m_Duration; } }
        public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        // A system that does not loop has stopped once its last particles have lived their lifetime.
        public bool isPlaying
        {
            get { return m_Playing && (m_Looping || Time.time - m_PlayedAt < m_Duration + m_StartLifetime); }
        }

        public void Play()
        {
            m_Playing = true;
            m_PlayedAt = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        public void Emit(int count)
        {
        }

        // Reads and writes go straight to the particle system, as with Unity's modules.
        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public MinMaxCurve rate { get { return m_System.m_Rate; } set { m_System.m_Rate = value; } }

            // Copies as many bursts as the array holds and returns how many were copied.
            public int GetBursts(Burst[] bursts)
            {
                int count = Math.Min(bursts.Length, m_System.m_Bursts.Length);
                Array.Copy(m_System.m_Bursts, bursts, count);
                return count;
            }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                constantMax = constant;
            }
        }

        [Serializable]
        public struct Burst
        {
            public float time;
            public short minCount;
            public short maxCount;
        }
    }
}
