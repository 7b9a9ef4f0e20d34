using System.Collections.Generic;

namespace CityPlanner;

/// <summary>One city tile</summary>
internal class PlannedTile
{
    public PlannedDistrict District;
    public string Building;
    public NewBuilding.Direction? Facing;
    /// <summary>
    /// Filled in by the plan and never replaced, only added to.
    /// </summary>
    public readonly List<string> Businesses = new();
}
