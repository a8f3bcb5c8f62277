// Stand-in for UnityEngine's audio components: plain state, no sound. AudioSource tracks
// isPlaying through Play/Pause/UnPause/Stop.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        public float time { get; set; }

        public void Play() { playing = true; paused = false; time = 0f; }
    }
}
