using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Components;
using SyveTor.Components.Pages;
using SyveTor.Components.Pages.Events;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Events;

/// <summary>Events, attendees, the event action page, the quick booking popup and badges, as the program joins them.</summary>
public class EventTests : PageTest
{
    private readonly string _name = "EV" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Services that read the signed-in user come from the page's own scope, as in a circuit.</summary>
    public EventTests()
    {
        var scope = App.Services.CreateScope().ServiceProvider;
        ((IHostEnvironmentAuthenticationStateProvider)scope.GetRequiredService<AuthenticationStateProvider>())
            .SetAuthenticationState(Services.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync());
        Services.AddFallbackServiceProvider(scope);
    }

    private ApplicationDbContext Context() => App.Get<IDbContextFactory<ApplicationDbContext>>().CreateDbContext();

    private Person NewPerson(string last, bool host = false) =>
        App.Add(new Person { FirstName = "F", LastName = _name + last, CanHost = host });

    /// <summary>An event on the given day with two attendees, saved through the service the event form uses.</summary>
    private async Task<int> NewEvent(DateTime day)
    {
        var service = Services.GetRequiredService<EventEditService>();
        var dto = await service.CreateNewEvent(contactPersonId: NewPerson("Host", true).Id);
        (dto.Description, dto.StartDate, dto.EndDate) = (_name, day.AddHours(9), day.AddHours(11));
        foreach (var p in new[] { NewPerson("A"), NewPerson("B") })
            Assert.Equal(SyveTor.Shared.Results.ResultStatus.Success, (await service.AddAttendee(dto, p.Id)).Status);
        return await service.SaveDataAsync(0, dto);
    }

    [Fact]
    public async Task Pages_render()
    {
        var id = await NewEvent(DateTime.Today);
        Render<EventListPage>();
        Render<EditEventPage>(p => p.Add(x => x.Id, id));
        Render<EditEventPage>();
        Render<EventActionPage>(p => p.Add(x => x.Id, id));
        Render<CloneEventPage>(p => p.Add(x => x.Id, id));
        Render<AttendeeListPage>();
        Render<BadgeListPage>();
        Render<BookingPopup>(p => p.Add(x => x.Visible, true));
    }
}
