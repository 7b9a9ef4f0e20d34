using System.Linq;
using CityPlanner;
using Xunit;

public class MenuTests
{
    [Fact]
    public void TheMenuRereadsThePlanAndAppendsItsSizeAndTheKeptSizesOnce()
    {
        Plugin.KeepSizes.Value = "9X9, 34x, 8x8";
        try
        {
            // A list the game builds anew is sized again: the kept sizes join it.
            var stock = CityControls.Instance.citySizes.Take(3).ToList();
            CityControls.Instance.citySizes = new();
            CityControls.Instance.citySizes.AddRange(stock);
            Host.WritePlan(Host.Plan().Replace("\"width\": 5, \"height\": 5", "\"width\": 12, \"height\": 12"));
            Engine.OpenMainMenu();
            var options = Engine.OpenMainMenu();
            Assert.Equal(12, Plugin.Plan.Width);
            Assert.Single(options, "Planned city (10 × 10 blocks)");
            Assert.Single(options, "Extra large (7 × 7 blocks)");
            // 34x doesn't read as a size, and 8x8 is the stock Medium.
            Assert.Equal((5, 5), (options.Length, CityControls.Instance.citySizes.Count));
            Assert.Equal(3, options.Count(o => o.StartsWith("Small") || o.StartsWith("Medium") || o.StartsWith("Large")));
            Assert.Contains("12x12", Plugin.KeepSizes.Value.Split(','));
            var slot = System.Array.IndexOf(options, "Planned city (10 × 10 blocks)");
            Assert.Equal(12, Toolbox.Instance.GetCitySizeFromValue(slot).x);

            // While a city is generated the plan in use stays; once it is built the file is read again.
            Host.WritePlan(Host.Plan());
            RestartSafeController.Instance.cityX = RestartSafeController.Instance.cityY = 12;
            var constructor = CityConstructor.Instance;
            constructor.GenerateNewCity();
            constructor.Update();
            Engine.OpenMainMenu();
            Assert.Equal(12, Plugin.Plan.Width);
            while (constructor.generating) constructor.Update();
            Engine.OpenMainMenu();
            Assert.Equal(5, Plugin.Plan.Width);
        }
        finally
        {
            Plugin.KeepSizes.Value = "";
        }
    }
}
