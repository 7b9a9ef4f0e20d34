using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace CityPlanner;

/// <summary>
/// Player-edited names from the plan for buildings, street tiles and the business
/// units inside planned buildings.
/// </summary>
static class Names {
    /// <summary>
    /// Planned unit names by address, so a company that renames itself later gets
    /// the planned name back.
    /// </summary>
    internal static readonly System.Collections.Generic.Dictionary<System.IntPtr, string>
        Planned = new();

    public static void Apply() {
        var plan = Plugin.Plan;
        if (plan.BuildingNames.Count == 0 && plan.StreetNames.Count == 0) return;
        int buildings = 0, streets = 0;
        var missing = new System.Collections.Generic.List<string>();
        foreach (var ((x, y), name) in plan.BuildingNames) {
            if (!HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles
                    .TryGetValue(new Vector2Int(x, y), out var tile)
                    || tile.building == null) {
                // Plan rows count from the top while tile y counts from the bottom; with Height
                // 10, y 0 is reported as R9.
                missing.Add($"building at R{plan.Height - 1 - y} C{x}");
                continue;
            }
            tile.building.isPlayerEditedName = true;
            tile.building.playerEditedBuildingName = name;
            buildings++;
        }
        if (plan.StreetNames.Count > 0) {
            // Each ground tile maps to the street it belongs to; a gap sits between two
            // cells, so the boundary tile on either side of it is tried.
            var streetAt = new System.Collections.Generic.Dictionary<(int x, int y), StreetController>();
            foreach (var street in CityData.Instance.streetDirectory) {
                if (street == null) continue;
                foreach (var tile in street.tiles) {
                    // Casting to object compares the reference alone, bypassing Unity's overloaded
                    // equality.
                    if ((object)tile == null) continue;
                    var c = tile.globalTileCoord;
                    // Only ground-level tiles are mapped, so a gap never resolves to a tile above
                    // ground.
                    if (c.z != 0) continue;
                    streetAt[(c.x, c.y)] = street;
                }
            }
            // Each plan cell spans step tiles per side; with step 4, vertical gap (2, 1) tries
            // tiles (11, 6) and (12, 6).
            int step = CityControls.Instance.tileMultiplier;
            // Several gaps can land on one street; the last planned name wins and each street is
            // counted once.
            var toApply = new System.Collections.Generic.Dictionary<StreetController, string>();
            foreach (var (gap, name) in plan.StreetNames) {
                var sides = gap.Vertical
                    ? new (int x, int y)[] {
                        (gap.X * step + step - 1, gap.Y * step + step / 2), // boundary tile of the left cell
                        ((gap.X + 1) * step, gap.Y * step + step / 2) }    // its neighbor, on the right
                    : new (int x, int y)[] {
                        (gap.X * step + step / 2, gap.Y * step + step - 1), // boundary tile, lower cell
                        (gap.X * step + step / 2, (gap.Y + 1) * step) };   // its neighbor, above
                StreetController piece = null;
                foreach (var side in sides) {
                    // TryGetValue resets piece to null on a miss, so piece is null afterwards only
                    // when no side matched.
                    if (streetAt.TryGetValue(side, out piece)) break;
                }
                if (piece == null) {
                    missing.Add($"street at {gap}");
                    continue;
                }
                toApply[piece] = name;
            }
            foreach (var (street, name) in toApply) {
                street.isPlayerEditedName = true;
                street.playerEditedStreetName = name;
                streets++;
            }
        }
        Plugin.Logger.LogInfo($"Names: {buildings} buildings and "
            + $"{streets} streets named" + (missing.Count > 0
                ? "; nothing to name at " + string.Join(", ", missing) : ""));
    }

    /// <summary>
    /// Rename a company together with its address.
    /// </summary>
    private static void Rename(Company company, string name) {
        company.name = name;
        company.shortName = name;
        company.nameAltTags?.Clear();
        company.address.name = name;
        company.address.transform.name = name;
    }

    // UpdateName can rename a company later; a planned name has to win after it.
    [HarmonyPatch(typeof(Company), nameof(Company.UpdateName))]
    private static class KeepName {
        static void Postfix(Company __instance) {
            // UpdateName runs for every company, so lookups are skipped while nothing is planned.
            if (Planned.Count == 0 || __instance?.address == null) return;
            if (Planned.TryGetValue(__instance.address.Pointer, out var name)) {
                Rename(__instance, name);
            }
        }
    }

    private static readonly System.Collections.Generic.HashSet<string> OfficeLayouts = new() {
        "Office", "OfficeHighrise", "IndustrialOffice" };

    /// <summary>
    /// Floors in order of occupation: upper floors first, then the ones below ground;
    /// addresses without a floor come last.
    /// </summary>
    internal static int Ordinal(NewAddress a) {
        if (a.floor == null) return 999;
        // Ground and upper floors keep their number, basements map above 100 (floor -1 gives 101,
        // -2 gives 102), and no floor gives 999.
        return a.floor.floor < 0 ? 100 - a.floor.floor : a.floor.floor;
    }

    public static void ApplyUnits() {
        var plan = Plugin.Plan;
        // Cleared before the early return so addresses from an earlier run are not renamed again.
        Planned.Clear();
        if (plan.UnitNames.Count == 0) return;
        int named = 0;
        var missing = new System.Collections.Generic.List<string>();
        // Every addressed company in a building, floor by floor in operable order.
        var offices = new System.Collections.Generic.Dictionary<System.IntPtr,
            System.Collections.Generic.List<NewAddress>>();
        foreach (var a in CityData.Instance.addressDirectory) {
            // Self-employed companies are never offered as units to name.
            if (a?.building == null || a.company == null || a.company.preset == null
                    || a.company.preset.isSelfEmployed)
                continue;
            if (!offices.TryGetValue(a.building.Pointer, out var list))
                offices[a.building.Pointer] = list = new();
            list.Add(a);
        }
        foreach (var list in offices.Values) {
            // Equal floors fall back to id, so units are matched in the same order on every run.
            list.Sort((a, b) => Ordinal(a) == Ordinal(b)
                ? a.id.CompareTo(b.id) : Ordinal(a).CompareTo(Ordinal(b)));
        }
        foreach (var ((tx, ty), units) in plan.UnitNames) {
            // Same top-down row numbering as the building names.
            string where = $"R{plan.Height - 1 - ty} C{tx}";
            System.Collections.Generic.List<NewAddress> here = null;
            if (HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles
                    .TryGetValue(new Vector2Int(tx, ty), out var tile)
                    && tile.building != null) {
                // here stays null when no building or no addressed company is found, so every unit
                // of this tile is reported missing.
                offices.TryGetValue(tile.building.Pointer, out here);
            }
            // An address named once in this building is not taken by a later unit.
            var used = new System.Collections.Generic.HashSet<System.IntPtr>();
            bool Free(NewAddress a) => !used.Contains(a.Pointer);
            NewAddress First(System.Func<NewAddress, bool> match) =>
                here?.FirstOrDefault(match);
            NewAddress Find(string what) {
                // "Office" matches any of the office layouts instead of one preset name.
                if (what == "Office") {
                    return First(a => Free(a) && a.preset != null
                        && OfficeLayouts.Contains(a.preset.name));
                } else {
                    bool PresetIs(NewAddress a) =>
                        Free(a) && a.preset?.name == what;
                    bool DesignIs(NewAddress a) =>
                        Free(a) && a.addressPreset?.name == what;
                    if (what is "Eatery" or "Retail" or "Den") {
                        // Addresses held in Businesses.Planned are left out for these kinds.
                        return First(a => PresetIs(a) && !Businesses.Planned.Contains(a.Pointer));
                    } else {
                        // Two passes, the planned spots first.
                        return First(a => DesignIs(a) && Businesses.Planned.Contains(a.Pointer))
                            ?? First(a => DesignIs(a));
                    }
                }
            }
            foreach (var (what, name) in units) {
                var unit = Find(what);
                if (unit == null) {
                    missing.Add($"{what} '{name}' at {where}");
                    continue;
                }
                // Marked used before renaming so a second unit of the same kind in this building
                // takes the next address.
                used.Add(unit.Pointer);
                // Recorded so the UpdateName postfix puts this name back.
                Planned[unit.Pointer] = name;
                Rename(unit.company, name);
                named++;
            }
        }
        Plugin.Logger.LogInfo($"Names: {named} businesses and offices named"
            + (missing.Count > 0
                ? "; none to name for " + string.Join(", ", missing) : ""));
    }
}
