// Stand-in for Master Audio's playlist controller: keeps its volume, mute flag and the playlist
// it plays; no clip is played.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        public enum AudioPlayerState { Stopped, Playing, Paused }

        [SerializeField] protected float playlistVolume = 1f;

        public string ControllerName => name;
        public string PlaylistName { get; protected set; }
        public AudioPlayerState PlaylistState { get; protected set; }
        public bool PlaylistIsMuted { get; protected set; }
        public float PlaylistVolume { get => playlistVolume; set => playlistVolume = Mathf.Clamp01(value); }

        public static List<PlaylistController> Instances => FindObjectsOfType<PlaylistController>().ToList();

        // The controllers live in the Master Audio prefab that persists across scenes; one the
        // game names that isn't there yet is made then, so a named controller always exists.
        public static PlaylistController InstanceByName(string playlistControllerName, bool logIfMissing = true)
        {
            var found = Instances.FirstOrDefault(c => c.ControllerName == playlistControllerName);
            if (found != null) return found;
            var go = new GameObject(playlistControllerName);
            DontDestroyOnLoad(go);
            return go.AddComponent<PlaylistController>();
        }

        public void StartPlaylist(string playlistName)
        {
            PlaylistName = playlistName;
            PlaylistState = AudioPlayerState.Playing;
        }

        public void MutePlaylist() => PlaylistIsMuted = true;
        public void UnmutePlaylist() => PlaylistIsMuted = false;
    }
}
