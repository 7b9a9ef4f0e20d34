/*
 * Generates small cities through Host and checks street behaviour driven by plugin settings and
 * plan themes: alleys opened into back streets, and decorations limited, banned, gated near
 * district edges or kept off high-value streets as grit. Several tests change static state (Plugin
 * setting values, StreetThemes counters and rules) and reset it in finally blocks, so later tests
 * see the defaults.
 */
using System.Linq;
using CityPlanner;
using Xunit;

public class StreetTests
{
    // Uptown (Commercial, high) west of column 3, Docks (Industrial, low) from it: the street on
    // line 3 runs along the district edge, the one on line 1 away from it
    private static readonly string Split = Host.Plan(map: string.Join(", ", Enumerable.Repeat("\".AAB.\"", 5)));

    /// <summary>
    /// The Bench ban is written in lowercase, yet the test below expects benches kept off
    /// Commercial tiles. Fountain is declared too but should be reported as unknown to the game.
    /// </summary>
    public const string Themes = """
        "themes": { "Flower Planter": { "limit": ["Commercial"] }, "Bench": { "ban": ["commercial"] },
                    "Neon Sign": { "gate": true }, "Fountain": { "gate": true } },
        "grit": ["trash heap"]
        """;

    [Fact]
    public void AlleysMostlyInTheChosenDistrictsBecomeBackStreetsUnlessThePlanHasStreets()
    {
        // The padding and the unknown district are deliberate: the test expects Docks to match
        // despite spacing and case, and Nowhere to be ignored.
        Plugin.OpenAlleysIn.Value = " docks ,Nowhere";
        try
        {
            var log = Host.Generate(Host.Plan());
            Assert.Contains("Opened 2 alleys into back streets", log);
            Assert.Equal(new[] { "Alley 3", "Alley A" }, CityData.Instance.streetDirectory.Where(s => s.isBackstreet).Select(s => s.name));
            Assert.All(CityData.Instance.streetDirectory.Where(s => s.isBackstreet), s => Assert.False(s.isAlley));

            // A plan that defines its own streets must suppress alley opening entirely, even with
            // the setting still on.
            log = Host.Generate(Host.Plan("\"streets\": [{ \"row\": 1, \"col\": 1, \"vertical\": true }]"));
            Assert.DoesNotContain("Opened", log);
            Assert.DoesNotContain(CityData.Instance.streetDirectory, s => s.isBackstreet);
        }
        finally { Plugin.OpenAlleysIn.Value = ""; }
    }

    [Fact]
    public void StreetDecorationsFollowThePlansThemesWhileTheCityIsBuilt()
    {
        var log = Host.Generate(Host.Plan(Themes));
        Assert.Contains("the game has no decoration called 'Fountain'", log);
        // Four themes are declared, but Fountain is dropped as unknown, so three remain. The
        // single grit entry is matched to Trash Heap despite its lowercase spelling.
        Assert.Contains("Street themes: 3 themed decorations, 1 grit decorations", log);
        var placed = CityData.Instance.streetDirectory.SelectMany(s => s.rooms[0].furniture)
            .Select(f => (f.cluster.name, f.anchorNode.tile.cityTile)).ToList();
        Assert.Contains(placed, p => p.name == "Flower Planter");
        Assert.All(placed.Where(p => p.name == "Flower Planter"), p => Assert.Equal("Commercial", p.cityTile.district.preset.name));
        Assert.Contains(placed, p => p.name == "Bench");
        Assert.All(placed.Where(p => p.name == "Bench"), p => Assert.NotEqual("Commercial", p.cityTile.district.preset.name));
        Assert.All(placed.Where(p => p.name == "Trash Heap"), p => Assert.True(p.cityTile.landValue < BuildingPreset.LandValue.high));
        // The stock themes are back once the city is built.
        Assert.False(StreetThemes.Prepared);
        Assert.Empty(StreetThemes.Rules);
    }

    // Asks the game where the decoration goes on the street, under the given rule or grit
    private static bool Placed(string street, string cluster, StreetThemes.Rule rule = null)
    {
        var decoration = Toolbox.Instance.allFurnitureClusters.First(c => c.name == cluster);
        // Clearing first leaves only the given rule or grit entry active. Setting Prepared makes
        // the placement lookup apply it without going through a plan.
        StreetThemes.Restore();
        if (rule != null) StreetThemes.Rules[decoration.Pointer] = rule;
        else StreetThemes.Grit.Add(decoration.Pointer);
        StreetThemes.Prepared = true;
        // The finally block restores the stock themes, so an assertion failure cannot leak this
        // rule into later generation.
        try { return GenerationController.Instance.GetBestFurnitureClusterLocation(Host.Street(street).rooms[0], decoration) != null; }
        finally { StreetThemes.Restore(); }
    }

    [Fact]
    public void ALimitKeepsADecorationToItsDistrictTypesAndABanOutOfThem()
    {
        Host.Generate(Split);
        var limit = new StreetThemes.Rule { Limit = new() { "Commercial" } };
        var ban = new StreetThemes.Rule { Ban = new() { "Commercial" } };
        // Reset here so the count reflects only the four placements below, of which exactly two
        // succeed.
        StreetThemes.Placed = 0;
        Assert.Equal((true, false), (Placed("Alley 1", "Bench", limit), Placed("Avenue 4", "Bench", limit)));
        Assert.Equal((false, true), (Placed("Alley 1", "Bench", ban), Placed("Avenue 4", "Bench", ban)));
        Assert.Equal(2, StreetThemes.Placed);
    }

    [Fact]
    public void AGatedDecorationSettlesOnlyNearADistrictEdge()
    {
        Host.Generate(Split);
        var gate = new StreetThemes.Rule { Gate = true };
        Assert.Equal((true, false), (Placed("Alley 3", "Neon Sign", gate), Placed("Alley 1", "Neon Sign", gate)));
        // A reach of zero leaves even the street on the district edge outside the gate.
        Plugin.EdgeGateReach.Value = 0;
        try { Assert.False(Placed("Alley 3", "Neon Sign", gate)); }
        finally { Plugin.EdgeGateReach.Value = 2; }
        // With gates switched off, the gate rule no longer blocks the street away from the edge.
        Plugin.EdgeGates.Value = false;
        try { Assert.True(Placed("Alley 1", "Neon Sign", gate)); }
        finally { Plugin.EdgeGates.Value = true; }
    }

    [Fact]
    public void GritStaysOffStreetsAtOrAboveTheThreshold()
    {
        Host.Generate(Split);
        // Only the refusal on high-value Alley 1 should be counted, not the allowed placement on
        // Avenue 4.
        StreetThemes.Refused = 0;
        // Alley 1 lies in Uptown (high), Avenue 4 in the Docks (low).
        Assert.Equal((false, true), (Placed("Alley 1", "Trash Heap"), Placed("Avenue 4", "Trash Heap")));
        Assert.Equal(1, StreetThemes.Refused);
    }
}
