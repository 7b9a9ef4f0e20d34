using System.Collections.Generic;

namespace CityPlanner;

// The game numbers addresses walking its building list in order, which follows the order the
// buildings were made in, and the planned ones are made first. Sorted into the order in which the
// game walks its tiles, the ids come out as in a city the game laid out alone.
internal static class AddressIds
{
    public static void SortBuildings()
    {
        var walk = new Dictionary<nint, int>();
        foreach (var tile in HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles.Values) walk[tile.Pointer] = walk.Count;
        // Buildings off the grid go last.
        int Order(NewBuilding b) => b.cityTile != null && walk.TryGetValue(b.cityTile.Pointer, out var i) ? i : int.MaxValue;

        CityData.Instance.buildingDirectory.Sort((a, b) => Order(a).CompareTo(Order(b)));
    }
}
