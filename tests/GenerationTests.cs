/*
 * Tests the generation steps driven by the plan: starting afresh, districts, population, tile
 * wealth, buildings and facing, address numbering, echelons, and land values for addresses and
 * streets. Each test generates a city through Host and inspects the game singletons or the log.
 * Any shared setting or preset a test changes is restored in a finally block.
 */
using System.Linq;
using CityPlanner;
using Xunit;

public class GenerationTests
{
    [Fact]
    public void EachGenerationStartsAfreshFromThePlan()
    {
        Host.Generate(Host.Plan());
        // A second generation must not add to the first one's districts. The plan's two districts
        // are all that remain.
        var log = Host.Generate(Host.Plan());
        Assert.Contains("Generating Testville at 5x5 from the plan", log);
        Assert.Contains("Districts applied", log);
        Assert.Contains("Buildings placed", log);
        Assert.Equal(2, HighlanderSingleton<CityDistricts>.Instance.districtDirectory.Count);
    }

    [Fact]
    public void PlannedDistrictsTakeTheTilesNearestThemAndAnUnknownTypeIsSkipped()
    {
        // Renaming the Industrial type makes the Docks district unknown, so only Uptown is
        // applied. The game's generated districts keep the tiles Docks would have taken.
        var log = Host.Generate(Host.Plan().Replace("\"Industrial\"", "\"Harbourside\""));
        Assert.Contains("Unknown district type 'Harbourside' for Docks", log);
        Assert.Contains("Districts applied: 1 planned districts, 13 tiles, removed 1 generated districts", log);
        var districts = HighlanderSingleton<CityDistricts>.Instance.districtDirectory;
        Assert.Equal(new[] { "Commercial 2", "Industrial 3", "Uptown" }, districts.Select(d => d.name).Order());
        Assert.Equal("Uptown", Host.Tile(0, 0).district.name);
        Assert.Equal("Uptown", Host.Tile(4, 1).district.name);
        // A tile nearest the skipped district stays with the game.
        Assert.Equal("Industrial 3", Host.Tile(1, 4).district.name);
    }

    [Fact]
    public void ThePlansPopulationIsClampedIntoTheMultiplier()
    {
        // A population of 5 is clamped to the multiplier's maximum of 2.
        Host.Generate(Host.Plan("\"population\": 5"));
        Assert.Equal(2f, CityData.Instance.populationMultiplier);
    }

    [Fact]
    public void TilesTakeTheirDistrictsWealthAndPlannedBuildingsStandOnThem()
    {
        // "tower" still matches Tower, so building names are matched without regard to case.
        // Castle is unknown, so only one building is placed.
        var log = Host.Generate(Host.Plan("""
            "tiles": [{ "row": 1, "col": 1, "building": "tower" }, { "row": 2, "col": 2, "building": "Castle" }]
            """));
        Assert.Contains("Unknown building 'Castle'", log);
        Assert.Contains("Buildings placed: 1", log);
        Assert.Equal("Tower", Host.Tile(1, 1).building.preset.name);
        Assert.Equal((BuildingPreset.LandValue.high, BuildingPreset.Density.high), (Host.Tile(0, 0).landValue, Host.Tile(0, 0).density));
        Assert.Equal((BuildingPreset.LandValue.low, BuildingPreset.Density.medium), (Host.Tile(3, 2).landValue, Host.Tile(3, 2).density));
        // A block's average density is the mean of its tiles' density enum values.
        Assert.All(HighlanderSingleton<CityBlocks>.Instance.blocksDirectory, b => Assert.Equal(b.cityTiles.Average(t => (int)t.density), b.averageDensity, 3));
    }

    [Fact]
    public void APlannedFacingReplacesTheGames()
    {
        // The game faces a building by x + y: north at R1 C1 (x 1, y 3), east at R1 C2.
        Host.Generate(Host.Plan("\"tiles\": [{ \"row\": 1, \"col\": 1, \"facing\": \"west\" }]"));
        // The planned west replaces the game's north. The next tile keeps the game's east.
        Assert.Equal(NewBuilding.Direction.west, Host.Tile(1, 1).building.facing);
        Assert.Equal(NewBuilding.Direction.east, Host.Tile(1, 2).building.facing);
    }

    [Fact]
    public void AddressesAreNumberedInTheGamesTileOrder()
    {
        // The planned building is made first, but numbered where the game's walk of its tiles finds it.
        Host.Generate(Host.Plan("\"tiles\": [{ \"row\": 2, \"col\": 2, \"building\": \"Factory\" }]"));
        // Address ids run 1, 2, 3 … in directory order. The next check shows that this order is
        // the tile walk, not the order the buildings were made in.
        var numbered = CityData.Instance.buildingDirectory.SelectMany(b => b.addresses).Select(a => a.id).ToList();
        Assert.Equal(Enumerable.Range(1, numbered.Count), numbered);
        var walk = HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles.Values.Where(t => t.building != null).Select(t => t.building);
        Assert.Equal(walk, CityData.Instance.buildingDirectory);
    }

    [Fact]
    public void EchelonsAreOffWhileTheCityIsBuiltUnlessThePlanWantsThem()
    {
        var towers = "\"tiles\": [{ \"row\": 1, \"col\": 1, \"building\": \"Tower\" }]";
        var log = Host.Generate(Host.Plan(towers));
        Assert.Contains("Echelons off for this city", log);
        // Echelons are switched off only while the city is built. Afterwards the game's setting is
        // true again.
        Assert.True(Game.Instance.allowEchelons);
        var tower = Host.Tile(1, 1).building;
        Assert.All(tower.floors, f => Assert.False(f.isEchelons));
        Assert.Empty(tower.laserScreens);

        // When the plan asks for echelons, the Tower gets 2 echelon floors and 2 laser screens.
        Host.Generate(Host.Plan(towers + ", \"echelons\": true"));
        tower = Host.Tile(1, 1).building;
        Assert.Equal(2, tower.floors.Count(f => f.isEchelons));
        Assert.Equal(2, tower.laserScreens.Count);

        // A game with echelons off by its own setting keeps them off.
        Game.Instance.allowEchelons = false;
        try
        {
            Assert.DoesNotContain("Echelons off", Host.Generate(Host.Plan(towers)));
            Assert.False(Game.Instance.allowEchelons);
        }
        finally { Game.Instance.allowEchelons = true; }
    }

    [Fact]
    public void AnAddressIsValuedWithinItsTilesBandHigherUpAndBigger()
    {
        Host.Generate(Host.Plan("\"tiles\": [{ \"row\": 1, \"col\": 1, \"building\": \"Tower\" }]"));
        var units = Host.Tile(1, 1).building.addresses;
        // High land value: the fourth band, 0.45 to 0.62.
        Assert.All(units, a => Assert.InRange(a.normalizedLandValue, 0.45f, 0.62f));
        var byFloor = units.Where(a => a.preset.name == "OfficeHighrise" && a.nodes.Count == 24).OrderBy(a => a.floor.floor).Select(a => a.normalizedLandValue).ToList();
        // The three same-sized offices gain value with each floor up.
        Assert.True(byFloor[0] < byFloor[1] && byFloor[1] < byFloor[2]);
        var floorOne = units.Where(a => a.floor.floor == 1).ToList();
        Assert.True(floorOne.First(a => a.nodes.Count == 24).normalizedLandValue > floorOne.First(a => a.nodes.Count == 20).normalizedLandValue);
        // Once the unit has its business, the business's own range holds it.
        var top = units.Last(a => a.addressPreset?.name == "Law Firm");
        // Lowering the Law Firm's maximum to 0.46 clamps the recalculated value to 0.46. The
        // finally block restores 1.
        top.addressPreset.maximumLandValue = 0.46f;
        try
        {
            top.CalculateLandValue();
            Assert.Equal(0.46f, top.normalizedLandValue);
        }
        finally { top.addressPreset.maximumLandValue = 1f; }

        Plugin.HomeWealth.Value = false;
        try
        {
            Host.Generate(Host.Plan("\"tiles\": [{ \"row\": 1, \"col\": 1, \"building\": \"Tower\" }]"));
            // With HomeWealth off, every address in the Tower is left at the same 0.75.
            Assert.All(Host.Tile(1, 1).building.addresses, a => Assert.Equal(0.75f, a.normalizedLandValue));
        }
        finally { Plugin.HomeWealth.Value = true; }
    }

    [Fact]
    public void AStreetTakesTheAverageLandValueOfItsTiles()
    {
        Host.Generate(Host.Plan());
        // Street B runs between rows 2 and 3, along half Uptown (high) and half Docks (low) tiles.
        var street = Host.Street("Street B");
        // The expected value is the mean over the street's nodes of each tile's land value divided
        // by 4. veryHigh gives 1, as the last check shows.
        var expected = street.nodes.Average(n => (int)n.tile.cityTile.landValue / 4f);
        Assert.Equal(expected, Toolbox.Instance.GetNormalizedLandValue(street, false), 4);
        // The first node alone gives a different value, which proves the street really is mixed.
        Assert.NotEqual(expected, (int)street.nodes[0].tile.cityTile.landValue / 4f, 4);

        // The value is kept until the cache is reset, as each new city does.
        foreach (var node in street.nodes) node.tile.cityTile.landValue = BuildingPreset.LandValue.veryHigh;
        // Raising every tile to veryHigh leaves the cached value unchanged. Only
        // StreetWealthPatch.Reset makes the street read 1.
        Assert.Equal(expected, Toolbox.Instance.GetNormalizedLandValue(street, false), 4);
        StreetWealthPatch.Reset();
        Assert.Equal(1f, Toolbox.Instance.GetNormalizedLandValue(street, false));
    }
}
