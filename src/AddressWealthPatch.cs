using HarmonyLib;
using UnityEngine;

namespace CityPlanner;

// An address's land value is placed within the band of its tile's land value,
// higher for upper floors and for addresses with more nodes.
[HarmonyPatch(typeof(NewAddress), nameof(NewAddress.CalculateLandValue))]
internal static class AddressWealthPatch
{
    internal static int Count;

    // One band per tile land value level.
    private static readonly float[] BandStart = { 0.05f, 0.15f, 0.28f, 0.45f, 0.60f };
    private static readonly float[] BandEnd = { 0.18f, 0.30f, 0.45f, 0.62f, 0.78f };

    private static void Postfix(NewAddress __instance)
    {
        if (!Plugin.Active || !Plugin.HomeWealth.Value
            || __instance.building?.cityTile == null || __instance.floor == null) return;

        // The tile land value level picks the band, clamped to 0..4 to fit the five bands.
        var band = Mathf.Clamp((int)__instance.building.cityTile.landValue, 0, 4);
        var rooms = 0;
        foreach (var room in __instance.rooms) rooms += room.nodes.Count;
        // Floor adds up to 5 at floor 20 and each node 0.05; e.g. floor 8 with 40 nodes gives
        // (2+2)/11 ≈ 0.36, so band 2 gives about 0.34.
        var fraction = Mathf.Clamp01((Mathf.Min(__instance.floor.floor / 4f, 5f) + rooms * 0.05f) / 11f);
        var value = Mathf.Lerp(BandStart[band], BandEnd[band], fraction);

        // Kept within the address preset's own range.
        if (__instance.addressPreset != null)
            value = Mathf.Clamp(value, __instance.addressPreset.minimumLandValue, __instance.addressPreset.maximumLandValue);

        __instance.normalizedLandValue = value;
        Count++;
    }
}
