// Stand-in for the game's city objects: tiles, nodes, districts, blocks, streets, buildings, floors,
// addresses, rooms, companies, citizens and homes, with the game's own rules in their plainest
// working form. Nothing is drawn, so a material only records what it is.
using System.Linq;
using System.Text.Json;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

// One cell of the city grid, tileMultiplier ground tiles a side
public class CityTile : MonoBehaviour
{
    public Vector2Int cityCoord;
    public DistrictController district;
    public BlockController block;
    public NewBuilding building;
    public BuildingPreset.LandValue landValue = BuildingPreset.LandValue.medium;
    public BuildingPreset.Density density = BuildingPreset.Density.medium;
}

// A ground tile
public class NewTile : UnityEngine.Object
{
    public Vector3Int globalTileCoord;
    public CityTile cityTile;
}

public class NewNode
{
    public Vector3Int nodeCoord;
    // The ground tile under a street node, null inside buildings
    public NewTile tile;
    public NewGameLocation gameLocation;
    public NewBuilding building;
}

public class BlockController
{
    public List<CityTile> cityTiles = new();
    public float averageDensity;

    public void UpdateAverageDensity() => averageDensity = cityTiles.Count == 0 ? 0 : (float)cityTiles.Average(t => (int)t.density);
}

public class DistrictController : MonoBehaviour
{
    public DistrictPreset preset;
    public int districtID;
    public List<CityTile> cityTiles = new();

    public void Setup(DistrictPreset newPreset)
    {
        var districts = HighlanderSingleton<CityDistricts>.Instance;
        preset = newPreset;
        districtID = ++districts.lastID;
        districts.districtDirectory.Add(this);
    }

    public void AddCityTile(CityTile tile)
    {
        tile.district?.cityTiles.Remove(tile);
        tile.district = this;
        cityTiles.Add(tile);
    }

    public void UpdateName() => name = $"{preset.name} {districtID}";
}

public class NewGameLocation : MonoBehaviour
{
    public List<NewNode> nodes = new();
    public List<NewRoom> rooms = new();
    public DistrictController district;
    public bool isOutside;

    public StreetController thisAsStreet => this as StreetController;
    public NewAddress thisAsAddress => this as NewAddress;
}

public class StreetController : NewGameLocation
{
    public List<NewTile> tiles = new();
    public bool isAlley, isBackstreet;
    public bool isPlayerEditedName;
    public string playerEditedStreetName;

    public void SetAsBackstreet() => isBackstreet = true;
}

public class NewFloor : UnityEngine.Object
{
    public int floor;
    public bool isEchelons;
    public NewBuilding building;
}

// A unit: a home, a business, an office or a lobby
public class NewAddress : NewGameLocation
{
    public int id;
    public NewBuilding building;
    public NewFloor floor;
    public LayoutConfiguration preset;
    public AddressPreset addressPreset;
    public Company company;
    public ResidenceController residence;
    public float normalizedLandValue;

    public void CalculateLandValue() => normalizedLandValue = building?.cityTile == null ? 0.5f : (int)building.cityTile.landValue / 4f;

    // The first enabled business that fits the layout, the floor, the building, the unit's size and
    // the city's limit takes the unit
    public void AssignPurpose()
    {
        var reference = CityData.Instance.addressTypeReference;
        foreach (var business in Toolbox.Instance.allAddressPresets)
        {
            if (business.disableThis || !business.compatible.Contains(preset)
                || (floor != null && (floor.floor < business.minMaxFloors.x || floor.floor > business.minMaxFloors.y))
                || (business.limitToBuildings.Count > 0 && !business.limitToBuildings.Contains(building.preset))
                || (business.hardSizeLimits && (nodes.Count < business.fitsUnitSizeMin || nodes.Count > business.fitsUnitSizeMax))
                || (reference.ContainsKey(business) && reference[business].Count >= business.maxInstances))
                continue;
            if (!reference.ContainsKey(business)) reference[business] = new List<NewAddress>();
            reference[business].Add(this);
            addressPreset = business;
            company = new Company { address = this, preset = business.companyPreset };
            company.UpdateName();
            return;
        }
    }
}

public class NewRoom : UnityEngine.Object
{
    public NewGameLocation gameLocation;
    public NewBuilding building;
    public NewFloor floor;
    public RoomConfiguration preset;
    public List<NewNode> nodes = new();
    public MaterialGroupPreset floorMaterial, defaultWallMaterial, ceilingMaterial;
    public Toolbox.MaterialKey floorMatKey, defaultWallKey, ceilingMatKey;
    // Decorations placed here
    public List<FurnitureClusterLocation> furniture = new();

    // A room picks its own materials in its building's style; a null key keeps the one it has
    public void UpdateColourSchemeAndMaterials()
    {
        var toolbox = Toolbox.Instance;
        var landValue = toolbox.GetNormalizedLandValue(building);
        var key = $"room {building.buildingID} {floor.floor} {building.rooms.IndexOf(this)}";
        MaterialGroupPreset Pick(MaterialGroupPreset.MaterialType type) =>
            toolbox.SelectMaterial(preset.roomClass, landValue, building.designStyle, type, ref key);
        var floorPick = Pick(MaterialGroupPreset.MaterialType.floor);
        SetFloorMaterial(floorPick, Key(floorPick), false, true);
        var wallPick = Pick(MaterialGroupPreset.MaterialType.walls);
        SetWallMaterialDefault(wallPick, Key(wallPick), false, true);
        var ceilingPick = Pick(MaterialGroupPreset.MaterialType.ceiling);
        SetCeilingMaterial(ceilingPick, Key(ceilingPick), false, true);
    }

    private Toolbox.MaterialKey Key(MaterialGroupPreset material) =>
        MaterialsController.Instance.GenerateMaterialKey(material?.variations[0], building.colourScheme, this, true, building);

    // The two flags tell a player's edit and an immediate mesh update apart, and nothing here is drawn
    public void SetFloorMaterial(MaterialGroupPreset newMaterial, Toolbox.MaterialKey newKey, bool playerEdit, bool updateNow)
    {
        floorMaterial = newMaterial;
        floorMatKey = newKey ?? floorMatKey;
    }

    public void SetWallMaterialDefault(MaterialGroupPreset newMaterial, Toolbox.MaterialKey newKey, bool playerEdit, bool updateNow)
    {
        defaultWallMaterial = newMaterial;
        defaultWallKey = newKey ?? defaultWallKey;
    }

    public void SetCeilingMaterial(MaterialGroupPreset newMaterial, Toolbox.MaterialKey newKey, bool playerEdit, bool updateNow)
    {
        ceilingMaterial = newMaterial;
        ceilingMatKey = newKey ?? ceilingMatKey;
    }
}

public class NewBuilding : MonoBehaviour
{
    public enum Direction { north, east, south, west }

    public CityTile cityTile;
    public BuildingPreset preset;
    public int buildingID;
    public Direction facing;
    public List<NewFloor> floors = new();
    public List<NewAddress> addresses = new();
    public List<NewRoom> rooms = new();
    public List<EchelonsLaserScreenController> laserScreens = new();
    public DesignStylePreset designStyle;
    public ColourSchemePreset colourScheme;
    public Color wood;
    public MaterialGroupPreset floorMaterial, defaultWallMaterial, ceilingMaterial;
    public Toolbox.MaterialKey floorMatKey, defaultWallKey, ceilingMatKey;
    public bool isPlayerEditedName;
    public string playerEditedBuildingName;

    // isStart marks the city's first buildings, which changes nothing here; an id of 0 takes the
    // next free one
    public void Setup(CityTile newTile, BuildingPreset newPreset, bool isStart, int id)
    {
        var directory = CityData.Instance.buildingDirectory;
        cityTile = newTile;
        preset = newPreset;
        buildingID = id != 0 ? id : directory.Count + 1;
        name = $"{preset.name} {buildingID}";
        newTile.building = this;
        directory.Add(this);
    }

    // Floors and units from one blueprint of each floor setting, picked by the building's id;
    // basements count down from -1
    public void LoadInterior()
    {
        var number = 0;
        foreach (var setting in preset.floorLayouts) number = AddFloors(setting, number, 1);
        number = -1;
        foreach (var setting in preset.basementLayouts) number = AddFloors(setting, number, -1);
    }

    private int AddFloors(BuildingPreset.InteriorFloorSetting setting, int number, int step)
    {
        var units = JsonDocument.Parse(setting.blueprints[buildingID % setting.blueprints.Count].text).RootElement;
        for (var i = 0; i < setting.floors; i++, number += step)
        {
            var floor = new NewFloor {
                floor = number, building = this,
                isEchelons = Game.Instance.allowEchelons && preset.buildingFeaturesEchelonFloors && number >= preset.echelonFloorStart };
            floors.Add(floor);
            foreach (var unit in units.EnumerateArray())
                AddUnit(floor, Catalogue.Layout(unit.GetProperty("layout").GetString()), unit.GetProperty("size").GetInt32());
        }
        return number;
    }

    private void AddUnit(NewFloor floor, LayoutConfiguration layout, int size)
    {
        var address = new GameObject(layout.name).AddComponent<NewAddress>();
        address.building = this;
        address.floor = floor;
        address.preset = layout;
        address.district = cityTile.district;
        var room = new NewRoom { gameLocation = address, building = this, floor = floor, preset = layout.roomConfig[0] };
        for (var i = 0; i < size; i++)
        {
            var node = new NewNode { nodeCoord = new Vector3Int(i, floor.floor, buildingID), gameLocation = address, building = this };
            address.nodes.Add(node);
            room.nodes.Add(node);
        }
        if (layout.residence != null)
            address.residence = new ResidenceController { name = layout.name, preset = layout.residence, residenceNumber = addresses.Count(a => a.residence != null) + 1 };
        address.rooms.Add(room);
        rooms.Add(room);
        addresses.Add(address);
        CityData.Instance.addressDirectory.Add(address);
    }

    // Without a plan a building faces by its place in the grid
    public void CalculateFacing() => SetFacing((Direction)((cityTile.cityCoord.x + cityTile.cityCoord.y) % 4), false);

    // The flag asks for the model to turn at once, and nothing here is drawn
    public void SetFacing(Direction newFacing, bool immediate) => facing = newFacing;

    // The building's style, colours and shared-space materials, picked by its id and land value
    public void UpdateColourSchemeAndMaterials()
    {
        var toolbox = Toolbox.Instance;
        designStyle = toolbox.allDesignStyles[buildingID % toolbox.allDesignStyles.Count];
        colourScheme = Catalogue.Schemes[buildingID % Catalogue.Schemes.Count];
        wood = new Color(0.45f, 0.3f, 0.2f);
        var roomClass = preset.lobbyPreset.roomConfig[0].roomClass;
        var landValue = toolbox.GetNormalizedLandValue(this);
        var key = "building " + buildingID;
        floorMaterial = toolbox.SelectMaterial(roomClass, landValue, designStyle, MaterialGroupPreset.MaterialType.floor, ref key);
        defaultWallMaterial = toolbox.SelectMaterial(roomClass, landValue, designStyle, MaterialGroupPreset.MaterialType.walls, ref key);
        ceilingMaterial = toolbox.SelectMaterial(roomClass, landValue, designStyle, MaterialGroupPreset.MaterialType.ceiling, ref key);
        var materials = MaterialsController.Instance;
        floorMatKey = materials.GenerateMaterialKey(floorMaterial.variations[0], colourScheme, null, true, this);
        defaultWallKey = materials.GenerateMaterialKey(defaultWallMaterial.variations[0], colourScheme, null, true, this);
        ceilingMatKey = materials.GenerateMaterialKey(ceilingMaterial.variations[0], colourScheme, null, true, this);
    }
}

public class Company
{
    public string name, shortName;
    public List<string> nameAltTags = new();
    public NewAddress address;
    public CompanyPreset preset;

    // A company is named after its business and its address's number
    public void UpdateName()
    {
        name = shortName = $"{address.addressPreset.name} {address.id}";
        nameAltTags.Clear();
        nameAltTags.Add(address.addressPreset.name);
        address.name = name;
    }
}

public class Citizen
{
    public string name;
    public ResidenceController home;
}

public class ResidenceController : UnityEngine.Object
{
    public ResidencePreset preset;
    // Counted from 1 within its building
    public int residenceNumber;
    public List<Citizen> inhabitants = new();
}

public class Interactable
{
    public NewNode node;
}

public class InteractableController : MonoBehaviour
{
    public Interactable interactable;
}

// The screen that closes an echelon floor
public class EchelonsLaserScreenController : MonoBehaviour
{
    public InteractableController controller;

    public void Setup(InteractableController newController)
    {
        controller = newController;
        newController.interactable.node.building.laserScreens.Add(this);
    }
}

public class FurnitureClusterLocation
{
    public FurnitureCluster cluster;
    public NewRoom room;
    public NewNode anchorNode;
}
