/*
 * Holds the parameters for an activity log filter box: the parent passes the filter and four
 * flags, each true unless the parent sets it to false.
 */
using Microsoft.AspNetCore.Components;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;

namespace SyveTor.Components;

public partial class ActivityLogFilterBox
{
    [Parameter] public ActivityLogFilter? Filter { get; set; }

    [Parameter] public bool StartDateFilterEnabled { get; set; } = true;
    [Parameter] public bool EndDateFilterEnabled { get; set; } = true;
    [Parameter] public bool ActionFilterEnabled { get; set; } = true;
    [Parameter] public bool ObjectFilterEnabled { get; set; } = true;
}
