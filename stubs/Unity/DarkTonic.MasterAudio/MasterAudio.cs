// Stand-in for Dark Tonic's Master Audio: keeps bus volumes, the mute state and, through the
// playlist controllers, the playing playlist; sounds play nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        // Inspector pickers for a sound group or playlist name on a string field.
        public class SoundGroupAttribute : PropertyAttribute { }
        public class PlaylistAttribute : PropertyAttribute { }

        // Buses are made on first use, as if the Master Audio prefab held every bus the game names.
        static readonly Dictionary<string, GroupBus> buses = new Dictionary<string, GroupBus>();

        public static bool MixerMuted { get; set; }

        public static GroupBus GrabBusByName(string busName)
        {
            if (!buses.TryGetValue(busName ?? "", out var bus))
                buses[busName ?? ""] = bus = new GroupBus { busName = busName };
            return bus;
        }

        public static void SetBusVolumeByName(string busName, float newVolume) => GrabBusByName(busName).volume = Mathf.Clamp01(newVolume);

        public static void PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) { }

        public static void StartPlaylist(string playlistControllerName, string playlistName) =>
            PlaylistController.InstanceByName(playlistControllerName).StartPlaylist(playlistName);

        public static void MutePlaylist(string playlistControllerName) => PlaylistController.InstanceByName(playlistControllerName).MutePlaylist();

        public static void MuteEverything()
        {
            MixerMuted = true;
            foreach (var c in PlaylistController.Instances) c.MutePlaylist();
        }

        public static void UnmuteEverything()
        {
            MixerMuted = false;
            foreach (var c in PlaylistController.Instances) c.UnmutePlaylist();
        }
    }

    public class GroupBus
    {
        public string busName;
        public float volume = 1f;
    }
}
