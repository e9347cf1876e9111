/*
 * Recomputes Soundex codes for a Person's first and last names after each save that isn't a
 * delete, writing them onto the saved entity only when the record is new or that name changed.
 */
using EntityFrameworkCore.Triggered;
using SyveTor.Data.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;

namespace SyveTor.Data.Triggers;

internal sealed class PersonAfterSaveTrigger : IAfterSaveTrigger<Person>
{
    public Task AfterSave(ITriggerContext<Person> context, CancellationToken cancellationToken)
    {
        if (context.ChangeType == ChangeType.Deleted)
        {
            // If the entity is deleted, we don't need to update anything.
            return Task.CompletedTask;
        }
        // A new record has no earlier values to compare with, so the Added check forces the code
        // to be generated.
        if (context.ChangeType == ChangeType.Added || context.Entity.FirstName != context.UnmodifiedEntity?.FirstName)
        {
            // A null name is passed to Soundex as an empty string.
            context.Entity.FirstNameSoundex = Soundex.Generate(context.Entity.FirstName ?? "");
        }

        if (context.ChangeType == ChangeType.Added || context.Entity.LastName != context.UnmodifiedEntity?.LastName)
        {
            context.Entity.LastNameSoundex = Soundex.Generate(context.Entity.LastName ?? "");
        }

        return Task.CompletedTask;
    }
}
