// Stand-in for UnityEngine's audio components: plain state, no sound.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        bool playing;
        public float time { get; set; }
        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        public bool isPlaying => playing;

        public void Play() { playing = true; time = 0f; }
    }
}
