// Stand-in for Unity's player loop as the game runs it: the main menu, a new city's generation one
// frame at a time, and play. The example and the tests host the plug-in through it.
using System.Linq;
using UnityEngine;

public static class Engine
{
    public const float FrameTime = 1f / 60f;

    // Fills the main menu's size dropdown and returns its options
    public static string[] OpenMainMenu()
    {
        MainMenuController.Instance.LoadDropdownContent();
        return MainMenuController.Instance.citySizeDropdown.dropdown.options.Select(o => o.text).ToArray();
    }

    // Generates a city of the size the dropdown's option picks, frame by frame until its last load
    // state has run
    public static void Generate(int option, string cityName)
    {
        MainMenuController.Instance.citySizeDropdown.dropdown.value = option;
        var size = Toolbox.Instance.GetCitySizeFromValue(option);
        var restart = RestartSafeController.Instance;
        restart.cityName = cityName;
        restart.cityX = Mathf.RoundToInt(size.x);
        restart.cityY = Mathf.RoundToInt(size.y);
        var constructor = CityConstructor.Instance;
        constructor.GenerateNewCity();
        while (constructor.generating)
        {
            Time.unscaledTime += FrameTime;
            constructor.Update();
        }
    }

    // Starts the game in the cheapest free home, then plays for the given time
    public static void Play(float seconds)
    {
        SessionData.Instance.startedGame = true;
        var home = CityData.Instance.addressDirectory.Where(a => a.residence != null && a.residence.inhabitants.Count == 0)
            .OrderBy(a => a.normalizedLandValue).FirstOrDefault();
        if (home != null) Player.Instance.SetResidence(home.residence);
        for (var played = 0f; played < seconds; played += FrameTime)
        {
            Time.unscaledTime += FrameTime;
            Player.Instance.Update();
        }
    }
}
