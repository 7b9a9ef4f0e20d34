// Stand-in for the game's controllers: the main menu, the city's generation in load states, the
// picking of materials, decorations and homes, and the player. Each does the game's part in its
// plainest working form; a city's own controllers are made anew by GenerateNewCity.
using System;
using System.Linq;
using Il2CppSystem.Collections.Generic;
using TMPro;
using UnityEngine;

public class HighlanderSingleton<T>
{
    public static T Instance { get; internal set; }
}

public class CityBoundaryAndTiles : HighlanderSingleton<CityBoundaryAndTiles>
{
    public Dictionary<Vector2Int, CityTile> cityTiles = new();
}

public class CityDistricts : HighlanderSingleton<CityDistricts>
{
    public List<DistrictController> districtDirectory = new();
    public GameObject districtPrefab = Prefab<DistrictController>("District");
    internal int lastID;

    internal static GameObject Prefab<T>(string name) where T : Component
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<T>();
        return prefab;
    }
}

public class CityBlocks : HighlanderSingleton<CityBlocks>
{
    public List<BlockController> blocksDirectory = new();
}

public class CityBuildings : HighlanderSingleton<CityBuildings>
{
    public GameObject buildingPrefab = CityDistricts.Prefab<NewBuilding>("Building");
}

public class CityData
{
    public static CityData Instance { get; internal set; }
    public Vector2Int citySize;
    public float populationMultiplier = 1f;
    public List<Citizen> citizenDirectory = new();
    public List<StreetController> streetDirectory = new();
    public List<NewAddress> addressDirectory = new();
    public List<NewBuilding> buildingDirectory = new();
    public Dictionary<AddressPreset, List<NewAddress>> addressTypeReference = new();
}

public class PathFinder
{
    public static PathFinder Instance { get; internal set; }
    // One node for each ground tile
    public Dictionary<Vector3Int, NewNode> nodeMap = new();
}

public class CityControls
{
    public enum Size { Small, Medium, Large }

    public class CitySize
    {
        public Size size;
        public Vector2 v2;
    }

    public static CityControls Instance { get; } = new();
    public List<CitySize> citySizes = new();
    public int tileMultiplier = 4;
    public float basementWaterLevel = -1.5f;
    public Transform basementWaterTransform = new GameObject("Basement water").transform;

    private CityControls()
    {
        foreach (var (size, side) in new[] { (Size.Small, 6), (Size.Medium, 8), (Size.Large, 10) })
            citySizes.Add(new CitySize { size = size, v2 = new Vector2(side, side) });
    }
}

public class RestartSafeController
{
    public static RestartSafeController Instance { get; } = new();
    public string cityName = "New City";
    public int cityX, cityY;
}

public class MainMenuController
{
    public class DropdownController
    {
        public TMP_Dropdown dropdown = new();
    }

    public static MainMenuController Instance { get; } = new();
    public DropdownController citySizeDropdown = new();

    // One option for each size in the list
    public void LoadDropdownContent()
    {
        var dropdown = citySizeDropdown.dropdown;
        dropdown.options.Clear();
        foreach (var size in CityControls.Instance.citySizes)
            dropdown.options.Add(new TMP_Dropdown.OptionData($"{size.size} ({size.v2.x - 2} × {size.v2.y - 2} blocks)"));
        dropdown.RefreshShownValue();
    }
}

public class Game
{
    public static Game Instance { get; } = new();
    public bool allowEchelons = true;
}

public class SessionData
{
    public static SessionData Instance { get; } = new();
    public bool startedGame, isFloorEdit;
}

public class PrefabControls
{
    public static PrefabControls Instance { get; } = new();
    public GameObject cityContainer = new("City");
}

public class InteriorCreator
{
    public static InteriorCreator Instance { get; } = new();
    public bool threadedInteriorCreationActive;
}

public class AssetLoader
{
    public static AssetLoader Instance { get; } = new();

    public List<BuildingPreset> GetAllBuildingPresets() => Catalogue.Buildings;
}

public class Toolbox
{
    // The colours and grime of one surface
    public class MaterialKey
    {
        public Color mainColour, colour1, colour2, colour3;
        public float grubiness;
    }

    public static Toolbox Instance { get; } = new();
    public List<DistrictPreset> allDistricts = Catalogue.Districts;
    public List<AddressPreset> allAddressPresets = Catalogue.Businesses;
    public List<MaterialGroupPreset> allMaterialGroups = Catalogue.Materials;
    public List<DesignStylePreset> allDesignStyles = Catalogue.Styles;
    public List<FurnitureCluster> allFurnitureClusters = Catalogue.Clusters;

    public Vector2 GetCitySizeFromValue(int value) => CityControls.Instance.citySizes[value].v2;

    public float GetNormalizedLandValue(NewBuilding building) => (int)building.cityTile.landValue / 4f;

    // An address has its own value; any other location the value of the tile under its first node.
    // The flag asks for a fresh value, and nothing here is cached.
    public float GetNormalizedLandValue(NewGameLocation location, bool forceUpdate)
    {
        if (location.thisAsAddress != null) return location.thisAsAddress.normalizedLandValue;
        var tile = location.nodes.Count > 0 ? location.nodes[0].tile?.cityTile : null;
        return tile == null ? 0.5f : (int)tile.landValue / 4f;
    }

    // One of the materials of the type in the style, picked by the key, the room class and the land
    // value; the key moves on, so the next pick with it differs
    public MaterialGroupPreset SelectMaterial(RoomClassPreset roomClass, float landValue, DesignStylePreset designStyle,
        MaterialGroupPreset.MaterialType type, ref string randomKey)
    {
        var options = allMaterialGroups.Where(m => m.materialType == type && m.designStyles.Contains(designStyle)).ToList();
        if (options.Count == 0) return null;
        var seed = (randomKey + roomClass?.name).Aggregate(0, (hash, c) => unchecked(hash * 31 + c)) & int.MaxValue;
        randomKey += type;
        return options[(seed + (int)(landValue * 4)) % options.Count];
    }
}

public class MaterialsController
{
    public static MaterialsController Instance { get; } = new();

    // Colours from the variation and the scheme; grime, where it is used, by land value
    public Toolbox.MaterialKey GenerateMaterialKey(MaterialGroupPreset.MaterialVariation variation, ColourSchemePreset colourScheme,
        NewRoom room, bool useGrubiness, NewBuilding building)
    {
        var key = new Toolbox.MaterialKey { mainColour = variation?.colour ?? new Color(1, 1, 1) };
        if (colourScheme != null)
        {
            key.colour1 = colourScheme.primary;
            key.colour2 = colourScheme.secondary;
            key.colour3 = colourScheme.accent;
        }
        if (useGrubiness) key.grubiness = 0.6f - 0.1f * (building?.cityTile == null ? 2 : (int)building.cityTile.landValue);
        return key;
    }
}

public class GenerationController
{
    public static GenerationController Instance { get; } = new();

    // A decoration goes outdoors or in, anchored at its own stretch of the room, so that the
    // decorations of one room spread along it
    public FurnitureClusterLocation GetBestFurnitureClusterLocation(NewRoom room, FurnitureCluster cluster)
    {
        var clusters = Toolbox.Instance.allFurnitureClusters;
        if (cluster.outdoor != room.gameLocation.isOutside || room.nodes.Count == 0) return null;
        var stretch = (2 * clusters.IndexOf(cluster) + 1) * room.nodes.Count / (2 * clusters.Count);
        return new FurnitureClusterLocation { cluster = cluster, room = room, anchorNode = room.nodes[stretch] };
    }
}

public class CitizenCreator
{
    public static CitizenCreator Instance { get; } = new();

    // Citizens by the multiplier, one for each home, each moving into the first free home its
    // preset lets citizens take
    public void Populate()
    {
        var city = CityData.Instance;
        var homes = city.addressDirectory.Where(a => a.residence != null).Select(a => a.residence).ToList();
        var count = Mathf.RoundToInt(homes.Count * city.populationMultiplier);
        for (var i = 0; i < count; i++)
        {
            var citizen = new Citizen { name = $"Citizen {i + 1}" };
            citizen.home = homes.FirstOrDefault(h => h.preset.forCitizens && h.inhabitants.Count == 0);
            citizen.home?.inhabitants.Add(citizen);
            city.citizenDirectory.Add(citizen);
        }
    }
}

public class Player
{
    public static Player Instance { get; } = new();
    public ResidenceController home;

    public void SetResidence(ResidenceController newHome) => home = newHome;

    // The player's own frame; the stand-in has nothing of its own to do in it
    public void Update()
    {
    }
}

public class CityConstructor
{
    public enum LoadState { Districts, Buildings, Businesses, CleanUp, Beautification, Homes, FinishHomes, OtherScenery, ReadOrbaat, RemovingDuplicateHomes }

    public static CityConstructor Instance { get; } = new();
    // From GenerateNewCity until the last load state has run
    public bool generating;
    public LoadState loadState;
    public bool loadingOperationActive;

    // Lays out the grid for the size RestartSafeController holds: city tiles of tileMultiplier
    // ground tiles a side, a node for each ground tile, a street along each line between cells
    // (the lines inside a block of 2 x 2 cells are alleys), stock districts in three bands of
    // columns, and blocks
    public void GenerateNewCity()
    {
        var size = RestartSafeController.Instance;
        int w = size.cityX, h = size.cityY, step = CityControls.Instance.tileMultiplier;
        var city = CityData.Instance = new CityData { citySize = new Vector2Int(w, h) };
        var nodes = (PathFinder.Instance = new PathFinder()).nodeMap;
        var tiles = HighlanderSingleton<CityBoundaryAndTiles>.Instance = new CityBoundaryAndTiles();
        var districts = HighlanderSingleton<CityDistricts>.Instance = new CityDistricts();
        var blocks = HighlanderSingleton<CityBlocks>.Instance = new CityBlocks();
        HighlanderSingleton<CityBuildings>.Instance = new CityBuildings();
        SessionData.Instance.startedGame = false;

        var stock = new DistrictController[3];
        for (var i = 0; i < stock.Length; i++)
        {
            stock[i] = UnityEngine.Object.Instantiate(districts.districtPrefab, PrefabControls.Instance.cityContainer.transform).GetComponent<DistrictController>();
            stock[i].Setup(Toolbox.Instance.allDistricts[i % Toolbox.Instance.allDistricts.Count]);
        }
        var blockAt = new System.Collections.Generic.Dictionary<(int, int), BlockController>();
        for (var x = 0; x < w; x++)
        for (var y = 0; y < h; y++)
        {
            var tile = new GameObject($"City tile {x},{y}").AddComponent<CityTile>();
            tile.cityCoord = new Vector2Int(x, y);
            tiles.cityTiles[tile.cityCoord] = tile;
            stock[x * stock.Length / w].AddCityTile(tile);
            if (!blockAt.TryGetValue((x / 2, y / 2), out var block)) blocks.blocksDirectory.Add(blockAt[(x / 2, y / 2)] = block = new BlockController());
            block.cityTiles.Add(tile);
            tile.block = block;
            for (var gx = x * step; gx < (x + 1) * step; gx++)
            for (var gy = y * step; gy < (y + 1) * step; gy++)
            {
                var coord = new Vector3Int(gx, gy, 0);
                nodes[coord] = new NewNode { nodeCoord = coord, tile = new NewTile { globalTileCoord = coord, cityTile = tile } };
            }
        }
        for (var x = 0; x < w - 1; x++) AddStreet(city, nodes, true, x, h * step, step);
        for (var y = 0; y < h - 1; y++) AddStreet(city, nodes, false, y, w * step, step);

        loadState = LoadState.Districts;
        loadingOperationActive = false;
        generating = true;
    }

    // The street on line i holds the boundary tiles of the cells on both sides of it
    private static void AddStreet(CityData city, Dictionary<Vector3Int, NewNode> nodes, bool vertical, int i, int length, int step)
    {
        var alley = i % 2 == 0;
        var name = (alley ? "Alley " : vertical ? "Avenue " : "Street ") + (vertical ? $"{i + 1}" : $"{(char)('A' + i)}");
        var street = new GameObject(name).AddComponent<StreetController>();
        street.isAlley = alley;
        street.isOutside = true;
        var room = new NewRoom { name = name, gameLocation = street };
        for (var j = 0; j < length; j++)
        foreach (var side in new[] { i * step + step - 1, (i + 1) * step })
        {
            var node = nodes[vertical ? new Vector3Int(side, j, 0) : new Vector3Int(j, side, 0)];
            node.gameLocation = street;
            street.tiles.Add(node.tile);
            street.nodes.Add(node);
            room.nodes.Add(node);
        }
        street.rooms.Add(room);
        city.streetDirectory.Add(street);
    }

    // A state's loading operation starts on one frame and ends on the next, then the next state
    // follows
    public void Update()
    {
        if (!generating) return;
        if (!loadingOperationActive)
        {
            loadingOperationActive = true;
            Load(loadState);
            return;
        }
        loadingOperationActive = false;
        if (loadState == LoadState.RemovingDuplicateHomes) generating = false;
        else loadState++;
    }

    private static void Load(LoadState state)
    {
        var city = CityData.Instance;
        switch (state)
        {
            case LoadState.Districts:
                foreach (var district in HighlanderSingleton<CityDistricts>.Instance.districtDirectory) district.UpdateName();
                break;
            case LoadState.Buildings:
                var presets = AssetLoader.Instance.GetAllBuildingPresets();
                foreach (var tile in HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles.Values)
                {
                    // The ring of cells around the city stays empty
                    var c = tile.cityCoord;
                    if (tile.building != null || c.x == 0 || c.y == 0 || c.x == city.citySize.x - 1 || c.y == city.citySize.y - 1) continue;
                    UnityEngine.Object.Instantiate(HighlanderSingleton<CityBuildings>.Instance.buildingPrefab, tile.transform)
                        .GetComponent<NewBuilding>().Setup(tile, presets[(c.x * 3 + c.y) % presets.Count], false, 0);
                }
                foreach (var building in city.buildingDirectory.ToArray()) Build(building);
                break;
            case LoadState.Businesses:
                var id = 1;
                foreach (var building in city.buildingDirectory)
                foreach (var address in building.addresses) address.id = id++;
                break;
            case LoadState.Beautification:
                foreach (var address in city.addressDirectory.ToArray())
                    if (address.preset.assignPurpose) address.AssignPurpose();
                break;
            case LoadState.Homes:
                CitizenCreator.Instance.Populate();
                break;
            case LoadState.OtherScenery:
                foreach (var room in city.streetDirectory.SelectMany(s => s.rooms).Concat(city.addressDirectory.SelectMany(a => a.rooms)))
                foreach (var cluster in Toolbox.Instance.allFurnitureClusters)
                {
                    var location = GenerationController.Instance.GetBestFurnitureClusterLocation(room, cluster);
                    if (location != null) room.furniture.Add(location);
                }
                break;
        }
    }

    // Interior, facing, materials and land values; a laser screen on each tower floor from the
    // echelon start up
    private static void Build(NewBuilding building)
    {
        building.LoadInterior();
        building.CalculateFacing();
        building.UpdateColourSchemeAndMaterials();
        foreach (var room in building.rooms) room.UpdateColourSchemeAndMaterials();
        foreach (var address in building.addresses) address.CalculateLandValue();
        if (!building.preset.buildingFeaturesEchelonFloors) return;
        foreach (var floor in building.floors.Where(f => f.floor >= building.preset.echelonFloorStart))
        {
            var screenSwitch = new GameObject("Laser screen switch").AddComponent<InteractableController>();
            screenSwitch.interactable = new Interactable { node = building.addresses.First(a => a.floor == floor).nodes[0] };
            new GameObject("Laser screen").AddComponent<EchelonsLaserScreenController>().Setup(screenSwitch);
        }
    }
}
