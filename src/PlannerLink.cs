namespace CityPlanner;

// The plug-in's view of the game's city generation, so the plan in use is not swapped for a newer
// file while a city is built from it.
internal static class PlannerLink
{
    public static bool Generating => CityConstructor.Instance != null && CityConstructor.Instance.generating;
}
