namespace CityPlanner;

/// <summary>
/// A district of the plan.
/// </summary>
internal class PlannedDistrict {
    public char Key;
    public string Name;
    public string Type;
    public BuildingPreset.LandValue LandValue;
    public BuildingPreset.Density Density;
}

/// <summary>
/// A road gap between two plan cells, vertical or horizontal.
/// </summary>
internal readonly record struct Gap(bool Vertical, int X, int Y);

/// <summary>
/// One plan cell; District, Building and Facing may stay null, while Businesses always starts as an
/// empty list.
/// </summary>
internal class PlannedTile {
    public PlannedDistrict District;
    public string Building;
    public NewBuilding.Direction? Facing;
    /// <summary>Business preset names.</summary>
    public readonly System.Collections.Generic.List<string> Businesses = new();
}

internal record PlannedHome(int Row, int Col, int Number);
