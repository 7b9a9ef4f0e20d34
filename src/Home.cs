using HarmonyLib;

namespace CityPlanner;

internal static class Home
{
    internal enum Mode { Own, Buy }
    private static ResidenceController reserved;
    private static ResidencePreset original;
    private static ResidencePreset stand_in;
    private static bool own;
    private static bool swapPlayerHome;

    // Gives the reserved home its original preset back and drops the stand-in
    public static void Restore()
    {
        if (reserved != null && original != null) reserved.preset = original;
        if (stand_in != null) UnityEngine.Object.Destroy(stand_in);
        reserved = null;
        stand_in = null;
        original = null;
        // Clearing the swap flag keeps a later SetResidence call from being redirected.
        own = swapPlayerHome = false;
    }

    // Once, the player's new home is the reserved one instead
    [HarmonyPatch(typeof(Player), nameof(Player.SetResidence))]
    private static class PlayerHomePatch
    {
        private static void Prefix(ref ResidenceController newHome)
        {
            // Compared by native pointer, since two wrappers can stand for the same home.
            if (!swapPlayerHome || reserved == null || newHome == null || newHome.Pointer == reserved.Pointer) return;
            // The flag drops before the swap, so only the first new home is replaced.
            swapPlayerHome = false;
            newHome = reserved;
        }
    }
}
