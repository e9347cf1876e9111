/*
 * Reads control tasks and an event's attendee type through one context passed in at construction,
 * held for the object's lifetime and disposed by Dispose.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.Repositories;

public class PersonControlRepository
{

    public PersonControlRepository(ApplicationDbContext context)
    {
        Context = context;
    }

    private ApplicationDbContext Context { get; }

    /// <summary>
    /// The query is deferred and runs only when enumerated, so it needs the context still
    /// undisposed.
    /// </summary>
    public IEnumerable<ControlTask> GetControlTasks(int attendeeTypeId)
    {
        return Context.ControlTasks.Where(p => p.AttendeeTypeId == attendeeTypeId);
    }

    public int GetAttendeeTypeId(int eventId)
    {
        return Context.Events.AsNoTracking().Where(a => a.Id == eventId).Select(p => p.AttendeeTypeId).First();
    }

    public void Dispose()
    {
        Context.Dispose();
    }
}
