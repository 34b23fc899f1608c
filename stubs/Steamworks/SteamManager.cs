// Stand-in for SteamManager (the Steamworks.NET helper component, global namespace). Steam is not
// running, so it never initialises and every Steam path takes the game's own "not initialised" branch.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return false; } }
}
