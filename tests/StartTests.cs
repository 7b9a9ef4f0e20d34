/*
 * Tests plugin start-up and plan reading. Loading writes the config defaults, reads the plan and
 * applies every Harmony patch. A missing or broken plan leaves the city entirely to the game.
 * Plan.Read turns rows counted from the top into tile keys and finds the nearest district for
 * tiles that have none.
 */
using System.IO;
using System.Linq;
using CityPlanner;
using HarmonyLib;
using Xunit;

public class StartTests
{
    [Fact]
    public void LoadBindsTheConfigReadsThePlanAndAppliesEveryPatch()
    {
        Assert.Contains("Plan read from", Host.LoadLog);
        Assert.Contains("CityPlanner loaded, planning 5x5 cities", Host.LoadLog);
        var config = File.ReadAllText(Host.ConfigFile);
        // Defaults written to the config file. KeepSizes is written with an empty value.
        foreach (var entry in new[] { "LogPerformance = False", "HomeWealth = True", "EdgeGateReach = 2", "GritFreeFrom = high", "KeepSizes = " })
            Assert.Contains(entry, config);

        // Every patch class of the assembly has its patch on its target method.
        var patches = typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0).ToList();
        Assert.Equal(20, patches.Count);
        foreach (var patch in patches)
        {
            var target = HarmonyMethodExtensions.GetMergedFromType(patch);
            var method = AccessTools.Method(target.declaringType, target.methodName, target.argumentTypes);
            var info = Harmony.GetPatchInfo(method);
            Assert.Contains(info.Prefixes.Concat(info.Postfixes).Concat(info.Finalizers), p => p.PatchMethod.DeclaringType == patch);
        }
    }

    [Fact]
    public void APlanThatIsMissingOrDoesNotReadLeavesTheCityToTheGame()
    {
        // With no plan the game uses its own "Small" size, 6x6. The truncated JSON gives the same
        // result and keeps the game's 3 districts.
        var log = Host.Generate(null, "Small");
        Assert.Contains("No plan at", log);
        Assert.Null(Plugin.Plan);

        log = Host.Generate("{ \"width\": 5, ", "Small");
        Assert.Contains("doesn't read", log);
        Assert.Contains(Path.Combine("CityPlanner", "plan.json"), log);
        Assert.Contains("Generating Testville at 6x6\n", log.Replace("\r", ""));
        Assert.DoesNotContain("Districts applied", log);
        Assert.Equal(3, HighlanderSingleton<CityDistricts>.Instance.districtDirectory.Count);
    }

    [Fact]
    public void ThePlanReadsRowsFromTheTopAndFindsTheNearestDistrict()
    {
        var plan = CityPlanner.Plan.Read(Host.Plan("""
            "tiles": [{ "row": 1, "col": 3, "building": "Tower", "facing": "WEST", "businesses": ["Diner"], "name": "Top",
                        "units": [{ "kind": "Office", "name": "A" }, { "kind": "Office", "name": "B" }] }],
            "streets": [{ "row": 1, "col": 3, "vertical": false, "name": "High Street" }, { "row": 2, "col": 1, "vertical": true }],
            "home": { "row": 3, "col": 2, "number": 4, "mode": "Buy" }
            """));
        // Each tile is keyed as (x, y) with y counted from the bottom. In the 5x5 plan, row 1, col
        // 3 is (3, 3). "WEST" and "Buy" match regardless of case.
        Assert.Equal(25, plan.Tiles.Count);
        Assert.Equal('B', plan.Tiles[(3, 3)].District.Key);
        Assert.Equal(NewBuilding.Direction.west, plan.Tiles[(3, 3)].Facing);
        Assert.Equal("Top", plan.BuildingNames[(3, 3)]);
        Assert.Equal(new[] { ("Office", "A"), ("Office", "B") }, plan.UnitNames[(3, 3)]);
        Assert.Equal("High Street", plan.StreetNames[new Gap(false, 3, 3)]);
        // A street with no name still counts as planned.
        Assert.Equal(2, plan.Streets.Count);
        Assert.Equal((new PlannedHome(3, 2, 4), Home.Mode.Buy), (plan.PlayerHome, plan.HomeMode));
        // The ring has no district: its nearest is the closest district cell, a tie to the top row.
        Assert.Same(plan.Tiles[(1, 3)], plan.Nearest(0, 3));
        Assert.Same(plan.Tiles[(3, 3)], plan.Nearest(4, 4));
        Assert.Same(plan.Tiles[(2, 2)], plan.Nearest(2, 2));
        // The four corners of the 3x3 map tie for the centre. The top-left corner, row 0 (so y 2),
        // wins.
        var corners = CityPlanner.Plan.Read("""{ "width": 3, "height": 3, "districts": { "A": { "type": "Residential" } }, "map": ["A.A", "...", "A.A"] }""");
        Assert.Same(corners.Tiles[(0, 2)], corners.Nearest(1, 1));
    }
}
