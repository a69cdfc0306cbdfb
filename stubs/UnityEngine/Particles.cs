// Stand-in for UnityEngine.ParticleSystem and Gradient (Unity is not on this machine): plain, nothing is drawn; Play and Stop record isPlaying, and the modules keep their values on the system.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend,
        Fixed
    }

    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public partial class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = new GradientColorKey[0];
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = new GradientAlphaKey[0];
        [SerializeField] GradientMode m_Mode;

        public GradientMode mode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (GradientColorKey[])colorKeys.Clone();
            m_AlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
        TwoGradients,
        RandomColor
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local,
        Shape
    }

    public sealed partial class ParticleSystem : Component
    {
        [Serializable]
        public partial struct MinMaxGradient
        {
            [SerializeField] ParticleSystemGradientMode m_Mode;
            [SerializeField] Color m_Color;
            [SerializeField] Gradient m_Gradient;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_Color = color;
                m_Gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_Color = Color.black;
                m_Gradient = gradient;
            }

            public ParticleSystemGradientMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }
        }

        public partial struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return system.m_StartColor; }
                set { system.m_StartColor = value; }
            }

            /// <summary>
            /// Loop can only be read here, and so can scalingMode below. Unity's MainModule lets
            /// the game set both.
            /// </summary>
            public bool loop
            {
                get { return system.m_Looping; }
            }

            public float duration
            {
                get { return system.m_Duration; }
                // This stub takes a new duration even while the system plays. Unity does not
                // change the duration of a playing system and logs an error instead.
                set { system.m_Duration = value; }
            }

            public ParticleSystemScalingMode scalingMode
            {
                get { return system.m_ScalingMode; }
            }
        }

        public partial struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float rateOverTimeMultiplier
            {
                get { return system.m_RateOverTimeMultiplier; }
                set { system.m_RateOverTimeMultiplier = value; }
            }
        }

        public partial struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float x
            {
                get { return system.m_VelocityX; }
                set { system.m_VelocityX = value; }
            }
        }

        [SerializeField] bool m_Looping;
        [SerializeField] float m_Duration = 5f;
        [SerializeField] MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        [SerializeField] float m_RateOverTimeMultiplier = 10f;
        [SerializeField] float m_VelocityX;
        bool playing;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public VelocityOverLifetimeModule velocityOverLifetime
        {
            get { return new VelocityOverLifetimeModule(this); }
        }

        public bool isPlaying
        {
            // This changes only through Play and Stop. In Unity, a system that does not loop stops
            // playing by itself once its duration has passed and its particles have died.
            get { return playing; }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem s in systems(withChildren))
            {
                s.playing = true;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem s in systems(withChildren))
            {
                s.playing = false;
            }
        }

        ParticleSystem[] systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
