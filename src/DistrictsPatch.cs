using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace CityPlanner;

[HarmonyPatch(typeof(CitizenCreator), nameof(CitizenCreator.Populate))]
internal static class PopulationPatch
{
    // The plan's population, kept between 0.1 and 2, becomes the city's
    // population multiplier.
    private static void Prefix()
    {
        if (!Plugin.Active) return;
        CityData.Instance.populationMultiplier = Mathf.Clamp(Plugin.Plan.Population, 0.1f, 2f);
        Plugin.Logger.LogInfo($"Populating with multiplier {CityData.Instance.populationMultiplier}");
    }
}

// Planned districts are created from the district prefab and take every city
// tile whose nearest planned tile belongs to them.
internal static class DistrictsPatch
{
    public static void Run()
    {
        try { Apply(Plugin.Plan); }
        catch (Exception e) { Plugin.Logger.LogError("Applying districts failed: " + e); }
    }

    // Controllers this pass created, so the name patch leaves stock districts
    // to the game. Cleared at each pass.
    internal static readonly Dictionary<int, PlannedDistrict> Created = new();

    private static void Apply(Plan plan)
    {
        // Preset names match whatever their case, and a later preset with the same name replaces
        // an earlier one.
        var presets = new Dictionary<string, DistrictPreset>(StringComparer.OrdinalIgnoreCase);
        foreach (var preset in Toolbox.Instance.allDistricts) presets[preset.name] = preset;

        var districts = HighlanderSingleton<CityDistricts>.Instance;
        // Copied before planned districts are added, so the cleanup below only ever considers
        // stock districts.
        var stock = districts.districtDirectory.ToArray().ToList();
        var planned = new Dictionary<char, DistrictController>();

        Created.Clear();
        foreach (var spec in plan.Districts.Values)
        {
            // An unknown type skips that district, and its tiles then go to no planned district
            // and stay with the game.
            if (!presets.TryGetValue(spec.Type, out var preset))
            {
                Plugin.Logger.LogError($"Unknown district type '{spec.Type}' for {spec.Name}");
                continue;
            }

            var controller = UnityEngine.Object.Instantiate(
                districts.districtPrefab, PrefabControls.Instance.cityContainer.transform)
                .GetComponent<DistrictController>();
            controller.Setup(preset);
            planned[spec.Key] = controller;
            Created[controller.districtID] = spec;
        }

        var placed = 0;
        foreach (var entry in HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles)
        {
            var coord = entry.Key;
            var near = plan.Nearest(coord.x, coord.y);
            // A tile whose nearest planned district was skipped is left as it was.
            if (planned.TryGetValue(near.District.Key, out var controller))
            {
                controller.AddCityTile(entry.Value);
                placed++;
            }
        }

        // Stock districts left without tiles are removed.
        var removed = 0;
        foreach (var controller in stock)
        {
            // Stock districts that kept any tile stay.
            if (controller.cityTiles.Count > 0) continue;
            districts.districtDirectory.Remove(controller);
            UnityEngine.Object.Destroy(controller.gameObject);
            removed++;
        }

        Plugin.Logger.LogInfo(
            $"Districts applied: {planned.Count} planned districts, {placed} tiles, removed {removed} generated districts");
    }
}

[HarmonyPatch(typeof(DistrictController), nameof(DistrictController.UpdateName))]
internal static class DistrictNamePatch
{
    // Planned districts keep their planned names.
    private static void Postfix(DistrictController __instance)
    {
        // Only districts created by the latest pass are renamed, because Created is cleared at
        // each pass.
        if (!DistrictsPatch.Created.TryGetValue(__instance.districtID, out var spec)) return;
        __instance.name = spec.Name;
        __instance.transform.name = spec.Name;
    }
}
