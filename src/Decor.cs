/*
 * Applies the plan's decor to buildings and their rooms as the city is generated. After the game
 * picks a building's own decor, BuildingDecorPatch finds the building's planned choice with For
 * and passes it to Apply. Apply sets what it can, rebuilds the material keys and paint, and stores
 * what took in planned under the building's pointer. RoomDecorPatch reads planned to copy the
 * building's planned floor, walls and ceiling to rooms that use building decor. GrimePatch sets
 * grime on each key made before the game starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace CityPlanner;

// The plan's decor for a building's shared spaces: design style, colour scheme, wood, floor,
// wall and ceiling materials, paint and grime. What was applied to a building is remembered,
// so its rooms that take their decor from the building follow it.
internal static class Decor
{
    // The game's colour scheme presets by name, loaded once
    private static Dictionary<string, ColourSchemePreset> schemes;

    /// <summary>
    /// Only the record of applied decor is cleared; the scheme cache stays loaded.
    /// </summary>
    public static void Reset() => planned.Clear();

    // The tile's own choice over its district's, null when the tile isn't in the plan
    internal static DecorChoice For(Plan plan, int x, int y)
    {
        // A tile outside the plan gets no decor, even when its district has some.
        if (!plan.Tiles.ContainsKey((x, y))) return null;
        plan.TileDecor.TryGetValue((x, y), out var tile);
        var nearest = plan.Nearest(x, y);
        plan.DistrictDecor.TryGetValue(nearest.District.Key, out var district);
        // With no tile choice the district's is returned as it is, which may be null.
        return tile?.Over(district) ?? district;
    }

    private static ColourSchemePreset Scheme(string name)
    {
        // Filled on the first call only, so presets loaded later are not seen.
        if (schemes == null)
        {
            // Case-insensitive, like the material and style lookups below.
            schemes = new Dictionary<string, ColourSchemePreset>(StringComparer.OrdinalIgnoreCase);
            // Il2CppType.Of is needed to ask Unity for an interop type; this also finds loaded
            // assets that are not in a scene.
            var items = Resources.FindObjectsOfTypeAll(Il2CppType.Of<ColourSchemePreset>());
            for (int i = 0; i < items.Length; i++)
            {
                var p = items[i].TryCast<ColourSchemePreset>();
                // With duplicate names the first one found is kept.
                if (p != null && !schemes.ContainsKey(p.name)) schemes[p.name] = p;
            }
        }
        // An unknown name gives null, which Apply logs as a problem.
        return schemes.GetValueOrDefault(name);
    }

    // A material group of the given type by its name, null when there isn't one
    private static MaterialGroupPreset Material(string name, MaterialGroupPreset.MaterialType type)
    {
        // A linear scan on each call; the first group of the right type whose name matches, in any
        // case, wins.
        foreach (var group in Toolbox.Instance.allMaterialGroups)
        {
            if (group != null && group.materialType == type && string.Equals(group.name, name, StringComparison.OrdinalIgnoreCase))
                return group;
        }
        return null;
    }

    // By its name, null when there isn't one
    private static DesignStylePreset Style(string name)
    {
        foreach (var d in Toolbox.Instance.allDesignStyles)
        {
            if (d != null && string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase)) return d;
        }
        return null;
    }

    // Sets the building's decor as planned, logs what took and what was left to the game
    private static void Apply(NewBuilding b, DecorChoice want, string where)
    {
        // Holds only what was actually set on the building; it is stored in planned and logged.
        var took = new DecorChoice();
        var problems = new List<string>();

        // A null name means the plan leaves the surface open and is no problem; an unknown name is
        // logged and also leaves the surface open for the style fallback below.
        MaterialGroupPreset Pick(string name, MaterialGroupPreset.MaterialType type)
        {
            if (name == null) return null;
            var found = Material(name, type);
            if (found == null) problems.Add($"no {type} material '{name}'");
            return found;
        }

        if (want.Style != null)
        {
            var style = Style(want.Style);
            if (style != null)
            {
                b.designStyle = style;
                took.Style = style.name;
            }
            else problems.Add("no design style '" + want.Style + "'");
        }
        if (want.Scheme != null)
        {
            var scheme = Scheme(want.Scheme);
            if (scheme != null)
            {
                b.colourScheme = scheme;
                took.Scheme = scheme.name;
            }
            else problems.Add("no colour scheme '" + want.Scheme + "'");
        }
        if (want.Wood != null)
        {
            // The '#' is optional, so "5A3A22" is read as "#5A3A22".
            if (ColorUtility.TryParseHtmlString(want.Wood.StartsWith("#") ? want.Wood : "#" + want.Wood, out var wood))
            {
                // Alpha is forced to 1, so an eight-digit colour such as "#5A3A2280" still gives
                // opaque wood.
                wood.a = 1f;
                b.wood = wood;
                took.Wood = want.Wood;
            }
            else problems.Add("'" + want.Wood + "' isn't a colour like #5A3A22");
        }

        var floor = Pick(want.Floor, MaterialGroupPreset.MaterialType.floor);
        var walls = Pick(want.Walls, MaterialGroupPreset.MaterialType.walls);
        var ceiling = Pick(want.Ceiling, MaterialGroupPreset.MaterialType.ceiling);
        // The room class comes from the first room config of the lobby preset; without a lobby or
        // config it is null and nothing is chosen in the style.
        var roomClass = b.preset?.lobbyPreset?.roomConfig != null && b.preset.lobbyPreset.roomConfig.Count > 0
            ? b.preset.lobbyPreset.roomConfig[0].roomClass : null;

        // With a planned style, what the plan leaves open is chosen in that style
        if (took.Style != null && roomClass != null)
        {
            var landValue = Toolbox.Instance.GetNormalizedLandValue(b);
            // The same starting key for a building means repeated runs pick the same materials; it
            // is passed by ref to the three calls in turn.
            var randomKey = "decor" + b.buildingID;
            // ??= fills only surfaces the plan left open or named wrongly.
            floor ??= Toolbox.Instance.SelectMaterial(roomClass, landValue, b.designStyle, MaterialGroupPreset.MaterialType.floor, ref randomKey);
            walls ??= Toolbox.Instance.SelectMaterial(roomClass, landValue, b.designStyle, MaterialGroupPreset.MaterialType.walls, ref randomKey);
            ceiling ??= Toolbox.Instance.SelectMaterial(roomClass, landValue, b.designStyle, MaterialGroupPreset.MaterialType.ceiling, ref randomKey);
        }

        if (floor != null)
        {
            b.floorMaterial = floor;
            // took.Floor is set whenever the plan named a floor, so an unknown name that the style
            // filled is logged under the filled material's name; a purely style-chosen floor is
            // not recorded, and rooms don't get it.
            if (want.Floor != null) took.Floor = floor.name;
        }
        if (walls != null)
        {
            b.defaultWallMaterial = walls;
            if (want.Walls != null) took.Walls = walls.name;
        }
        if (ceiling != null)
        {
            b.ceilingMaterial = ceiling;
            if (want.Ceiling != null) took.Ceiling = ceiling.name;
        }

        // Keys are rebuilt only when something feeding them changed; grime counts because
        // GrimePatch sets it as each key is made.
        if (took.Scheme != null || took.Wood != null || want.Paint.Count > 0 || want.Grime.HasValue || floor != null || walls != null || ceiling != null)
        {
            // The seed follows the building, the salt keeps the floor, the walls and the ceiling apart
            int seed = b.buildingID * 7919;
            Toolbox.MaterialKey Key(MaterialGroupPreset m, int salt)
            {
                // Example: buildingID 3 gives seed 23757, the floor's salt makes 23758, and with 4
                // variations 23758 % 4 picks index 2. With no variations a null variation is
                // passed.
                var variation = m.variations.Count > 0 ? m.variations[Math.Abs(seed + salt) % m.variations.Count] : null;
                // The building's scheme is the planned one if it took, otherwise the game's;
                // grubiness is on, so GrimePatch sees these keys.
                return MaterialsController.Instance.GenerateMaterialKey(variation, b.colourScheme, null, true, b);
            }

            // A key is rebuilt for every material the building has, planned or not, so paint
            // always has a key to write to.
            if (b.floorMaterial != null) b.floorMatKey = Key(b.floorMaterial, 1);
            if (b.defaultWallMaterial != null) b.defaultWallKey = Key(b.defaultWallMaterial, 2);
            if (b.ceilingMaterial != null) b.ceilingMatKey = Key(b.ceilingMaterial, 3);

            // Paint entries read like "walls-c1": the surface, then main, c1, c2 or c3
            int painted = 0;
            foreach (var (part, colour) in want.Paint)
            {
                // A surface needs text before the dash: "-c1" and "walls" both fail below as
                // unpaintable.
                int dash = part.IndexOf('-');
                var surface = dash > 0 ? part.Substring(0, dash).ToLowerInvariant() : "";
                var key = surface switch
                {
                    "floor" => b.floorMatKey,
                    "walls" => b.defaultWallKey,
                    "ceiling" => b.ceilingMatKey,
                    _ => null
                };
                // The key is also null when the building has no material on that surface.
                if (key == null || !ColorUtility.TryParseHtmlString(colour.StartsWith("#") ? colour : "#" + colour, out var paint))
                {
                    problems.Add($"can't paint '{part} {colour}'");
                    continue;
                }
                paint.a = 1f;
                // "Walls-C1" reaches here with surface "walls" and sets colour1 on the wall key.
                switch (part.Substring(dash + 1).ToLowerInvariant())
                {
                    case "main": key.mainColour = paint; break;
                    case "c1": key.colour1 = paint; break;
                    case "c2": key.colour2 = paint; break;
                    case "c3": key.colour3 = paint; break;
                    default:
                        problems.Add("'" + part + "' isn't main, c1, c2 or c3");
                        // continue moves to the next entry, so a bad slot isn't counted as
                        // painted.
                        continue;
                }
                painted++;
            }
            // Once any entry painted, the plan's whole paint list is recorded, failed entries
            // included.
            if (painted > 0) took.Paint = new Dictionary<string, string>(want.Paint, StringComparer.OrdinalIgnoreCase);
        }

        // A later Apply for the same building replaces the entry; RoomDecorPatch reads it by the
        // same pointer.
        planned[b.Pointer] = took;
        // Grime comes from the plan, not from took, as GrimePatch sets it later.
        Plugin.Logger.LogInfo("Decor: " + where + " shared spaces"
            + (took.Style != null ? ", style " + took.Style : "")
            + (took.Scheme != null ? ", colours " + took.Scheme : "")
            + (took.Floor != null ? ", floor " + took.Floor : "")
            + (took.Walls != null ? ", walls " + took.Walls : "")
            + (took.Ceiling != null ? ", ceiling " + took.Ceiling : "")
            + (took.Wood != null ? ", wood " + took.Wood : "")
            + (want.Grime.HasValue ? $", grime {want.Grime} on every surface" : "")
            + (took.Paint.Count > 0 ? ", painted " + string.Join(" ", took.Paint.Select(kv => kv.Key + " " + kv.Value)) : "")
            + (problems.Count > 0 ? " (left to the game: " + string.Join("; ", problems) + ")" : ""));
    }

    // What was applied, by building
    private static readonly Dictionary<nint, DecorChoice> planned = new();

    // Applies the plan's decor once the game has chosen a building's own
    [HarmonyPatch(typeof(NewBuilding), "UpdateColourSchemeAndMaterials")]
    private static class BuildingDecorPatch
    {
        /// <summary>
        /// Runs after the game's own choice, so the planned values overwrite it.
        /// </summary>
        private static void Postfix(NewBuilding __instance)
        {
            if (!Plugin.Active || __instance?.cityTile == null) return;
            var at = __instance.cityTile.cityCoord;
            var choice = Decor.For(Plugin.Plan, at.x, at.y);
            if (choice == null) return;
            // A failure is logged for this building without breaking the game's method.
            try
            {
                // Rows count from the top of the plan: with Height 10, city y 0 is R9.
                Decor.Apply(__instance, choice, $"{__instance.preset?.name} at R{Plugin.Plan.Height - 1 - at.y} C{at.x}");
            }
            catch (Exception ex) { Plugin.Logger.LogError("Decor: " + ex); }
        }
    }

    // Rooms that take their decor from the building get the planned materials too
    [HarmonyPatch(typeof(NewRoom), "UpdateColourSchemeAndMaterials")]
    private static class RoomDecorPatch
    {
        private static void Postfix(NewRoom __instance)
        {
            // Leaves early when no building has been decorated.
            if (Decor.planned.Count == 0 || __instance?.building == null || __instance.preset == null) return;
            if (__instance.preset.decorSetting != RoomConfiguration.DecorSetting.buildingDecor) return;
            if (!Decor.planned.TryGetValue(__instance.building.Pointer, out var choice)) return;
            var b = __instance.building;
            // Echelon floors keep their own decor
            if (Game.Instance.allowEchelons && b.preset.buildingFeaturesEchelonFloors && __instance.floor != null && __instance.floor.floor >= b.preset.echelonFloorStart) return;
            // Passed as the setters' last argument: true unless threaded interior creation is
            // running.
            bool now = InteriorCreator.Instance == null || !InteriorCreator.Instance.threadedInteriorCreationActive;
            // Only surfaces the plan named and that took are copied, and rooms already on the
            // building's material are skipped; the key is set before the material.
            if (choice.Floor != null && __instance.floorMaterial != b.floorMaterial)
            {
                __instance.floorMatKey = b.floorMatKey;
                __instance.SetFloorMaterial(b.floorMaterial, null, false, now);
            }
            if (choice.Walls != null && __instance.defaultWallMaterial != b.defaultWallMaterial)
            {
                __instance.defaultWallKey = b.defaultWallKey;
                __instance.SetWallMaterialDefault(b.defaultWallMaterial, null, false, now);
            }
            if (choice.Ceiling != null && __instance.ceilingMaterial != b.ceilingMaterial)
            {
                __instance.ceilingMatKey = b.ceilingMatKey;
                __instance.SetCeilingMaterial(b.ceilingMaterial, null, false, now);
            }
        }
    }

    // Grime while the city is generated: the plan's where it sets one, otherwise a building's own
    // key gets cleaner the better its land
    [HarmonyPatch(typeof(MaterialsController), "GenerateMaterialKey")]
    private static class GrimePatch
    {
        /// <summary>
        /// Harmony matches these parameters by name to GenerateMaterialKey's own.
        /// </summary>
        private static void Postfix(NewRoom room, bool useGrubiness, NewBuilding building, Toolbox.MaterialKey __result)
        {
            // Acts only while the city is generated, before the game starts, and only on keys that
            // use grubiness.
            if (!useGrubiness || __result == null || !Plugin.Active || SessionData.Instance == null || SessionData.Instance.startedGame) return;
            var b = building ?? room?.building;
            if (b?.cityTile == null) return;
            // Outdoor rooms keep the game's grime.
            if (room != null && room.gameLocation != null && room.gameLocation.isOutside) return;
            if (room != null && b.preset != null && Game.Instance.allowEchelons && b.preset.buildingFeaturesEchelonFloors
                && room.floor != null && room.floor.floor >= b.preset.echelonFloorStart) return;
            var at = b.cityTile.cityCoord;
            int? grime = Decor.For(Plugin.Plan, at.x, at.y)?.Grime;
            if (grime.HasValue)
            {
                // Plan grime 7 gives 0.7; 15 is clamped to 10, giving 1.0; -2 gives 0.
                __result.grubiness = Mathf.Clamp(grime.Value, 0, 10) / 10f;
                return;
            }
            // Only building keys, unless the preset overrides grime: land value 0 gives 1.0, 2
            // gives 0.5, and 4 or more gives 0.
            if (room == null && (b.preset == null || !b.preset.overrideGrubiness))
                __result.grubiness = Mathf.Clamp01(1f - (int)b.cityTile.landValue * 0.25f);
        }
    }
}
