using HarmonyLib;
using UnityEngine;

namespace CityPlanner;

/// <summary>
/// The global flood-level setting (CityControls.basementWaterLevel). -10,000 drains the basements.
/// The original level is put back the moment "Flooded basements" is switched on.
/// </summary>
internal static class Basements
{
    const float Drained = -10000f;
    static float? originalLevel;

    public static void Tick()
    {
        CityControls cc = CityControls.Instance;
        if (cc == null)
        {
            return;
        }

        bool flooded = Plugin.FloodedBasements.Value;
        Transform water = cc.basementWaterTransform;

        if (!flooded)
        {
            if (cc.basementWaterLevel != Drained)
            {
                // Keeps the first level seen before draining. Later ticks find the level already
                // drained and skip, so the saved value is never overwritten with -10,000.
                originalLevel ??= cc.basementWaterLevel;
                cc.basementWaterLevel = Drained;
            }

            if (water != null && water.gameObject.activeSelf)
            {
                water.gameObject.SetActive(false);
            }

            return;
        }

        // Restores only what this class drained.
        if (originalLevel != null)
        {
            cc.basementWaterLevel = originalLevel.Value;
            originalLevel = null;
            if (water != null)
            {
                water.gameObject.SetActive(true);
            }
        }
    }

    // Player.Update runs every frame in game, so a change of the setting takes hold at once.
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    private static class TickPatch
    {
        private static void Postfix() => Tick();
    }
}
