// Stand-in for the In-game Debug Console asset: the game only imports its namespace, so its
// manager component is here with no members; Debug output goes to the console.
using UnityEngine;

namespace InGameDebugConsole
{
    public class DebugLogManager : MonoBehaviour { }
}
