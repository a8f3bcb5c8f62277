// Stand-in for UnityEngine's audio components: plain state, no sound. AudioSource tracks
// isPlaying through Play/Pause/UnPause/Stop.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public int samples => (int)(length * frequency);
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public float pitch { get; set; } = 1f;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public bool mute { get; set; }
        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        [field: SerializeField] public float spatialBlend { get; set; }
        public float time { get; set; }
        public bool isPlaying => playing && !paused;

        public void Play() { playing = true; paused = false; time = 0f; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
        public void Pause() => paused = playing;
        public void UnPause() => paused = false;
        public void Stop() { playing = paused = false; time = 0f; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
