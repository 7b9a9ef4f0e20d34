using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CityPlanner;

/// <summary>
/// Puts businesses where the plan says, and keeps them where it says.
/// Each planned business is given a free unit of a fitting layout in its tile's building, and the game is kept from
/// deciding that unit's type again afterwards.
/// </summary>
internal static partial class Businesses
{
    /// <summary>Units that must not be given their type by the game once the plan has put something there.</summary>
    internal static readonly HashSet<IntPtr> Planned = new();


    public static void Run()
    {
        // Emptied first so units from an earlier run don't stay blocked.
        Planned.Clear();

        Plan plan = Plugin.Plan;
        if (!plan.Tiles.Values.Any(t => t.Businesses.Count > 0))
        {
            return;
        }

        // A failure is logged and the game carries on; units planned before it stay in Planned.
        try { Apply(plan); }
        catch (Exception e) { Plugin.Logger.LogError("Placing businesses failed: " + e); }
    }

    private static void Apply(Plan plan)
    {
        // Names match case-insensitively; when two presets share a name, the later one wins.
        Dictionary<string, AddressPreset> presets = new(StringComparer.OrdinalIgnoreCase);
        foreach (AddressPreset p in Toolbox.Instance.allAddressPresets)
        {
            if (p != null)
            {
                presets[p.name] = p;
            }
        }

        // Each building's units whose type the game assigns itself, in floor order (see FloorOrder).
        Dictionary<IntPtr, List<NewAddress>> units = new();
        foreach (NewAddress a in CityData.Instance.addressDirectory)
        {
            if (a?.building == null || a.preset == null || !a.preset.assignPurpose)
            {
                continue;
            }

            if (!units.TryGetValue(a.building.Pointer, out List<NewAddress> list))
            {
                units[a.building.Pointer] = list = new List<NewAddress>();
            }

            list.Add(a);
        }
        foreach (List<NewAddress> list in units.Values)
        {
            // Floor order first, the id breaks ties - see FloorOrder.
            list.Sort((a, b) => FloorOrder(a) == FloorOrder(b) ? a.id.CompareTo(b.id) : FloorOrder(a).CompareTo(FloorOrder(b)));
        }

        int placed = 0, unplaced = 0;
        foreach (KeyValuePair<(int X, int Y), PlannedTile> entry in plan.Tiles)
        {
            (int x, int y) = entry.Key;
            PlannedTile tile = entry.Value;
            if (tile.Businesses.Count == 0)
            {
                continue;
            }

            // Rows are counted from the top: with a plan 10 high, y 0 is R9.
            string where = "tile R" + (plan.Height - 1 - y) + " C" + x;

            // No tile, no building or no candidate units: all of the tile's businesses count as
            // unplaced.
            if (!HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles.TryGetValue(new Vector2Int(x, y), out CityTile ct) ||
                ct.building == null || !units.TryGetValue(ct.building.Pointer, out List<NewAddress> list))
            {
                Plugin.Logger.LogWarning("Businesses for " + where + ": its building has no business units");
                unplaced += tile.Businesses.Count;
                continue;
            }

            NewBuilding building = ct.building;

            foreach (string want in tile.Businesses)
            {
                if (!presets.TryGetValue(want, out AddressPreset preset))
                {
                    Plugin.Logger.LogWarning("Businesses for " + where + ": the game has no business called '" + want + "'");
                    unplaced++;
                    continue;
                }

                // Takes the first free fitting unit in floor order that the business may take, so lower
                // floors fill first and no unit takes two businesses. If none may, the first free
                // fitting unit gives the reason.
                IEnumerable<NewAddress> free = list.Where(a => !Planned.Contains(a.Pointer) && Fits(preset, a.preset));
                NewAddress unit = free.FirstOrDefault(a => WhyNot(preset, a) == null) ?? free.FirstOrDefault();
                if (unit == null)
                {
                    Plugin.Logger.LogWarning("Businesses for " + where + ": " + building.preset.name + " has no free unit for " + want + "; left to the game");
                    unplaced++;
                    continue;
                }

                string why = WhyNot(preset, unit);
                if (why != null)
                {
                    Plugin.Logger.LogWarning("Businesses for " + where + ": " + want + " can't go in " + building.preset.name + " (" + why + "); the unit is left to the game");
                    unplaced++;
                    continue;
                }

                Assign(unit, preset);
                // Added even when the game picked another type, so the unit is not offered to the
                // next business.
                Planned.Add(unit.Pointer);

                if (unit.addressPreset == preset)
                {
                    placed++;
                    Plugin.Logger.LogInfo(want + " in " + building.preset.name + " at " + where + ", floor " + unit.floor?.floor);
                }
                else
                {
                    unplaced++;
                    Plugin.Logger.LogWarning("Businesses for " + where + ": asked for " + want + ", the game made it " + (unit.addressPreset?.name ?? "nothing"));
                    // The game's other choice stays fixed, but a unit it left empty is released
                    // for the game to decide later.
                    if (unit.addressPreset == null)
                    {
                        Planned.Remove(unit.Pointer);
                    }
                }
            }
        }

        Plugin.Logger.LogInfo("Planned businesses: " + placed + " placed" + (unplaced > 0 ? ", " + unplaced + " left to the game (see warnings above)" : ""));
    }

    private static bool Fits(AddressPreset preset, LayoutConfiguration layout)
    {
        if (layout == null)
        {
            return false;
        }

        foreach (LayoutConfiguration l in preset.compatible)
        {
            if (l != null && l.Pointer == layout.Pointer)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Why a business can't go in a unit, or null if it can.</summary>
    private static string WhyNot(AddressPreset preset, NewAddress unit)
    {
        if (preset.disableThis)
        {
            return "switched off in the game";
        }

        // Floor bounds are inclusive; a unit with no floor passes this check.
        if (unit.floor != null && (unit.floor.floor < preset.minMaxFloors.x || unit.floor.floor > preset.minMaxFloors.y))
        {
            return "not on that floor";
        }

        if (preset.limitToBuildings.Count > 0 && !preset.limitToBuildings.Contains(unit.building.preset))
        {
            return "only in other buildings";
        }

        // Size is the unit's node count, checked only when hardSizeLimits is set.
        if (preset.hardSizeLimits && (unit.nodes.Count < preset.fitsUnitSizeMin || unit.nodes.Count > preset.fitsUnitSizeMax))
        {
            return "unit is the wrong size";
        }

        Il2CppSystem.Collections.Generic.Dictionary<AddressPreset, Il2CppSystem.Collections.Generic.List<NewAddress>> reference = CityData.Instance.addressTypeReference;
        // A type the city doesn't list yet has no count to reach.
        if (reference.ContainsKey(preset) && reference[preset].Count >= preset.maxInstances)
        {
            return "the city already has the most allowed, " + preset.maxInstances;
        }

        return null;
    }

    /// <summary>Give a unit its type through the game's own AssignPurpose. Every other enabled business type that also
    /// fits the unit's layout is turned off for the moment of the decision, and back on again.</summary>
    private static void Assign(NewAddress unit, AddressPreset wanted)
    {
        List<AddressPreset> hidden = new();
        foreach (AddressPreset preset in Toolbox.Instance.allAddressPresets)
        {
            if (preset == null || preset.Pointer == wanted.Pointer || preset.disableThis || !Fits(preset, unit.preset))
            {
                continue;
            }

            // With every other fitting type switched off, AssignPurpose has only the wanted type
            // left among these. Types already switched off are skipped, so the finally never
            // switches them on.
            preset.disableThis = true;
            hidden.Add(preset);
        }

        assigning = true;
        try
        {
            unit.CalculateLandValue();
            unit.AssignPurpose();
        }
        finally
        {
            // Runs even if AssignPurpose throws, so no type stays switched off.
            assigning = false;
            foreach (AddressPreset preset in hidden)
            {
                preset.disableThis = false;
            }
        }
    }

    private static bool assigning;

    /// <summary>Ground and upper floors first, counted upwards, then basements, then units with no floor.</summary>
    internal static int FloorOrder(NewAddress a) => a.floor == null ? 999 : a.floor.floor < 0 ? 100 - a.floor.floor : a.floor.floor;


    /// <summary>AssignPurpose is where the game decides a unit's type. A planned unit keeps the decision the plan made.</summary>
    [HarmonyLib.HarmonyPatch(typeof(NewAddress), nameof(NewAddress.AssignPurpose))]
    private static class SkipPlanned
    {
        private static bool Prefix(NewAddress __instance)
        {
            // Returning false skips the game's own decision for a planned unit. Assign's own call
            // is let through by the assigning flag, and an empty set lets every unit through.
            return assigning || Planned.Count == 0 || !Planned.Contains(__instance.Pointer);
        }
    }

    /// <summary>Where a building's floor plans are worked out - it happens again whenever the interior is loaded afresh, so
    /// the narrowing is put back after it instead of sticking.</summary>
    [HarmonyLib.HarmonyPatch(typeof(NewBuilding), nameof(NewBuilding.LoadInterior))]
    private static partial class FloorPlanPatch
    {
        private static readonly List<(Il2CppSystem.Collections.Generic.List<TextAsset> list,
            TextAsset[] full)> narrowed = new();

        private static void Prefix(NewBuilding __instance)
        {
            // Starts empty so the finalizer restores only lists narrowed for this building.
            narrowed.Clear();
            if (!Plugin.Active || __instance?.cityTile == null || __instance.preset == null)
            {
                return;
            }

            Vector2Int c = __instance.cityTile.cityCoord;
            if (!Plugin.Plan.Tiles.TryGetValue((c.x, c.y), out PlannedTile tile) || tile.Businesses.Count == 0)
            {
                return;
            }

            try
            {
                Dictionary<string, int> want = UnitsNeeded(tile);
                if (want.Count == 0)
                {
                    return;
                }

                int changed = 0;
                foreach (Il2CppSystem.Collections.Generic.List<BuildingPreset.InteriorFloorSetting> settings in
                         new[] { __instance.preset.floorLayouts, __instance.preset.basementLayouts })
                {
                    if (settings == null)
                    {
                        continue;
                    }

                    foreach (BuildingPreset.InteriorFloorSetting setting in settings)
                    {
                        // A setting with one plan or none has nothing to choose between. Only
                        // settings Narrow reports as changed are counted.
                        if (setting?.blueprints == null || setting.blueprints.Count <= 1 || !Narrow(setting.blueprints, want))
                        {
                            continue;
                        }

                        changed++;
                    }
                }

                if (changed > 0)
                {
                    Plugin.Logger.LogInfo(__instance.preset.name + " at tile R" + (Plugin.Plan.Height - 1 - c.y) + " C" + c.x +
                                          ": floor plans narrowed to fit its planned businesses (" + changed + " floor setting" + (changed > 1 ? "s" : "") + ")");
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("Choosing floor plans for planned businesses failed: " + e);
            }
        }

        /// <summary>
        /// Runs whether or not LoadInterior throws, putting every narrowed list back to its full
        /// contents, so the narrowing lasts only for this load.
        /// </summary>
        private static void Finalizer()
        {
            foreach ((Il2CppSystem.Collections.Generic.List<TextAsset> list, TextAsset[] full) in narrowed)
            {
                list.Clear();
                foreach (TextAsset f in full)
                {
                    list.Add(f);
                }
            }

            narrowed.Clear();
        }

        /// <summary>How many units of each layout the tile's planned businesses need, counting each business by the first
        /// layout it is compatible with.</summary>
        private static Dictionary<string, int> UnitsNeeded(PlannedTile tile)
        {
            Dictionary<string, int> needed = new();
            foreach (string business in tile.Businesses)
            {
                AddressPreset preset = null;
                foreach (AddressPreset p in Toolbox.Instance.allAddressPresets)
                {
                    if (p != null && string.Equals(p.name, business, StringComparison.OrdinalIgnoreCase))
                    {
                        preset = p;
                        break;
                    }
                }

                // Only the first compatible layout is counted. A business with no matching preset
                // or no layout adds nothing.
                LayoutConfiguration unit = preset?.compatible.Count > 0 ? preset.compatible[0] : null;
                if (unit == null)
                {
                    continue;
                }

                // Two businesses whose first layout is the same add 2 under that layout's name.
                needed[unit.name] = needed.TryGetValue(unit.name, out int had) ? had + 1 : 1;
            }

            return needed;
        }
    }
}

/// <summary>A decor choice for an interior; anything left null is not decided by it.</summary>
internal class DecorChoice
{
    public string Scheme, Floor, Walls, Ceiling, Style, Wood;
    public Dictionary<string, string> Paint = new(StringComparer.OrdinalIgnoreCase);
    public int? Grime;


    /// <summary>This choice with the other one behind it for anything it doesn't decide.</summary>
    public DecorChoice Over(DecorChoice fallback)
    {
        // Returns this very instance, not a copy.
        if (fallback == null)
        {
            return this;
        }

        DecorChoice c = new()
        {
            Scheme = Scheme ?? fallback.Scheme,
            Floor = Floor ?? fallback.Floor,
            Walls = Walls ?? fallback.Walls,
            Ceiling = Ceiling ?? fallback.Ceiling,
            Style = Style ?? fallback.Style,
            Wood = Wood ?? fallback.Wood,
            Grime = Grime ?? fallback.Grime,
        };
        // Fallback paint goes in first so this choice's entries overwrite any key they share,
        // ignoring case.
        foreach (KeyValuePair<string, string> kv in fallback.Paint)
        {
            c.Paint[kv.Key] = kv.Value;
        }
        foreach (KeyValuePair<string, string> kv in Paint)
        {
            c.Paint[kv.Key] = kv.Value;
        }

        return c;
    }
}
