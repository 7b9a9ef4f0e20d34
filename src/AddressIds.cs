namespace CityPlanner;

// The game numbers addresses walking its building list in order, so the list is sorted by tile
// first, top row first as the plan reads: ids then follow the plan, not the order in which the
// buildings were made.
internal static class AddressIds
{
    public static void SortBuildings()
    {
        // Buildings off the grid go last.
        static (int, int) Order(NewBuilding b) =>
            b.cityTile == null ? (int.MaxValue, 0) : (-b.cityTile.cityCoord.y, b.cityTile.cityCoord.x);

        CityData.Instance.buildingDirectory.Sort((a, b) => Order(a).CompareTo(Order(b)));
    }
}
