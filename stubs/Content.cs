// Stand-in for the game's content: its preset types and a small fixed catalogue, as the game ships
// its own. A plan names these presets (the README lists them). A blueprint is the JSON array of a
// floor's units, each with its layout's name and its size in nodes; the catalogue writes them
// shorter, a line each.
using System.Linq;
using System.Text.Json;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class DistrictPreset : ScriptableObject
{
}

public class RoomClassPreset : ScriptableObject
{
}

public class RoomConfiguration : ScriptableObject
{
    public enum DecorSetting { ownDecor, buildingDecor }

    public RoomClassPreset roomClass;
    public DecorSetting decorSetting;
}

public class ResidencePreset : ScriptableObject
{
    // Whether citizens may move into a home of this preset
    public bool forCitizens = true;
}

public class LayoutConfiguration : ScriptableObject
{
    public bool assignPurpose;
    public List<RoomConfiguration> roomConfig = new();
    // Set for homes
    public ResidencePreset residence;
}

public class BuildingPreset : ScriptableObject
{
    public enum LandValue { veryLow, low, medium, high, veryHigh }

    public enum Density { low, medium, high, veryHigh }

    public class InteriorFloorSetting
    {
        public int floors = 1;
        public List<TextAsset> blueprints = new();
    }

    public List<InteriorFloorSetting> floorLayouts = new();
    public List<InteriorFloorSetting> basementLayouts = new();
    public LayoutConfiguration lobbyPreset;
    public bool buildingFeaturesEchelonFloors;
    public int echelonFloorStart;
    public bool overrideGrubiness;
}

public class CompanyPreset : ScriptableObject
{
    public bool isSelfEmployed;
}

// A business
public class AddressPreset : ScriptableObject
{
    public List<LayoutConfiguration> compatible = new();
    public bool disableThis;
    public Vector2 minMaxFloors = new(-10, 100);
    public List<BuildingPreset> limitToBuildings = new();
    public bool hardSizeLimits;
    public int fitsUnitSizeMin, fitsUnitSizeMax = 1000;
    public int maxInstances = 1000;
    public float minimumLandValue, maximumLandValue = 1f;
    public CompanyPreset companyPreset;
}

public class DesignStylePreset : ScriptableObject
{
}

public class ColourSchemePreset : ScriptableObject
{
    public Color primary, secondary, accent;
}

public class MaterialGroupPreset : ScriptableObject
{
    public enum MaterialType { floor, walls, ceiling }

    public class MaterialVariation
    {
        public Color colour;
    }

    public MaterialType materialType;
    public List<MaterialVariation> variations = new();
    // The styles it is picked in
    public List<DesignStylePreset> designStyles = new();
}

// A decoration
public class FurnitureCluster : ScriptableObject
{
    // Placed on streets, else in rooms
    public bool outdoor;
}

// The catalogue the game ships
internal static class Catalogue
{
    internal static readonly List<DistrictPreset> Districts = new();
    internal static readonly List<LayoutConfiguration> Layouts = new();
    internal static readonly List<BuildingPreset> Buildings = new();
    internal static readonly List<AddressPreset> Businesses = new();
    internal static readonly List<DesignStylePreset> Styles = new();
    internal static readonly List<ColourSchemePreset> Schemes = new();
    internal static readonly List<MaterialGroupPreset> Materials = new();
    internal static readonly List<FurnitureCluster> Clusters = new();

    static Catalogue()
    {
        foreach (var name in new[] { "Residential", "Commercial", "Industrial" })
            Districts.Add(new DistrictPreset { name = name });

        var home = new ResidencePreset { name = "Apartment" };
        // Layout, room class, whether the game assigns its purpose, whether its room takes the
        // building's decor
        foreach (var (name, room, purpose, buildingDecor) in new[] {
            ("Lobby", "lobby", false, true), ("Flat", "home", false, false), ("Office", "office", true, true),
            ("OfficeHighrise", "office", true, true), ("IndustrialOffice", "workshop", true, false),
            ("Eatery", "eatery", true, false), ("Retail", "shop", true, false), ("Den", "den", true, false) })
        {
            var layout = new LayoutConfiguration { name = name, assignPurpose = purpose, residence = name == "Flat" ? home : null };
            layout.roomConfig.Add(new RoomConfiguration {
                name = name, roomClass = new RoomClassPreset { name = room },
                decorSetting = buildingDecor ? RoomConfiguration.DecorSetting.buildingDecor : RoomConfiguration.DecorSetting.ownDecor });
            Layouts.Add(layout);
        }

        Buildings.Add(Building("Tenement", 0, "Den 10", (1, "Lobby 6\nRetail 10\nEatery 12", "Lobby 6\nFlat 14\nRetail 8"), (3, "Flat 16\nFlat 14", "Flat 12\nFlat 12\nDen 8")));
        Buildings.Add(Building("Office Block", 0, null, (1, "Lobby 8\nEatery 14", null), (3, "Office 20\nOffice 16", "Office 36")));
        Buildings.Add(Building("Tower", 4, null, (1, "Lobby 10\nRetail 12", null), (3, "OfficeHighrise 24\nOfficeHighrise 20", null), (2, "Flat 30\nFlat 26", null)));
        Buildings.Add(Building("Factory", 0, "Den 12", (1, "Lobby 4\nIndustrialOffice 16", null), (1, "IndustrialOffice 24", "IndustrialOffice 12\nDen 10")));

        Business("Diner", 0, 0, 10, 20, 1000, "Eatery");
        Business("Noodle Bar", -1, 3, 0, 1000, 2, "Eatery");
        Business("Corner Shop", 0, 0, 0, 1000, 1000, "Retail");
        Business("Pawn Shop", 0, 0, 0, 1000, 1, "Retail");
        Business("Law Firm", 1, 20, 0, 1000, 1000, "Office", "OfficeHighrise");
        Business("Shipping Agent", 0, 20, 0, 1000, 1000, "Office", "IndustrialOffice");
        Business("Machine Shop", 0, 5, 0, 1000, 1000, "IndustrialOffice").limitToBuildings.Add(Buildings.First(b => b.name == "Factory"));
        Business("Speakeasy", -2, 0, 0, 1000, 1000, "Den");
        Business("Fixer", -2, 5, 0, 1000, 1000, "Den").companyPreset.isSelfEmployed = true;

        var modern = new DesignStylePreset { name = "Modern" };
        var classic = new DesignStylePreset { name = "Classic" };
        Styles.Add(modern);
        Styles.Add(classic);
        Schemes.Add(new ColourSchemePreset { name = "Dockside", primary = new Color(0.2f, 0.3f, 0.5f), secondary = new Color(0.8f, 0.8f, 0.7f), accent = new Color(0.9f, 0.5f, 0.1f) });
        Schemes.Add(new ColourSchemePreset { name = "Sandstone", primary = new Color(0.8f, 0.6f, 0.4f), secondary = new Color(0.4f, 0.3f, 0.2f), accent = new Color(0.2f, 0.5f, 0.3f) });
        Material("Oak Boards", MaterialGroupPreset.MaterialType.floor, 3, classic);
        Material("Terrazzo", MaterialGroupPreset.MaterialType.floor, 2, modern);
        Material("Concrete", MaterialGroupPreset.MaterialType.floor, 2, modern, classic);
        Material("Plaster", MaterialGroupPreset.MaterialType.walls, 4, modern, classic);
        Material("Brick", MaterialGroupPreset.MaterialType.walls, 3, classic);
        Material("Glass Panel", MaterialGroupPreset.MaterialType.walls, 2, modern);
        Material("Plain Ceiling", MaterialGroupPreset.MaterialType.ceiling, 2, modern, classic);
        Material("Tin Ceiling", MaterialGroupPreset.MaterialType.ceiling, 2, classic);

        foreach (var name in new[] { "Lamp Post", "Bench", "Neon Sign", "Flower Planter", "Trash Heap" })
            Clusters.Add(new FurnitureCluster { name = name, outdoor = true });
        Clusters.Add(new FurnitureCluster { name = "Potted Plant" });
    }

    internal static LayoutConfiguration Layout(string name) => Layouts.First(l => l.name == name);

    // Each floor setting: how many floors it covers, and one or two blueprints
    private static BuildingPreset Building(string name, int echelonFloorStart, string basement, params (int Floors, string Plan, string Other)[] floors)
    {
        BuildingPreset.InteriorFloorSetting Setting(int count, params string[] plans)
        {
            var setting = new BuildingPreset.InteriorFloorSetting { floors = count };
            foreach (var plan in plans.Where(p => p != null)) setting.blueprints.Add(new TextAsset(JsonSerializer.Serialize(plan.Split('\n').Select(unit => unit.Split(' '))
                .Select(unit => new { layout = unit[0], size = int.Parse(unit[1]) }))) { name = name + " floor plan" });
            return setting;
        }

        var preset = new BuildingPreset {
            name = name, lobbyPreset = Layout("Lobby"),
            buildingFeaturesEchelonFloors = echelonFloorStart > 0, echelonFloorStart = echelonFloorStart };
        foreach (var (count, plan, other) in floors) preset.floorLayouts.Add(Setting(count, plan, other));
        if (basement != null) preset.basementLayouts.Add(Setting(1, basement));
        return preset;
    }

    private static AddressPreset Business(string name, int minFloor, int maxFloor, int minSize, int maxSize, int maxInstances, params string[] layouts)
    {
        var preset = new AddressPreset {
            name = name, minMaxFloors = new Vector2(minFloor, maxFloor), hardSizeLimits = minSize > 0,
            fitsUnitSizeMin = minSize, fitsUnitSizeMax = maxSize, maxInstances = maxInstances,
            companyPreset = new CompanyPreset { name = name } };
        foreach (var layout in layouts) preset.compatible.Add(Layout(layout));
        Businesses.Add(preset);
        return preset;
    }

    private static void Material(string name, MaterialGroupPreset.MaterialType type, int variations, params DesignStylePreset[] styles)
    {
        var group = new MaterialGroupPreset { name = name, materialType = type };
        for (var i = 0; i < variations; i++)
            group.variations.Add(new MaterialGroupPreset.MaterialVariation { colour = new Color(0.3f + 0.15f * i, 0.3f, 0.25f + 0.1f * i) });
        foreach (var style in styles) group.designStyles.Add(style);
        Materials.Add(group);
    }
}
