using Mapster;

using Microsoft.EntityFrameworkCore;

using SyveTor.Data;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects.Wesual;

using Location = SyveTor.Shared.Entities.Location;

namespace SyveTor.Services;

public class WelcomeScreenService
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public WelcomeScreenService(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// Locations and events are loaded one after the other, each with its own context.
    /// </summary>
    public async Task<WesualEventsDto> GetPendingEvents(WesualRequest request, CancellationToken ct)
    {
        return new WesualEventsDto
        {
            Locations = await GetLocationsAsync(ct),
            Events = await GetEventsAsync(request, ct)
        };
    }

    private async Task<IReadOnlyList<WesualLocation>> GetLocationsAsync(CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.Locations
            .ProjectToType<WesualLocation>()
            .ToListAsync(ct);
    }

    private async Task<IList<WesualEvent>> GetEventsAsync(WesualRequest request, CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.Events
            .Include(p => p.Attendees)
            .ThenInclude(p => p.Person)
            .ThenInclude(p => p.Company)
            .Include(p => p.ContactPerson)
            .ThenInclude(p => p.Company)
            .Where(p =>
                // Event shown on Welcome screen
                p.ShowOnWelcomeScreen &&
                // Event is not cancelled
                p.Status != EventStatus.Cancelled &&
                // The event start time minus lead time is in the past
                p.StartDate.AddMinutes(-request.LeadTime) < DateTime.Now &&
                // The event start time plus followup time is in the future
                p.StartDate.AddMinutes(request.FollowUpTime) > DateTime.Now &&
                // The event end time must be greater than now
                p.EndDate > DateTime.Now)
            .ProjectToType<WesualEvent>()
            .ToListAsync(ct);
    }
}
