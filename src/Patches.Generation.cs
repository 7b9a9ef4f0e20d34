/*
 * Harmony patches that steer city generation and report on it. A postfix on furniture cluster
 * placement can reject the chosen location by setting it to null. It rejects themed decorations
 * whose district preset breaks their rule, and gated themed decorations on streets that are not
 * near another district. It also rejects grit decorations on streets whose land value is high
 * enough. Each street outcome is counted in StreetThemes. A prefix on city generation resets the
 * shared state of the other modules and starts a stopwatch. A postfix on the player update reads
 * the counters and the stopwatch once in game, then logs performance every minute.
 */
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using UnityEngine;

namespace CityPlanner;

[HarmonyPatch(typeof(GenerationController), nameof(GenerationController.GetBestFurnitureClusterLocation))]
internal static class PlacementPatch
{
    [HarmonyPostfix]
    private static void Postfix(NewRoom room, FurnitureCluster cluster, ref FurnitureClusterLocation __result)
    {
        // Leave the game's choice alone when it found no location, the theme tables are not
        // prepared, or the room has no location.
        if (__result == null || !StreetThemes.Prepared || cluster == null || room?.gameLocation == null)
        {
            return;
        }
        bool street = room.gameLocation.thisAsStreet != null;
        if (StreetThemes.Rules.TryGetValue(cluster.Pointer, out StreetThemes.Rule rule))
        {
            // Themed decorations respect district types; gated ones on streets settle only near a district edge
            DistrictController district = street ? __result.anchorNode?.tile?.cityTile?.district : room.gameLocation.district;
            DistrictPreset preset = district?.preset;
            // A missing preset never fits, and a null Limit or Ban means no restriction. For
            // example, Limit {A} with preset B is rejected.
            bool fits = preset != null
                && (rule.Limit == null || rule.Limit.Contains(preset.name))
                && (rule.Ban == null || !rule.Ban.Contains(preset.name));
            bool place = fits && (!street || !rule.Gate || !Plugin.EdgeGates.Value ||
                NearDistrictEdge(__result.anchorNode, district, Plugin.EdgeGateReach.Value));
            if (!place)
            {
                // A null result tells the game there is no location for this cluster.
                __result = null;
                return;
            }
            if (street)
            {
                // Reset in GenerateTimer.Prefix and reported once by Telemetry.
                Interlocked.Increment(ref StreetThemes.Placed);
            }
        }
        // A themed cluster that was placed still goes through the grit check below.
        if (!street || !StreetThemes.Grit.Contains(cluster.Pointer))
        {
            return;
        }
        // Grit decorations stay off streets that are already well off.
        CityTile tile = __result.anchorNode?.tile?.cityTile;
        // Grit is refused only at or above the configured land value.
        if (tile == null || tile.landValue < Plugin.GritFreeFrom.Value)
        {
            return;
        }
        __result = null;
        Interlocked.Increment(ref StreetThemes.Refused);
    }

    /// <summary>
    /// Probes only the four straight directions, from 1 to reach steps on the node's own z level,
    /// and never diagonals. A reach of 2 checks up to 8 nodes, and a reach of 0 or less returns
    /// false. Coordinates missing from the node map are skipped.
    /// </summary>
    private static bool NearDistrictEdge(NewNode node, DistrictController district, int reach)
    {
        if (node == null || district == null)
        {
            return false;
        }
        var nodeMap = PathFinder.Instance.nodeMap;
        Vector3Int coord = node.nodeCoord;
        for (int i = 1; i <= reach; i++)
        {
            foreach ((int dx, int dy) in new[] { (i, 0), (-i, 0), (0, i), (0, -i) })
            {
                if (nodeMap.TryGetValue(new Vector3Int(coord.x + dx, coord.y + dy, coord.z), out NewNode neighbour))
                {
                    DistrictController other = neighbour?.tile?.cityTile?.district;
                    if (other != null && other.districtID != district.districtID)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}

[HarmonyPatch(typeof(CityConstructor), nameof(CityConstructor.GenerateNewCity))]
internal static class GenerateTimer
{
    internal static Stopwatch Timer;

    [HarmonyPrefix]
    private static void Prefix()
    {
        // Cleared before each new city so stage flags, plans and counters from an earlier
        // generation do not carry over.
        StagePatch.HomeFinished = StagePatch.HomeDone = StagePatch.BusinessesDone = StagePatch.AlleysDone =
            StagePatch.SortDone = StagePatch.BuildingsDone = StagePatch.DistrictsDone = false;
        Decor.Reset();
        Echelons.Restore();
        Home.Restore();
        Businesses.Planned.Clear();
        AddressWealthPatch.Count = 0;
        StreetThemes.Restore();
        StreetThemes.Refused = StreetThemes.Placed = 0;
        StreetWealthPatch.Reset();
        Telemetry.started = false;
        // Telemetry reads this on its first in-game frame and then clears it. A later session that
        // does not pass through this prefix therefore reports "loaded from file".
        Timer = Stopwatch.StartNew();
        var info = RestartSafeController.Instance;
        Plugin.Logger.LogInfo($"Generating {info.cityName} at {info.cityX}x{info.cityY}{(Plugin.Active ? " from the plan" : "")}");
    }
}

// Diagnostics: timing, in-game confirmation, and a once-per-minute performance line (plus the worst frame seen in
// that window), so playtest logs say how the early game feels instead of guesswork. Only runs while performance
// logging is on. The generation time comes from the stopwatch started in GenerateTimer.
[HarmonyPatch(typeof(Player), nameof(Player.Update))]
internal static class Telemetry
{
    internal static bool started;
    private static float windowStart;
    private static float lastFrame;
    private static float minFps = float.MaxValue;
    private static int frames;

    // Working set of the game process, in MB.
    private static long MemoryMb() => Process.GetCurrentProcess().WorkingSet64 >> 20;

    [HarmonyPostfix]
    private static void Postfix()
    {
        if (!Plugin.LogPerformance.Value || SessionData.Instance == null || !SessionData.Instance.startedGame)
        {
            return;
        }
        // Unscaled time keeps the time scale from bending the frame timings.
        float now = Time.unscaledTime;
        // GenerateTimer.Prefix clears this flag, so each generated city logs its summary once.
        if (!started)
        {
            started = true;
            windowStart = now;
            var city = CityData.Instance.citySize;
            string generation = GenerateTimer.Timer == null ? "loaded from file" : $"{GenerateTimer.Timer.Elapsed.TotalSeconds:0}s since generation started";
            Plugin.Logger.LogInfo($"In game: city {city.x}x{city.y}, {CityData.Instance.citizenDirectory.Count} citizens, {generation}, memory {MemoryMb()} MB" +
                (AddressWealthPatch.Count > 0 ? $", {AddressWealthPatch.Count} addresses re-valued, {StreetThemes.Refused} grit decorations kept out of wealthy streets, {StreetThemes.Placed} themed decorations placed" : ""));
            GenerateTimer.Timer = null;
        }
        frames++;
        // Skipped on the first frame and when time did not advance, which avoids a division by
        // zero. A 50 ms gap gives 20 fps.
        if (lastFrame > 0 && now > lastFrame)
        {
            minFps = Mathf.Min(minFps, 1 / (now - lastFrame));
        }
        lastFrame = now;
        if (now - windowStart < 60)
        {
            return;
        }
        // Converts the lowest fps back to a frame time, so 20 fps prints 50 ms. The 0.1 floor caps
        // the figure at 10000 ms.
        Plugin.Logger.LogInfo($"Perf: avg {frames / (now - windowStart):0} fps, worst frame {1000 / Mathf.Max(minFps, 0.1f):0} ms, memory {MemoryMb()} MB");
        windowStart = now;
        frames = 0;
        minFps = float.MaxValue;
    }
}
