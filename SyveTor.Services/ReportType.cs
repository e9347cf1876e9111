/*
 * Four report kinds with fixed integer values, Common through Badge.
 */
using Microsoft.Extensions.Options;

namespace SyveTor.Services;
public enum ReportType
{
    Common = 0,
    Invite = 1,
    Internal = 2,
    Badge = 3
}
