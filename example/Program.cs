// Hosts the plug-in as BepInEx and the game would: loads it, opens the main menu, generates a city of
// the planned size, plays a minute, then prints what was built, the stand-in's screen.
using System;
using System.IO;
using System.Linq;
using BepInEx;

// Runs the plug-in outside the game against the stubbed engine. It points BepInEx's paths at a
// folder and loads the plug-in, which binds its config, reads its plan and applies its patches. It
// then picks the planned size in the menu, generates and plays a city, and prints what the city
// singletons hold afterwards.
var root = Path.GetFullPath(args.Length > 0 ? args[0] : "BepInEx");
// Both paths must be set before the plug-in is constructed, because BasePlugin's constructor
// builds the config file's path from Paths.ConfigPath; with no argument they land in
// BepInEx/config and BepInEx/cache under the working directory.
Paths.ConfigPath = Path.Combine(root, "config");
Paths.CachePath = Path.Combine(root, "cache");

new CityPlanner.Plugin().Load();

var options = Engine.OpenMainMenu();
Console.WriteLine("City sizes: " + string.Join(" | ", options));
// FindIndex gives -1 when no option starts with "Planned city", and Math.Max turns that into 0, so
// the first size in the list is picked instead.
var pick = Math.Max(0, Array.FindIndex(options, o => o.StartsWith("Planned city")));
Console.WriteLine("Picked: " + options[pick]);
Engine.Generate(pick, "Example City");
Engine.Play(61);

var city = CityData.Instance;
// Rows are counted from the top: in a city 8 tiles high, a tile at y 0 prints as R7 and one at y 7
// as R0.
string At(CityTile tile) => $"R{city.citySize.y - 1 - tile.cityCoord.y} C{tile.cityCoord.x}";
string Name(NewBuilding b) => b.isPlayerEditedName ? b.playerEditedBuildingName : b.name;

Console.WriteLine($"\n{RestartSafeController.Instance.cityName}, {city.citySize.x}x{city.citySize.y}, {city.citizenDirectory.Count} citizens");
Console.WriteLine("Districts:");
foreach (var district in HighlanderSingleton<CityDistricts>.Instance.districtDirectory)
    Console.WriteLine($"  {district.name} ({district.preset.name}): {district.cityTiles.Count} tiles");

Console.WriteLine("Buildings:");
foreach (var b in city.buildingDirectory)
{
    // The ?. operators print blanks where a building has no material or key. Laser screens are
    // counted only for presets with echelon floors, and null entries are skipped.
    Console.WriteLine($"  {At(b.cityTile)} {b.preset.name} \"{Name(b)}\" facing {b.facing}, "
        + $"land {b.cityTile.landValue}, density {b.cityTile.density}; {b.designStyle.name}, {b.colourScheme.name}, wood {b.wood}, "
        + $"floor {b.floorMaterial?.name}, walls {b.defaultWallMaterial?.name} (c1 {b.defaultWallKey?.colour1}), ceiling {b.ceilingMaterial?.name}, "
        + $"grime {b.floorMatKey?.grubiness:0.0}" + (b.preset.buildingFeaturesEchelonFloors ? $"; {b.laserScreens.Count(s => s != null)} laser screens" : ""));
    foreach (var a in b.addresses)
        Console.WriteLine($"    #{a.id} floor {a.floor.floor} {a.preset.name} ({a.nodes.Count})"
            + (a.company != null ? $": {a.addressPreset.name} \"{a.company.name}\"" : "")
            + (a.residence != null ? $": home {a.residence.residenceNumber}, {a.residence.inhabitants.Count} living there" : "")
            + $", land value {a.normalizedLandValue:0.00}, room {a.rooms[0].floorMaterial?.name}/{a.rooms[0].defaultWallMaterial?.name}, grime {a.rooms[0].floorMatKey?.grubiness:0.0}");
}

Console.WriteLine("Streets:");
foreach (var street in city.streetDirectory)
{
    Console.WriteLine($"  {(street.isPlayerEditedName ? street.playerEditedStreetName : street.name)}: "
        + (street.isBackstreet ? "back street" : street.isAlley ? "alley" : "street")
        + $", land value {Toolbox.Instance.GetNormalizedLandValue(street, false):0.00}, decorations: "
        + string.Join(", ", street.rooms.SelectMany(r => r.furniture).Select(f => $"{f.cluster.name} at {At(f.anchorNode.tile.cityTile)} ({f.anchorNode.tile.cityTile.district.name})")));
}
Console.WriteLine("Decorations in rooms: " + string.Join(", ", city.addressDirectory.SelectMany(a => a.rooms).SelectMany(r => r.furniture)
    .GroupBy(f => f.cluster.name).Select(g => $"{g.Count()} {g.Key}")));

// The residence check stops an address without a home from matching when the player's home is
// null.
var home = city.addressDirectory.FirstOrDefault(a => a.residence != null && a.residence == Player.Instance.home);
Console.WriteLine(home == null ? "The player has no home" :
    $"The player's home: home {home.residence.residenceNumber} of {Name(home.building)} at {At(home.building.cityTile)}, floor {home.floor.floor}, with {home.residence.inhabitants.Count} citizens");
var water = CityControls.Instance;
Console.WriteLine($"Basement water: level {water.basementWaterLevel}, {(water.basementWaterTransform.gameObject.activeSelf ? "shown" : "hidden")}");
