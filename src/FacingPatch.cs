/*
 * Harmony prefix on NewBuilding.CalculateFacing: when the plugin is active and the plan gives a
 * facing for the building's tile, that facing is set and false skips the stock calculation;
 * otherwise true lets the game compute it.
 */
using HarmonyLib;
using UnityEngine;

namespace CityPlanner;

// A planned facing replaces the game's own calculation.
[HarmonyPatch(typeof(NewBuilding), nameof(NewBuilding.CalculateFacing))]
internal static class FacingPatch
{
    /// <summary>
    /// Tallies buildings that took a planned facing.
    /// </summary>
    internal static int Count;

    private static bool Prefix(NewBuilding __instance)
    {
        if (!Plugin.Active || __instance.cityTile == null) return true;

        var coord = __instance.cityTile.cityCoord;
        if (!Plugin.Plan.Tiles.TryGetValue((coord.x, coord.y), out var tile) || tile.Facing is null) return true;

        __instance.SetFacing(tile.Facing.Value, true);
        Count++;
        Plugin.Logger.LogInfo(
            $"{__instance.preset?.name} at {coord} faces {tile.Facing.Value} (planned)");
        return false;
    }
}
