/*
 * Loads an event by Id each time parameters are set, wraps it in an EditContext that tracks edits,
 * and saves it on submit, reporting outcomes through toasts. A load failure clears both the model
 * and the context. A successful save resets the modified flag and then passes the saved status to
 * StatusChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using SyveTor.Services;
using SyveTor.Shared;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public partial class EventStatusForm : ComponentBase
{
    private readonly IList<EnumWrapper<EventStatus>> _eventStatusValues = EnumWrapper<EventStatus>.GetValues(false);

    private IEnumerable<EnumWrapper<EventStatus>> EventStatusValues => _eventStatusValues;
    private EditContext Ctx { get; set; }

    /// <summary>
    /// False while Ctx is null, which is the case before the first load and after a failed load.
    /// </summary>
    private bool HasChanges => Ctx?.IsModified() ?? false;

    [Parameter]
    public int Id { get; set; }

    [Inject]
    private EventEditService EventService { get; set; }
    [Inject]
    private ToastService Toaster { get; set; }

    private EditEventDto Value { get; set; }

    /// <summary>
    /// Callback wird beim Setzen des Status aufgerufen
    /// </summary>
    [Parameter] public EventCallback<EventStatus> StatusChanged { get; set; }
    protected override async Task OnParametersSetAsync()
    {
        // An Id of 0 or below is thrown straight to the renderer instead of being shown as a
        // toast.
        if (Id < 1)
        {
            throw new InvalidDataException("The supplied Id must be greater than 0!");
        }
        
        try
        {
            // A null result throws a plain Exception that the catch below reports like a
            // service error.
            Value = await EventService.GetEventViaIdAsync(Id) ?? throw new Exception("Der Termin konnte nicht gefunden werden.");
        }
        catch (Exception e)
        {
            Toaster.ShowError(e.Message);
            // Ctx is cleared on a load error, so HasChanges stays false and Save stays
            // disabled.
            Value = null;
            Ctx = null;
            return;
        }
        // A fresh context is created on every successful load, so unsaved edits are dropped
        // whenever parameters are set again.
        Ctx = new EditContext(Value);
    }

    private async Task<int> HandleSubmit()
    {
        try
        {
            var id = await EventService.SaveDataAsync(Id, Value);
            Ctx.MarkAsUnmodified();
            Toaster.ShowInfo("Termin erfolgreich gespeichert.");

            await StatusChanged.InvokeAsync(Value.Status);

            return id;
        }
        catch (Exception e)
        {
            Toaster.ShowError(e.Message);
        }

        // Reached only when saving, resetting the flag or the StatusChanged callback throws. If
        // only the callback fails, the data is already saved but 0 is still returned.
        return 0;
    }
}
