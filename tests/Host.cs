using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using CityPlanner;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Hosts the plug-in once for every test, as the example does, in a folder of its own: each test
// writes its plan, then runs the menu, the generation and play through the stand-in.
internal static class Host
{
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "cityplanner-tests-" + Environment.ProcessId);
    private static readonly string PlanFile = Path.Combine(Root, "config", "CityPlanner", "plan.json");
    public static readonly string ConfigFile = Path.Combine(Root, "config", "cityplanner.cfg");
    public static string LoadLog;

    // Before any test runs, as BepInEx loads the plug-in before the game starts
    [ModuleInitializer]
    internal static void Load()
    {
        Paths.ConfigPath = Path.Combine(Root, "config");
        Paths.CachePath = Path.Combine(Root, "cache");
        WritePlan(Plan());
        LoadLog = Capture(() => new Plugin().Load());
        // The folder is this run's alone, so it goes with the run.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Root, true);
    }

    // A 5 x 5 grid: Uptown (Commercial, high) and Docks (Industrial, low), the ring without a
    // district; extra keys join the plan
    public static string Plan(string extra = "", string map = "\".....\", \".AAB.\", \".AAB.\", \".ABB.\", \".....\"") => $$"""
        { "width": 5, "height": 5,
          "districts": {
            "A": { "name": "Uptown", "type": "Commercial", "landValue": "high", "density": "high" },
            "B": { "name": "Docks", "type": "Industrial", "landValue": "low", "density": "medium" } },
          "map": [{{map}}]{{(extra == "" ? "" : ", " + extra)}} }
        """;

    public static void WritePlan(string plan)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(PlanFile));
        if (plan == null) File.Delete(PlanFile);
        else File.WriteAllText(PlanFile, plan);
    }

    // Writes the plan, opens the menu and generates the city of the option it picks; returns the log
    public static string Generate(string plan, string option = "Planned city") => Capture(() =>
    {
        WritePlan(plan);
        var options = Engine.OpenMainMenu();
        Engine.Generate(Array.FindIndex(options, o => o.StartsWith(option)), "Testville");
    });

    public static string Capture(Action run)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { run(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    public static CityTile Tile(int row, int col) =>
        HighlanderSingleton<CityBoundaryAndTiles>.Instance.cityTiles[new UnityEngine.Vector2Int(col, CityData.Instance.citySize.y - 1 - row)];

    public static StreetController Street(string name) => CityData.Instance.streetDirectory.First(s => s.name == name);
}
