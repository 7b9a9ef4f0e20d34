using System.Collections.Concurrent;
using HarmonyLib;

namespace CityPlanner;

// A location that is not an address takes the average land value of the city
// tiles under its nodes. The result is cached per location until Reset.
[HarmonyPatch(typeof(Toolbox), nameof(Toolbox.GetNormalizedLandValue), typeof(NewGameLocation), typeof(bool))]
internal static class StreetWealthPatch
{
    internal static void Reset() => Cache.Clear();

    private static readonly ConcurrentDictionary<nint, float> Cache = new();

    private static void Postfix(NewGameLocation location, ref float __result)
    {
        if (!Plugin.Active || !Plugin.StreetWealth.Value || location == null || location.thisAsAddress != null
            || location.nodes is null || location.nodes.Count == 0) return;

        // The game's value is kept for locations with no city tile under any node.
        var fallback = __result;

        // Keyed by native pointer, so a cached value lasts until Reset even if the game's own
        // result changes.
        __result = Cache.GetOrAdd(location.Pointer, _ =>
        {
            float total = 0;
            var count = 0;
            foreach (var node in location.nodes)
            {
                var tile = node?.tile?.cityTile;
                if (tile is null) continue;
                // Land value levels 0..4 map to 0..1; e.g. levels 2 and 4 average to 0.75.
                total += (int)tile.landValue / 4f;
                count++;
            }
            return count > 0 ? total / count : fallback;
        });
    }
}
