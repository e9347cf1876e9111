/*
 * Attendee-type dropdown on BaseSelector whose items depend on a location. The base's first load
 * uses the stored id, and later parameter changes trigger a reload.
 */
using Microsoft.AspNetCore.Components;
using SyveTor.Services;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public partial class AttendeeTypeSelector : BaseSelector<SelectAttendeeTypeDto>
{
    /// <summary>
    /// Remembers the last loaded location, so only a change of LocationId causes another query.
    /// </summary>
    private int _locationId;
    
    [Parameter]
    public int LocationId { get; set; }
    
    [Inject]
    private AttendeeTypeService Service { get;  set; } = default!;

    protected override async Task OnParametersSetAsync()
    {
        if (_locationId != LocationId)
        {
            _locationId = LocationId;
            Items = await LoadData();
        }
    }

    protected override async Task<IEnumerable<SelectAttendeeTypeDto>> LoadData(CancellationToken ct = default)
    {
        return await Service.GetSelectAsync(_locationId, ct);
    }
}
