/*
 * States of a needed document; None is 0, the default value.
 */
namespace SyveTor.Shared.TransferObjects;

public enum DocumentNeededStatus
{
    None,
    Valid,
    Expired,
    NotAssigned,
    AlmostExpired,
    NotChecked,
}
