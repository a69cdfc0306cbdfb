// Stand-in for UnityEngine's audio (AudioSource, AudioClip, AudioListener, Audio.AudioMixerGroup) (Unity is not on this machine): plain, nothing is heard; sources keep what is set and Play and Stop record isPlaying.
namespace UnityEngine
{
    public partial class AudioBehaviour : Behaviour
    {
    }

    public sealed partial class AudioClip : Object
    {
        [SerializeField] float m_Length;

        public float length
        {
            get { return m_Length; }
        }
    }

    public sealed partial class AudioListener : AudioBehaviour
    {
    }

    public sealed partial class AudioSource : AudioBehaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] Audio.AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] float m_PanStereo;
        [SerializeField] bool m_Loop;
        bool playing;
        float playTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public float panStereo { get { return m_PanStereo; } set { m_PanStereo = Mathf.Clamp(value, -1f, 1f); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool isPlaying { get { return playing; } }
        public float time { get { return playTime; } set { playTime = value; } }

        /// <summary>
        /// isPlaying stays true until Stop, with or without a clip, and time never advances, unlike
        /// Unity, where a clip that does not loop stops by itself at its end.
        /// </summary>
        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            playTime = 0f;
        }
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object
    {
    }
}
