using System;
using System.Collections.Generic;

namespace CityPlanner;

// The plan's street themes: the district types a decoration keeps to or is kept out of, whether it
// settles only near a district edge, and which decorations are grit. PlacementPatch applies them
// while the city's scenery is placed; the stock themes come back after ReadOrbaat.
internal static class StreetThemes
{
    internal class Rule
    {
        // District preset names, null for no limit or ban
        public HashSet<string> Limit, Ban;
        public bool Gate;
    }

    public static bool Prepared;
    public static readonly Dictionary<nint, Rule> Rules = new();
    public static readonly HashSet<nint> Grit = new();
    // Fields, so Interlocked can count them
    public static int Placed, Refused;

    // Finds each named decoration among the game's, by name whatever its case
    public static void Prepare()
    {
        var plan = Plugin.Plan;
        var clusters = new Dictionary<string, FurnitureCluster>(StringComparer.OrdinalIgnoreCase);
        foreach (var cluster in Toolbox.Instance.allFurnitureClusters)
            if (cluster != null) clusters.TryAdd(cluster.name, cluster);

        FurnitureCluster Find(string name)
        {
            if (!clusters.TryGetValue(name, out var cluster))
                Plugin.Logger.LogWarning($"Street themes: the game has no decoration called '{name}'");
            return cluster;
        }

        foreach (var (name, rule) in plan.Themes)
            if (Find(name) is { } cluster) Rules[cluster.Pointer] = rule;
        foreach (var name in plan.Grit)
            if (Find(name) is { } cluster) Grit.Add(cluster.Pointer);
        Prepared = true;
        Plugin.Logger.LogInfo($"Street themes: {Rules.Count} themed decorations, {Grit.Count} grit decorations");
    }

    public static void Restore()
    {
        Rules.Clear();
        Grit.Clear();
        Prepared = false;
    }
}
