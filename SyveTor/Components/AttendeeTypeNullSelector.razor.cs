/*
 * Loads the attendee types for a location into a nullable dropdown that starts with an "Alle"
 * entry. The list loads once on init and again whenever LocationId differs from the last loaded
 * value.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using SyveTor.Services;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public partial class AttendeeTypeNullSelector
{
    /// <summary>
    /// This starts at 0 and OnInitializedAsync runs first, so LocationId 5 loads twice: once for
    /// location 0, then once for 5.
    /// </summary>
    private int _locationId;
    
    [Parameter]
    public bool Enabled { get; set; } = true;
    
    [Parameter]
    public int LocationId { get; set; }
    
    [Parameter]
    public int? Value { get; set; }

    [Parameter]
    public EventCallback<int?> ValueChanged { get; set; }

    [Parameter]
    public DropDownDirection DropDownDirection { get; set; } = DropDownDirection.Auto;

    [Parameter]
    public bool ReadOnly { get; set; }
    
    [Inject]
    private AttendeeTypeService Service { get;  set; } = default!;
    
    private List<SelectAttendeeTypeDto> Items { get; set; } = default!;
    
    protected override async Task OnParametersSetAsync()
    {
        if (_locationId != LocationId)
        {
            _locationId = LocationId;
            await LoadItems();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadItems();
    }
    
    private async Task LoadItems()
    {
        Items = await Service.GetSelectAsync(_locationId);
        
        // Id 0 marks the "Alle" entry, which is placed at the top of each freshly loaded list.
        Items.Insert(0, new SelectAttendeeTypeDto{Id = 0, Name = "Alle"});
    }
}
