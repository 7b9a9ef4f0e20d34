using System.Linq;
using CityPlanner;
using Xunit;

public class BusinessTests
{
    private const string Shops = """
        "tiles": [{ "row": 2, "col": 1, "building": "Tenement", "businesses": ["Pawn Shop", "Noodle Bar", "Casino"], "name": "Harbour House",
                    "units": [{ "kind": "Noodle Bar", "name": "Golden Bowl" }, { "kind": "Den", "name": "The Cellar" }, { "kind": "Office", "name": "Nobody" }] },
                  { "row": 3, "col": 1, "building": "Tenement", "businesses": ["Pawn Shop"] }],
        "streets": [{ "row": 2, "col": 2, "vertical": true, "name": "Dock Road" }, { "row": 3, "col": 2, "vertical": true, "name": "Quay Lane" }]
        """;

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
    public void PlannedNamesGoOnAndStayAfterTheGameRenames()
    {
        var log = Host.Generate(Host.Plan(Shops));
        var building = Host.Tile(2, 1).building;
        Assert.Equal("Harbour House", building.playerEditedBuildingName);
        // Both gaps lie on the same street: the last name wins.
        Assert.Equal("Quay Lane", Host.Street("Alley 3").playerEditedStreetName);
        Assert.Contains("Names: 1 buildings and 1 streets named", log);
        var bowl = Unit(building, "Noodle Bar").company;
        var cellar = Unit(building, "Speakeasy").company;
        Assert.Equal(("Golden Bowl", "The Cellar"), (bowl.name, cellar.name));
        Assert.Contains("none to name for Office 'Nobody' at R2 C1", log);
        bowl.UpdateName();
        Assert.Equal("Golden Bowl", bowl.name);
    }

    [Fact]
    public void ThePlannedHomeIsKeptFromCitizensForThePlayer()
    {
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
            Engine.Play(0.1f);
            Assert.Equal(mode == "own", Player.Instance.home == home);
        }
    }
}
