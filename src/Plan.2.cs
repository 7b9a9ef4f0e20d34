using System;
using System.Runtime.CompilerServices;

namespace CityPlanner;

/// <summary>One district of the plan, keyed by its character</summary>
internal class PlannedDistrict
{
    /// <summary>
    /// The character that marks this district's tiles in the plan.
    /// </summary>
    public char Key;
    public string Name;
    public string Type;
    public BuildingPreset.LandValue LandValue;
    public BuildingPreset.Density Density;
}

internal record PlannedHome(int Row, int Col, int Number);

/// <summary>
/// Vertical tells which way the gap runs at X, Y.
/// </summary>
internal readonly record struct Gap(bool Vertical, int X, int Y);
