/*
 * Binds the plug-in's settings in its config file, loads the optional plan from the config folder
 * and applies every Harmony patch in the assembly. The patches read the settings and Plan through
 * the static fields here, and Active limits the plan to a city whose size equals the plan's. Load
 * must run first, since it sets Logger, which ReloadPlanFile uses.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace CityPlanner;

// The class BepInEx loads: binds the config, reads the plan and applies every patch.
[BepInPlugin(Guid, "CityPlanner", "1.0.0")]
public class Plugin : BasePlugin
{
    /// <summary>
    /// Used both as the config file's name, cityplanner.cfg in the config folder, and as the
    /// Harmony instance's id.
    /// </summary>
    public const string Guid = "cityplanner";

    internal static ManualLogSource Logger;
    // The plan in use, null without one.
    internal static Plan Plan;

    // Only a city of the plan's size is built from the plan; any other is left to the game.
    internal static bool Active => Plan != null && RestartSafeController.Instance != null
        && RestartSafeController.Instance.cityX == Plan.Width && RestartSafeController.Instance.cityY == Plan.Height;

    /// <summary>
    /// Static so that patch methods, which have no Plugin instance, can read the current values
    /// through Value.
    /// </summary>
    internal static ConfigEntry<bool> LogPerformance, HomeWealth, StreetWealth, FloodedBasements, EdgeGates;
    internal static ConfigEntry<int> EdgeGateReach;
    internal static ConfigEntry<BuildingPreset.LandValue> GritFreeFrom;
    internal static ConfigEntry<string> OpenAlleysIn, KeepSizes;

    public override void Load()
    {
        Logger = Log;
        LogPerformance = Config.Bind("Diagnostics", "LogPerformance", false,
            "Logs the generation time once in game, then a performance line every minute");
        HomeWealth = Config.Bind("Wealth", "HomeWealth", true,
            "An address's land value lies within its tile's band, higher for upper floors and bigger units");
        StreetWealth = Config.Bind("Wealth", "StreetWealth", true,
            "A location that is not an address takes the average land value of the city tiles under it");
        FloodedBasements = Config.Bind("Basements", "FloodedBasements", true,
            "Basements keep their water; off drains and hides it, and on again puts the original level back");
        EdgeGates = Config.Bind("Themes", "EdgeGates", true,
            "Gated street decorations settle only near a district edge");
        EdgeGateReach = Config.Bind("Themes", "EdgeGateReach", 2,
            "How many nodes from a district edge a gated street decoration may stand; below 1 never");
        GritFreeFrom = Config.Bind("Themes", "GritFreeFrom", BuildingPreset.LandValue.high,
            "Grit decorations stay off streets at or above this land value");
        OpenAlleysIn = Config.Bind("Streets", "OpenAlleysIn", "",
            "Planned districts, comma separated, whose alleys become back streets unless the plan has its own streets");
        KeepSizes = Config.Bind("Sizes", "KeepSizes", "",
            "City sizes kept in the menu's size list, such as 34x34, comma separated");

        // Runs before the log line below, which reports the plan's size only when Plan was read.
        ReloadPlanFile(move: false);
        // PatchAll scans this plug-in's own assembly for Harmony patch classes.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        Logger.LogInfo("CityPlanner loaded" + (Plan != null ? $", planning {Plan.Width}x{Plan.Height} cities" : ""));
    }

    // Reads CityPlanner/plan.json in BepInEx's config folder into Plan. move decides nothing in this
    // version.
    internal static void ReloadPlanFile(bool move)
    {
        var path = Path.Combine(Paths.ConfigPath, "CityPlanner", "plan.json");
        // Cleared first, so a missing or unreadable file leaves no earlier plan in use and Active
        // turns false.
        Plan = null;
        if (!File.Exists(path))
        {
            Logger.LogInfo($"No plan at {path}: cities are left to the game");
            return;
        }
        try
        {
            // Any exception from reading or parsing lands in the catch below with Plan still null.
            Plan = Plan.Read(File.ReadAllText(path));
        }
        catch (Exception e)
        {
            Logger.LogError($"The plan {path} doesn't read, so cities are left to the game: {e.Message}");
            return;
        }
        Logger.LogInfo($"Plan read from {path}: {Plan.Width}x{Plan.Height}, {Plan.Districts.Count} districts, "
            + $"{Plan.BuildingNames.Count} named buildings, {Plan.Streets.Count} streets");
        // The plan's size stays in the config for the next run.
        Sizes.Remember(Plan.Width, Plan.Height);
    }
}
