using HarmonyLib;
using UnityEngine;

namespace CityPlanner;

// Unless the plan wants them, the towers' echelon floors are switched off while a city is
// generated, so their top floors are built as ordinary floors, and switched back on afterwards.
internal static class Echelons
{
    private static bool switchedOff;

    // Called as the city is built
    public static void Tick(CityConstructor constructor)
    {
        // Whenever the plan wants echelons or the mod is inactive, any earlier switch off is
        // undone.
        if (!Plugin.Active || Plugin.Plan.Echelons) { Restore(); return; }
        // From this stage on the floors are laid out, so the game's setting comes back for the
        // rest of the load and for play.
        if (constructor.loadState >= CityConstructor.LoadState.RemovingDuplicateHomes) { Restore(); return; }
        // Switched off once per city; switchedOff stops repeated logs and repeated writes. A game
        // that has them off already is left alone, so Restore doesn't switch them on.
        if (switchedOff || Game.Instance == null || !Game.Instance.allowEchelons) return;
        Game.Instance.allowEchelons = false;
        switchedOff = true;
        Plugin.Logger.LogInfo("Echelons off for this city: the towers' top floors are built as ordinary floors");
    }

    // Back on, if it was switched off here
    public static void Restore()
    {
        // Only a value changed here is put back, so a game with echelons off by its own setting
        // stays off.
        if (!switchedOff) return;
        if (Game.Instance != null) Game.Instance.allowEchelons = true;
        switchedOff = false;
    }

    // A laser screen on a tower floor at or above the echelon start that was built as an ordinary
    // floor is removed, and the game's own setup is skipped for it.
    [HarmonyPatch(typeof(EchelonsLaserScreenController), nameof(EchelonsLaserScreenController.Setup))]
    private static class LaserScreenPatch
    {
        private static bool Prefix(EchelonsLaserScreenController __instance, InteractableController newController)
        {
            var floor = newController?.interactable?.node?.gameLocation?.thisAsAddress?.floor;
            // Real echelon floors and the floor editor keep the game's setup.
            if (floor == null || floor.isEchelons || SessionData.Instance == null || SessionData.Instance.isFloorEdit) return true;
            var building = newController.interactable.node.building;
            if (building?.preset == null || !building.preset.buildingFeaturesEchelonFloors || floor.floor < building.preset.echelonFloorStart) return true;
            // Returning false skips the game's Setup, so the destroyed screen is never set up.
            UnityEngine.Object.Destroy(__instance.gameObject);
            return false;
        }
    }
}
