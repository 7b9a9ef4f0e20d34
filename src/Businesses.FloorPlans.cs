using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace CityPlanner;

internal static partial class Businesses
{
    private static partial class FloorPlanPatch
    {
        /// <summary>Keeps only the floor plans that hold the most of the needed units, and remembers the full list so
        /// the finalizer puts it back. False when every plan holds as many, as there is then nothing to choose.</summary>
        private static bool Narrow(Il2CppSystem.Collections.Generic.List<TextAsset> blueprints, Dictionary<string, int> want)
        {
            TextAsset[] full = blueprints.ToArray();
            int[] held = full.Select(b => Held(b, want)).ToArray();
            int most = held.Max();
            if (held.All(h => h == most))
            {
                return false;
            }

            narrowed.Add((blueprints, full));
            blueprints.Clear();
            for (int i = 0; i < full.Length; i++)
            {
                if (held[i] == most)
                {
                    blueprints.Add(full[i]);
                }
            }

            return true;
        }

        /// <summary>How many of the needed units a floor plan holds. A plan is the JSON array of its floor's units, each
        /// naming its layout.</summary>
        private static int Held(TextAsset blueprint, Dictionary<string, int> want)
        {
            Dictionary<string, int> has = new();
            foreach (JsonElement unit in JsonDocument.Parse(blueprint.text).RootElement.EnumerateArray())
            {
                string layout = unit.GetProperty("layout").GetString();
                has[layout] = has.GetValueOrDefault(layout) + 1;
            }

            return want.Sum(w => Math.Min(w.Value, has.GetValueOrDefault(w.Key)));
        }
    }
}
