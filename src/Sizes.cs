using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace CityPlanner;

// Planned sizes are appended to the stock list of city sizes, so the stock
// UI offers them without any custom buttons. The list is only ever appended
// to.
internal static class Sizes
{
    // Adds the kept sizes, and the plan's own, once to each new size list.
    public static void Ensure()
    {
        var list = CityControls.Instance?.citySizes;

        // A new list object has a new pointer, so a rebuilt list is sized again while the same
        // list is sized only once.
        if (list is null || list.Pointer == sizedList) return;
        // The plan's size is remembered before the list is marked as sized, so Remember only
        // stores it in the config and this loop adds it.
        if (Plugin.Plan is not null)
            Remember(Plugin.Plan.Width, Plugin.Plan.Height);
        sizedList = list.Pointer;

        // Counted only once, before anything is appended, so it stays the number of stock sizes
        // for every later list.
        if (VanillaCount < 0) VanillaCount = list.Count;

        foreach (var part in Plugin.KeepSizes.Value.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            // Entries such as "34x34" or " 34X34 " parse, and entries that are not two integers
            // are skipped.
            var dims = part.Trim().ToLowerInvariant().Split('x');
            if (dims.Length == 2
                && int.TryParse(dims[0], out var w)
                && int.TryParse(dims[1], out var h))
                Add(list, w, h);
        }
    }

    // The size is kept in the config, and added to the list if that list has
    // already been sized.
    public static void Remember(int w, int h)
    {
        var kept = Plugin.KeepSizes.Value.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(e => e.Trim().ToLowerInvariant()).ToList();
        // Compared after trimming and lowering, so a size is never stored twice in the config.
        if (!kept.Contains($"{w}x{h}"))
        {
            kept.Add($"{w}x{h}");
            Plugin.KeepSizes.Value = string.Join(",", kept);
        }

        var list = CityControls.Instance?.citySizes;
        // Only a list Ensure has already sized is appended to here; any other list gets the size
        // on its next Ensure.
        if (list is not null && list.Pointer == sizedList) Add(list, w, h);
    }

    private static void Add(Il2CppSystem.Collections.Generic.List<CityControls.CitySize> list, int w, int h)
    {
        // Compared after rounding, so a duplicate of any size already in the list, stock or
        // planned, is not added again.
        for (var i = 0; i < list.Count; i++)
            if (Mathf.RoundToInt(list[i].v2.x) == w && Mathf.RoundToInt(list[i].v2.y) == h) return;

        // Sizes are read by their v2 dimensions; the Large enum only fills the required field.
        list.Add(new CityControls.CitySize { size = CityControls.Size.Large, v2 = new Vector2(w, h) });
        Plugin.Logger.LogInfo($"City size slot {list.Count - 1}: {w}x{h}");
    }

    // The dropdown label shows the playable area, not the grid with its ring.
    public static string Label(int w, int h) => $"Planned city ({w - 2} × {h - 2} blocks)";

    internal static int VanillaCount = -1;
    private static nint sizedList;

    // Called after the dropdown is filled: the options past the stock ones
    // are rebuilt from the size list.
    public static void RefreshDropdown()
    {
        try
        {
            var dropdown = MainMenuController.Instance?.citySizeDropdown?.dropdown;
            var list = CityControls.Instance?.citySizes;
            if (dropdown == null || list is null || VanillaCount < 0) return;

            // Options past the stock count are dropped first, so refilling the dropdown never
            // piles up duplicate extra entries.
            while (dropdown.options.Count > VanillaCount)
                dropdown.options.RemoveAt(dropdown.options.Count - 1);

            var plan = Plugin.Plan;
            // Dropdown option indices follow list indices, so option i selects size slot i.
            for (var i = VanillaCount; i < list.Count; i++)
            {
                var w = Mathf.RoundToInt(list[i].v2.x);
                var h = Mathf.RoundToInt(list[i].v2.y);
                var current = plan is not null && w == plan.Width && h == plan.Height;
                dropdown.options.Add(new TMP_Dropdown.OptionData(
                    current ? Label(w, h) : $"Extra large ({w - 2} × {h - 2} blocks)"));
            }

            dropdown.RefreshShownValue();
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError(e);
        }
    }
}

// The plan file is reread before the dropdown is filled, unless a city is
// being generated.
[HarmonyPatch(typeof(MainMenuController), nameof(MainMenuController.LoadDropdownContent))]
internal static class DropdownPatch
{
    private static void Prefix()
    {
        // While generating, the plan in use is not swapped out for a newer file.
        if (!PlannerLink.Generating) Plugin.ReloadPlanFile(move: false);
        Sizes.Ensure();
    }
    private static void Postfix() => Sizes.RefreshDropdown();
}

[HarmonyPatch(typeof(Toolbox), nameof(Toolbox.GetCitySizeFromValue))]
internal static class SizeLookupPatch
{
    private static void Prefix() => Sizes.Ensure();
}
