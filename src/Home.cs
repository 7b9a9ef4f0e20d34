using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace CityPlanner;

internal static class Home
{
    internal enum Mode { Own, Buy }
    private static ResidenceController reserved;
    private static ResidencePreset original;
    private static ResidencePreset standIn;
    private static bool own;
    private static bool swapPlayerHome;

    // Gives the reserved home its original preset back and drops the stand-in
    public static void Restore()
    {
        if (reserved != null && original != null) reserved.preset = original;
        if (standIn != null) UnityEngine.Object.Destroy(standIn);
        reserved = null;
        standIn = null;
        original = null;
        // Clearing the swap flag keeps a later SetResidence call from being redirected.
        own = swapPlayerHome = false;
    }

    // Keeps the planned home from the citizens who move in: it stands under a copy of its preset
    // that no citizen may take, until Finish
    public static void Prepare()
    {
        var plan = Plugin.Plan;
        var home = plan.PlayerHome;
        if (home == null) return;
        var homes = new List<NewAddress>();
        if (HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles.TryGetValue(new Vector2Int(home.Col, plan.Height - 1 - home.Row), out var tile)
            && tile.building != null)
        {
            foreach (var address in CityData.Instance.addressDirectory)
                if (address.building == tile.building && address.residence != null) homes.Add(address);
        }
        // Counted in floor order as the planned names are, the id breaking ties.
        homes = homes.OrderBy(Names.Ordinal).ThenBy(a => a.id).ToList();
        if (home.Number < 1 || home.Number > homes.Count)
        {
            Plugin.Logger.LogWarning($"Home: no home {home.Number} at R{home.Row} C{home.Col}; the city's homes are left to the game");
            return;
        }
        reserved = homes[home.Number - 1].residence;
        original = reserved.preset;
        standIn = UnityEngine.Object.Instantiate(original);
        standIn.forCitizens = false;
        reserved.preset = standIn;
        own = plan.HomeMode == Mode.Own;
    }

    // The citizens have moved in, so the home has its own preset back; in mode Own the player's
    // next new home becomes this one
    public static void Finish()
    {
        if (reserved == null) return;
        reserved.preset = original;
        if (standIn != null) UnityEngine.Object.Destroy(standIn);
        standIn = null;
        swapPlayerHome = own;
        var home = Plugin.Plan.PlayerHome;
        Plugin.Logger.LogInfo($"Home: home {home.Number} at R{home.Row} C{home.Col} kept for the player" + (own ? ", who lives there" : ", free to buy"));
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
