using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CityPlanner;

internal static class BuildingsPatch
{
    public static void Run()
    {
        var cityBuildings = HighlanderSingleton<CityBuildings>.Instance;
        try
        {
            var plan = Plugin.Plan;

            // Buildings are placed by preset name, as the plan names what
            // stands on each tile.
            var presets = new Dictionary<string, BuildingPreset>(StringComparer.OrdinalIgnoreCase);
            foreach (var preset in AssetLoader.Instance.GetAllBuildingPresets())
                presets[preset.name] = preset;

            var placed = 0;
            foreach (var entry in HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles)
            {
                var coord = entry.Key;
                var cityTile = entry.Value;

                // Every tile takes the land value and density of its nearest
                // planned district, whatever the plan places there.
                var near = plan.Nearest(coord.x, coord.y);
                // Set before the building check, so tiles that keep a stock building still take
                // planned wealth and density.
                cityTile.landValue = near.District.LandValue;
                cityTile.density = near.District.Density;

                // A tile that already holds a building keeps it.
                if (!plan.Tiles.TryGetValue((coord.x, coord.y), out var tile)
                    || tile.Building is null
                    || cityTile.building != null) continue;

                if (!presets.TryGetValue(tile.Building, out var preset))
                {
                    Plugin.Logger.LogError($"Unknown building '{tile.Building}' at {coord}");
                    continue;
                }

                var building = UnityEngine.Object.Instantiate(
                    cityBuildings.buildingPrefab, cityTile.transform)
                    .GetComponent<NewBuilding>();

                building.Setup(cityTile, preset, isStart: false, 0);
                placed++;
            }

            // Block densities are recalculated after all tiles change, as per-tile density was
            // written directly.
            foreach (var block in HighlanderSingleton<CityBlocks>.Instance.blocksDirectory)
                block.UpdateAverageDensity();

            Plugin.Logger.LogInfo($"Buildings placed: {placed}");
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("Placing buildings failed: " + e);
        }
    }
}
