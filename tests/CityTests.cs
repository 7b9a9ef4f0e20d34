/*
 * Tests the city-wide effects of a generated city: planned decor on a building and its rooms,
 * basements drained by the flooding setting, and the log written in game. Each test generates from
 * a plan and then checks game objects. Config entries are shared, so any entry a test changes is
 * set back in a finally block.
 */
using System.Linq;
using CityPlanner;
using UnityEngine;
using Xunit;

public class CityTests
{
    [Fact]
    public void PlannedDecorGoesOnTheBuildingAndTheRoomsThatTakeItsDecor()
    {
        // The Replace adds district decor (a scheme and a ceiling) to the high-density district's
        // entry. The tile's own scheme "sandstone" wins and is matched as "Sandstone". The ceiling
        // is not given on the tile, so it comes from the district. The wood "5A3A22" gains its
        // "#".
        var log = Host.Generate(Host.Plan("""
            "tiles": [{ "row": 1, "col": 1, "building": "Office Block", "decor": { "style": "Modern", "scheme": "sandstone", "wood": "5A3A22",
                "floor": "Oak Boards", "walls": "Brick", "paint": { "walls-c1": "#A03020", "floor-x9": "#000000", "roof-c1": "#000000" }, "grime": 3 } }]
            """).Replace("\"density\": \"high\" }", "\"density\": \"high\", \"decor\": { \"scheme\": \"Dockside\", \"ceiling\": \"Tin Ceiling\" } }"));
        var b = Host.Tile(1, 1).building;
        Assert.Equal(("Modern", "Sandstone", "#5A3A22"), (b.designStyle.name, b.colourScheme.name, b.wood.ToString()));
        Assert.Equal(("Oak Boards", "Brick", "Tin Ceiling"), (b.floorMaterial.name, b.defaultWallMaterial.name, b.ceilingMaterial.name));
        Assert.Equal("#A03020", b.defaultWallKey.colour1.ToString());
        Assert.Contains("'floor-x9' isn't main, c1, c2 or c3", log);
        Assert.Contains("can't paint 'roof-c1 #000000'", log);
        foreach (var room in b.rooms)
        {
            var follows = room.preset.decorSetting == RoomConfiguration.DecorSetting.buildingDecor;
            Assert.Equal(follows, room.floorMaterial == b.floorMaterial && room.defaultWallMaterial == b.defaultWallMaterial);
            // A planned grime of 3 shows as a grubiness of 0.3 on every room and on the building.
            Assert.Equal(0.3f, room.floorMatKey.grubiness, 3);
        }
        Assert.Contains(b.rooms, r => r.preset.decorSetting == RoomConfiguration.DecorSetting.ownDecor);
        Assert.Equal(0.3f, b.floorMatKey.grubiness, 3);

        // Without planned grime a building's own is by its land value, low here; its rooms keep the game's.
        var docks = Host.Tile(2, 3).building;
        Assert.Equal(0.75f, docks.floorMatKey.grubiness, 3);
        Assert.Equal(0.5f, docks.rooms[0].floorMatKey.grubiness, 3);
    }

    [Fact]
    public void BasementsDrainWhenFloodingIsOffAndTheirLevelComesBack()
    {
        Host.Generate(Host.Plan());
        var controls = CityControls.Instance;
        var level = controls.basementWaterLevel;
        // With flooding off, one frame of play sets the level to -10000 and hides the water.
        // Turning flooding back on restores the saved level and shows the water again.
        Plugin.FloodedBasements.Value = false;
        try
        {
            Engine.Play(0.1f);
            Assert.Equal((-10000f, false), (controls.basementWaterLevel, controls.basementWaterTransform.gameObject.activeSelf));
        }
        finally { Plugin.FloodedBasements.Value = true; }
        Engine.Play(0.1f);
        Assert.Equal((level, true), (controls.basementWaterLevel, controls.basementWaterTransform.gameObject.activeSelf));
    }

    [Fact]
    public void InGameTheGenerationIsReportedOnceThenPerformanceEachMinute()
    {
        Plugin.LogPerformance.Value = true;
        try
        {
            // Host.Capture adds the log from 61 s of play. That is long enough for exactly one
            // performance line, since one is written each minute.
            var log = Host.Generate(Host.Plan(StreetTests.Themes)) + Host.Capture(() => Engine.Play(61));
            var lines = log.Split('\n');
            var inGame = Assert.Single(lines, l => l.Contains("In game:"));
            Assert.Contains($"city 5x5, {CityData.Instance.citizenDirectory.Count} citizens, ", inGame);
            Assert.Contains("s since generation started", inGame);
            // Both counters must be above zero, so the following text check proves the figures are
            // actually reported.
            Assert.True(StreetThemes.Refused > 0 && StreetThemes.Placed > 0);
            Assert.Contains($"{AddressWealthPatch.Count} addresses re-valued, {StreetThemes.Refused} grit decorations kept out of wealthy streets, "
                + $"{StreetThemes.Placed} themed decorations placed", inGame);
            Assert.Single(lines, l => l.Contains("Perf: avg 60 fps"));
        }
        finally { Plugin.LogPerformance.Value = false; }
    }
}
