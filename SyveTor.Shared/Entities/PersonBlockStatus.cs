/*
 * Copies a person's block flag and their company's block flag. It converts implicitly to true when
 * either flag is set, and a null Company counts as not blocked.
 */
#nullable enable

namespace SyveTor.Shared.Entities;

public struct PersonBlockStatus
{
    public bool PersonIsBlocked { get; init; }

    public bool CompanyIsBlocked { get; init; }

    public PersonBlockStatus(Person person)
    {
        PersonIsBlocked = person.IsBlocked;
        CompanyIsBlocked = person.Company?.IsBlocked ?? false;
    }

    public static implicit operator bool(PersonBlockStatus status)
    {
        return status.PersonIsBlocked || status.CompanyIsBlocked;
    }
}
