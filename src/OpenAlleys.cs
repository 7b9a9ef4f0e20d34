/*
 * Runs from the CleanUp load state, reads a comma-separated list of district names from config,
 * finds the planned district holding most of each alley's tiles, and turns alleys in a listed
 * district into back streets, logging the count or any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CityPlanner;

// Unless the plan lays out its own streets, alleys whose tiles lie mostly in
// one of the configured planned districts become back streets.
internal static class OpenAlleys
{
    public static void Run()
    {
        if (Plugin.Plan.Streets.Count > 0) return;

        try
        {
            // Names are trimmed and compared case-insensitively, so " a,A" is one entry; an empty
            // setting gives no districts and nothing opens.
            var districts = new HashSet<string>(
                Plugin.OpenAlleysIn.Value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()),
                StringComparer.OrdinalIgnoreCase);
            if (districts.Count == 0) return;

            var opened = 0;
            foreach (var street in CityData.Instance.streetDirectory)
            {
                if (!street.isAlley || street.tiles.Count == 0) continue;

                // Tiles outside planned districts are dropped before counting, and the most common
                // name wins: tiles in A, A, B pick A; on a tie the name met first wins.
                var district = street.tiles.ToArray()
                    .Select(t =>
                    {
                        var controller = t?.cityTile?.district;
                        if (controller is null || !DistrictsPatch.Created.TryGetValue(controller.districtID, out var spec))
                            return null;
                        return spec.Name;
                    })
                    .Where(n => n != null)
                    .GroupBy(n => n)
                    .OrderByDescending(g => g.Count())
                    .Select(g => g.Key)
                    .FirstOrDefault();

                if (district != null && districts.Contains(district))
                {
                    street.isAlley = false;
                    street.SetAsBackstreet();
                    opened++;
                }
            }

            Plugin.Logger.LogInfo($"Opened {opened} alleys into back streets in {string.Join(", ", districts)}");
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError("Opening alleys failed: " + e);
        }
    }
}
