/*
 * Settings areas, valued 0 to 6 in order, with Base as the default.
 */
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public enum SettingsScope
{
    Base,

    Access,

    System,
    
    Email,
    
    Print,

    Ics,

    M365
}
