/*
 * Renders two pages and checks their markup for expected text. The reports check empties the
 * Reports/Common folder under the server files path, then puts its contents back.
 */
using Bunit;
using SyveTor.Components.Pages;
using SyveTor.Shared.Helpers;

namespace SyveTor.Tests.Web;

public class SmokePageTests : PageTest
{
    [Fact]
    public void Persons_page_renders()
    {
        var page = Render<ListPersonPage>();
        Assert.Contains("table", page.Markup);
    }

    [Fact]
    public void Reports_page_renders_when_no_report_is_installed()
    {
        var common = Path.Combine(AppHelpers.ServerFilesPath, "Reports", "Common");
        // Creating the folder first lets the move succeed even when it did not exist yet.
        Directory.CreateDirectory(common);
        Directory.Move(common, common + ".aside");
        Directory.CreateDirectory(common);
        try
        {
            Assert.Contains("Erstellen", Render<ReportsPage>().Markup);
        }
        finally
        {
            Directory.Delete(common);
            Directory.Move(common + ".aside", common);
        }
    }
}
