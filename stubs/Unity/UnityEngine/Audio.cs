// Stand-in for UnityEngine's audio components: plain state, no sound.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public float time { get; set; }

        public void Play() => time = 0f;
    }
}
