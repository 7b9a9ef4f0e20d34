using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CityPlanner;

/// <summary>
/// A district of the plan, keyed by its character.
/// </summary>
internal class PlannedDistrict {
    /// <summary>
    /// The character that marks this district's tiles in the plan.
    /// </summary>
    public char Key;
    public string Name;
    public string Type;
    public BuildingPreset.LandValue LandValue;
    public BuildingPreset.Density Density;
}

/// <summary>
/// A road gap between two plan cells, vertical or horizontal. Vertical tells which way the gap runs
/// at X, Y.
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
    /// <summary>Business preset names. Filled in by the plan and never replaced, only added to.</summary>
    public readonly List<string> Businesses = new();
}

internal record PlannedHome(int Row, int Col, int Number);

/// <summary>
/// The plan file, by city tile: x is the column, y counts from the bottom row, while the file and
/// every log line count rows from the top.
/// </summary>
internal class Plan {
    public int Width, Height;
    public float Population = 1;
    public bool Echelons;
    public readonly Dictionary<char, PlannedDistrict> Districts = new();
    /// <summary>Every cell of the map.</summary>
    public readonly Dictionary<(int X, int Y), PlannedTile> Tiles = new();
    public readonly Dictionary<(int X, int Y), DecorChoice> TileDecor = new();
    public readonly Dictionary<char, DecorChoice> DistrictDecor = new();
    public readonly Dictionary<(int X, int Y), string> BuildingNames = new();
    /// <summary>A building may have two offices, so each tile has a list.</summary>
    public readonly Dictionary<(int X, int Y), List<(string What, string Name)>> UnitNames = new();
    public readonly HashSet<Gap> Streets = new();
    public readonly Dictionary<Gap, string> StreetNames = new();
    public PlannedHome PlayerHome;
    public Home.Mode HomeMode;
    /// <summary>Street theme rules and grit decorations, by decoration name.</summary>
    public Dictionary<string, StreetThemes.Rule> Themes = new();
    public List<string> Grit = new();

    /// <summary>
    /// The tile with a district nearest to (x, y), the tile itself where it has one; a tie goes to
    /// the first from the top row.
    /// </summary>
    public PlannedTile Nearest(int x, int y) {
        // Asked for every tile by several passes and for every material key, so each answer is kept.
        if (nearest.TryGetValue((x, y), out var known)) return known;
        PlannedTile best = null;
        var bestDistance = long.MaxValue;
        for (var ty = Height - 1; ty >= 0; ty--) {
            for (var tx = 0; tx < Width; tx++) {
                var tile = Tiles[(tx, ty)];
                long distance = (long)(tx - x) * (tx - x) + (long)(ty - y) * (ty - y);
                if (tile.District == null || distance >= bestDistance) continue;
                best = tile;
                bestDistance = distance;
            }
        }
        return nearest[(x, y)] = best;
    }

    private readonly Dictionary<(int X, int Y), PlannedTile> nearest = new();

    private static readonly JsonSerializerOptions Options = new() {
        PropertyNameCaseInsensitive = true, IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

    /// <summary>Reads a plan file's text; throws where it doesn't read.</summary>
    public static Plan Read(string json) {
        var file = JsonSerializer.Deserialize<File>(json, Options);
        var plan = new Plan {
            Width = file.Width, Height = file.Height, Population = file.Population, Echelons = file.Echelons,
            Themes = file.Themes, Grit = file.Grit };
        // District types in a theme match whatever their case, as the plan's other names do.
        foreach (var rule in plan.Themes.Values) {
            rule.Limit = rule.Limit?.ToHashSet(StringComparer.OrdinalIgnoreCase);
            rule.Ban = rule.Ban?.ToHashSet(StringComparer.OrdinalIgnoreCase);
        }
        foreach (var (key, district) in file.Districts) {
            district.Key = key[0];
            plan.Districts[district.Key] = district;
            if (district.Decor != null) plan.DistrictDecor[district.Key] = district.Decor;
        }
        for (var row = 0; row < plan.Height; row++) {
            for (var col = 0; col < plan.Width; col++) {
                var mark = row < file.Map.Count && col < file.Map[row].Length ? file.Map[row][col] : '.';
                plan.Tiles[(col, plan.Height - 1 - row)] = new PlannedTile { District = plan.Districts.GetValueOrDefault(mark) };
            }
        }
        foreach (var entry in file.Tiles) {
            var at = (entry.Col, plan.Height - 1 - entry.Row);
            var tile = plan.Tiles[at];
            tile.Building = entry.Building;
            tile.Facing = entry.Facing;
            tile.Businesses.AddRange(entry.Businesses);
            if (entry.Name != null) plan.BuildingNames[at] = entry.Name;
            if (entry.Units.Count > 0) plan.UnitNames[at] = entry.Units.Select(u => (u.Kind, u.Name)).ToList();
            if (entry.Decor != null) plan.TileDecor[at] = entry.Decor;
        }
        foreach (var street in file.Streets) {
            // A vertical gap lies on its cell's right edge, a horizontal one on its top edge.
            var gap = new Gap(street.Vertical, street.Col, plan.Height - 1 - street.Row);
            plan.Streets.Add(gap);
            if (street.Name != null) plan.StreetNames[gap] = street.Name;
        }
        if (file.Home != null) {
            plan.PlayerHome = new PlannedHome(file.Home.Row, file.Home.Col, file.Home.Number);
            plan.HomeMode = file.Home.Mode;
        }
        return plan;
    }

    // The file as it is written: rows from the top, districts by their key. The JSON reader fills
    // these fields.
#pragma warning disable CS0649
    private class File {
        public int Width, Height;
        public float Population = 1;
        public bool Echelons;
        public Dictionary<string, FileDistrict> Districts = new();
        public List<string> Map = new();
        public List<FileTile> Tiles = new();
        public List<FileStreet> Streets = new();
        public FileHome Home;
        public Dictionary<string, StreetThemes.Rule> Themes = new();
        public List<string> Grit = new();
    }

    private class FileDistrict : PlannedDistrict {
        public DecorChoice Decor;
    }

    private class FileTile {
        public int Row, Col;
        public string Building, Name;
        public NewBuilding.Direction? Facing;
        public List<string> Businesses = new();
        public List<FileUnit> Units = new();
        public DecorChoice Decor;
    }

    private class FileUnit {
        public string Kind, Name;
    }

    private class FileStreet {
        public int Row, Col;
        public bool Vertical;
        public string Name;
    }

    private class FileHome {
        public int Row, Col, Number;
        public Home.Mode Mode;
    }
#pragma warning restore CS0649
}
