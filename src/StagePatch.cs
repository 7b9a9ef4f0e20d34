using HarmonyLib;

namespace CityPlanner;

// CityConstructor.Update runs a loading operation for each load state. Each
// planned pass runs once, on the prefix of its state, while no loading
// operation is active.
[HarmonyPatch(typeof(CityConstructor), nameof(CityConstructor.Update))]
internal static class StagePatch
{
    internal static bool DistrictsDone, BuildingsDone, SortDone, AlleysDone, BusinessesDone, HomeDone, HomeFinished;

    private static void Prefix(CityConstructor __instance)
    {
        // Runs on every frame, including while a loading operation is active.
        Echelons.Tick(__instance);

        // Passes are skipped while an operation runs, so each waits until the state it joins is
        // idle.
        if (__instance.loadingOperationActive || !Plugin.Active) return;

        if (__instance.loadState == CityConstructor.LoadState.Districts && !DistrictsDone)
        {
            // Each flag is set before its pass, so a pass that throws is not retried every frame.
            DistrictsDone = true;
            DistrictsPatch.Run();
        }
        else if (__instance.loadState == CityConstructor.LoadState.Buildings && !BuildingsDone)
        {
            BuildingsDone = true;
            BuildingsPatch.Run();
        }
        else if (__instance.loadState == CityConstructor.LoadState.Businesses && !SortDone)
        {
            SortDone = true;
            AddressIds.SortBuildings();
        }
        else if (__instance.loadState == CityConstructor.LoadState.CleanUp && !AlleysDone)
        {
            AlleysDone = true;
            OpenAlleys.Run();
        }
        else if (__instance.loadState == CityConstructor.LoadState.Beautification && !BusinessesDone)
        {
            BusinessesDone = true;
            Businesses.Run();
        }
        else if (__instance.loadState == CityConstructor.LoadState.Homes && !HomeDone)
        {
            HomeDone = true;
            // Every unit has its company once Beautification is done, so names go on here.
            Names.Apply();
            Names.ApplyUnits();
            Home.Prepare();
        }
        else if (__instance.loadState == CityConstructor.LoadState.FinishHomes && !HomeFinished)
        {
            HomeFinished = true;
            Home.Finish();
        }
        else if (__instance.loadState == CityConstructor.LoadState.OtherScenery && !StreetThemes.Prepared)
        {
            // Nothing marks this pass done here; it repeats until StreetThemes.Prepared turns
            // true.
            StreetThemes.Prepare();
        }
        else if (__instance.loadState > CityConstructor.LoadState.ReadOrbaat && StreetThemes.Prepared)
        {
            // Stock themes back in place.
            StreetThemes.Restore();
        }
    }
}
