/*
 * Tests how planned businesses, building, unit and street names, and the player's home are
 * applied. Each test generates a city from plan text with Host.Plan and Host.Generate, then checks
 * both the returned log text and the buildings that result. Tests that change shared game presets
 * put the values back in a finally block, because the presets stay in use by the tests that run
 * after them.
 */
using System.Collections.Generic;
using System.Linq;
using CityPlanner;
using Xunit;

public class BusinessTests
{
    /// <summary>
    /// The first Tenement asks for three businesses and the second asks for one. The Pawn Shop on
    /// the second is refused because the city limit of 1 has been reached, and the game doesn't
    /// know Casino. That gives 2 placed (Pawn Shop and Noodle Bar) and 2 left to the game (Casino
    /// and the second Pawn Shop).
    /// </summary>
    private const string Shops = """
        "tiles": [{ "row": 2, "col": 1, "building": "Tenement", "businesses": ["Pawn Shop", "Noodle Bar", "Casino"] },
                  { "row": 3, "col": 1, "building": "Tenement", "businesses": ["Pawn Shop"] }]
        """;

    /// <summary>
    /// Finds the first unit whose business preset has the given name. Units with no business are
    /// skipped through the null-conditional, and First throws if no unit matches.
    /// </summary>
    private static NewAddress Unit(NewBuilding building, string business) => building.addresses.First(a => a.addressPreset?.name == business);

    [Fact]
    public void PlannedBusinessesTakeFittingUnitsAndKeepThem()
    {
        var log = Host.Generate(Host.Plan(Shops));
        var building = Host.Tile(2, 1).building;
        // Without narrowing this Tenement's ground floor would have no eatery.
        Assert.Contains("Tenement at tile R2 C1: floor plans narrowed to fit its planned businesses (1 floor setting)", log);
        Assert.Equal(2, building.preset.floorLayouts[0].blueprints.Count);
        // The game's own choice for these units would be a Corner Shop and a Diner.
        Assert.Equal("Retail", Unit(building, "Pawn Shop").preset.name);
        Assert.Equal("Eatery", Unit(building, "Noodle Bar").preset.name);
        Assert.Contains("the game has no business called 'Casino'", log);
        Assert.Contains("Pawn Shop can't go in Tenement (the city already has the most allowed, 1)", log);
        Assert.Contains("Planned businesses: 2 placed, 2 left to the game", log);
    }

    [Fact]
    public void ABusinessThatTheUnitCantTakeIsLeftToTheGameWithTheReason()
    {
        // These changes alter presets the whole game shares, one for each refusal reason the log
        // should name. The finally block restores the values the other tests rely on.
        AddressPreset Business(string name) => Toolbox.Instance.allAddressPresets.First(p => p.name == name);
        Business("Corner Shop").disableThis = true;
        Business("Diner").fitsUnitSizeMax = 11;
        Business("Law Firm").limitToBuildings.Add(AssetLoader.Instance.GetAllBuildingPresets().First(b => b.name == "Tower"));
        try
        {
            // The Office Block tile checks two more reasons. The Diner can't fit because its
            // largest unit size is now 11, and the Law Firm is limited to Tower.
            var log = Host.Generate(Host.Plan("""
                "tiles": [{ "row": 1, "col": 1, "building": "Tenement", "businesses": ["Corner Shop", "Speakeasy", "Speakeasy"] },
                          { "row": 1, "col": 2, "building": "Office Block", "businesses": ["Diner", "Law Firm"] }]
                """));
            Assert.Contains("Corner Shop can't go in Tenement (switched off in the game)", log);
            // Upper floors come first and the first den is on floor 1, too high for a speakeasy, so
            // the first takes the basement den and the second has none left.
            Assert.Contains("Speakeasy in Tenement at tile R1 C1, floor -1", log);
            Assert.Contains("Speakeasy can't go in Tenement (not on that floor)", log);
            Assert.Contains("Diner can't go in Office Block (unit is the wrong size)", log);
            Assert.Contains("Law Firm can't go in Office Block (only in other buildings)", log);
        }
        finally
        {
            Business("Corner Shop").disableThis = false;
            Business("Diner").fitsUnitSizeMax = 20;
            Business("Law Firm").limitToBuildings.Clear();
        }
    }

    [Fact]
    public void PlannedNamesGoOnAndStayAfterTheGameRenames()
    {
        // Some entries have nothing to name. R0 C0 has no building, and the vertical street at row
        // 1, col 4 has no street. Row 1 is read from the top of the 5-row map, so it becomes y 3
        // in the log's Gap. That leaves 2 buildings and 2 streets named.
        var log = Host.Generate(Host.Plan("""
            "tiles": [{ "row": 1, "col": 1, "building": "Office Block", "businesses": ["Diner"], "name": "Harbour House",
                        "units": [{ "kind": "Office", "name": "Acme" }, { "kind": "Office", "name": "Bolt & Co" }, { "kind": "Diner", "name": "Golden Bowl" }] },
                      { "row": 2, "col": 1, "name": "Quay Works" }, { "row": 0, "col": 0, "name": "Nowhere" }],
            "streets": [{ "row": 2, "col": 2, "vertical": true, "name": "Dock Road" }, { "row": 2, "col": 2, "name": "Quay Lane" },
                        { "row": 1, "col": 4, "vertical": true, "name": "Edge Road" }]
            """));
        var building = Host.Tile(1, 1).building;
        Assert.Equal(("Harbour House", "Quay Works"), (building.playerEditedBuildingName, Host.Tile(2, 1).building.playerEditedBuildingName));
        Assert.Equal(("Dock Road", "Quay Lane"), (Host.Street("Alley 3").playerEditedStreetName, Host.Street("Alley C").playerEditedStreetName));
        Assert.Contains("Names: 2 buildings and 2 streets named; nothing to name at building at R0 C0, street at Gap { Vertical = True, X = 4, Y = 3 }", log);
        var named = building.addresses.Where(a => a.company != null).Select(a => a.company).ToList();
        // In xUnit the first argument is the superset. This checks that all three planned names
        // appear among the building's companies, which may also include unnamed ones.
        Assert.Subset(named.Select(c => c.name).ToHashSet(), new HashSet<string> { "Acme", "Bolt & Co", "Golden Bowl" });
        var bowl = Unit(building, "Diner").company;
        // Calls the game's own renaming to check that the planned name outlasts it.
        bowl.UpdateName();
        Assert.Equal("Golden Bowl", bowl.name);
    }

    [Fact]
    public void ThePlannedHomeIsKeptFromCitizensForThePlayer()
    {
        // Each Generate starts a new city, so both modes are checked in a single test.
        foreach (var mode in new[] { "own", "buy" })
        {
            Host.Generate(Host.Plan($$"""
                "population": 0.5, "tiles": [{ "row": 2, "col": 1, "building": "Tenement" }],
                "home": { "row": 2, "col": 1, "number": 2, "mode": "{{mode}}" }
                """));
            var homes = Host.Tile(2, 1).building.addresses.Where(a => a.residence != null).Select(a => a.residence).ToList();
            var home = homes.Single(h => h.residenceNumber == 2);
            Assert.Empty(home.inhabitants);
            Assert.All(homes.Where(h => h != home), h => Assert.Single(h.inhabitants));
            Assert.True(home.preset.forCitizens);
            // After 0.1 s of play, the home is the player's only in "own" mode. In "buy" mode it
            // is only kept empty.
            Engine.Play(0.1f);
            Assert.Equal(mode == "own", Player.Instance.home == home);
        }
    }

    [Fact]
    public void AHomeThatIsNotThereIsNamedAndTheCityLeftToTheGame()
    {
        // R0 C0 holds no home. The plan's home is refused, and every citizen still gets a home
        // from the game.
        var log = Host.Generate(Host.Plan("\"population\": 0.5, \"home\": { \"row\": 0, \"col\": 0, \"number\": 1, \"mode\": \"own\" }"));
        Assert.Contains("Home: no home 1 at R0 C0; the city's homes are left to the game", log);
        Assert.DoesNotContain("kept for the player", log);
        Assert.All(CityData.Instance.citizenDirectory, c => Assert.NotNull(c.home));
    }
}
