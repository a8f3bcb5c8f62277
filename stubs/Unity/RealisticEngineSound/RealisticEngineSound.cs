// Stand-in for the Realistic Engine Sound asset: keeps the values the bike sets each frame; no
// sound is mixed.
using UnityEngine;

public class RealisticEngineSound : MonoBehaviour
{
    public float masterVolume = 1f;
    public float engineCurrentRPM;
    public bool gasPedalPressing;
}
