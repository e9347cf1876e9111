using Bunit;
using SyveTor.Components.Pages;

namespace SyveTor.Tests.Web;

public class SmokePageTests : PageTest
{
    [Fact]
    public void Persons_page_renders()
    {
        // Checks only that the person list renders a table without throwing.
        var page = Render<ListPersonPage>();
        Assert.Contains("table", page.Markup);
    }
}
