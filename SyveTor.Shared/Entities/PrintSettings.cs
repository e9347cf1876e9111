/*
 * Holds the id of the default badge layout, which is 0 when unset.
 */
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class PrintSettings
{
    public int DefaultBadgeLayoutId { get; set; }
}
