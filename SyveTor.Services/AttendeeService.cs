/*
 * Wraps an AttendeeRepository built from a context factory, exposes it publicly, and adds updates
 * for print status and registration status.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;

namespace SyveTor.Services;

public class AttendeeService
{
    public AttendeeService(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        Repository = new AttendeeRepository(contextFactory);
    }

    public AttendeeRepository Repository { get; }
    
    /// <summary>
    /// The repository update is started but not awaited, so this returns before the write finishes.
    /// </summary>
    public void SetPrintStatus(int attendeeId, bool isPrinted)
    {
        Repository.SetPrintStatusAsync(attendeeId, isPrinted).ConfigureAwait(false);
    }

    /// <summary>
    /// Only moves an attendee from Expected to Registered and leaves every other state unchanged.
    /// An unknown id throws ServiceException.
    /// </summary>
    public async Task SetRegisteredStatus(int attendeeId)
    {
        var attendee = await Repository.LoadAsync(attendeeId);

        if (attendee is null)
        {
            throw new ServiceException($"No attendee was given for id {attendeeId}");
        }

        if (attendee.Status == AttendanceState.Expected)
        {
            await Repository.SetStatusAsync(attendeeId, AttendanceState.Registered)
                .ConfigureAwait(false);
        }
    }
}
