/*
 * Code-behind for a Blazor form that loads or creates one event, binds it to an EditContext and
 * keeps dependent fields consistent while the user edits. OnParametersSetAsync loads the
 * EditEventDto by Id or creates one for LocationId. It then builds the EditContext and validation
 * store, filters accesses by location, resolves the contact person and subscribes to field
 * changes. Changes from the location and attendee-type selectors cascade into access filtering,
 * default accesses, attendee type and default contact person. Date setters and dialog callbacks
 * change Value through EventEditService and then notify the EditContext so HasChanges and
 * validation follow. HandleSubmit saves, clears the modified state and raises OnAfterSave with the
 * saved id.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Services.MailSender;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Results;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components
{
    public partial class EventForm : ComponentBase
    {
        private PersonSelectorDialog _contactPersonSelectDialog;
        private PersonSelectorDialog _personSelectDialog;
        private PersonImportDialog _personImportDialog;
        private AttendeeList _attendeeListComponent;
        /// <summary>
        /// Null until OnParametersSetAsync has loaded it, and stays null if the service returns
        /// null, in which case no EditContext is built.
        /// </summary>
        private EditEventDto Value;
        private EditContext _editContext;
        private ValidationMessageStore _modelState;

        /// <summary>
        /// Accesses whose AttendeeTypes contain the current attendee type, limited to the event's
        /// location when one is set; UpdateDefaultAccesses uses the previous set to remove old
        /// defaults before recomputing.
        /// </summary>
        private List<SelectAccessDto> _defaultAccesses;
        /// <summary>
        /// Set once the load call returns, even when it returned null.
        /// </summary>
        private bool _loaded;

        [Parameter]
        public int Id { get; set; }

        [Parameter]
        public int LocationId { get; set; }

        [Inject]
        private EventEditService EventService { get; set; } = null!;

        [Inject]
        private PersonService PersonService { get; set; } = null!;

        [Inject]
        private MailSenderService MailSenderService { get; set; } = null!;

        [Inject]
        private ToastService Toaster { get; set; } = null!;

        [Inject]
        private FieldDefinitionStateProvider FieldDef { get; set; } = null!;

        [Parameter, MaybeNull]
        public EventCallback<int> OnAfterSave { get; set; }

        private PersonListDto? ContactPerson { get; set; }
        private string ContactName => ContactPerson?.FullName ?? "";
        public IList<EditFieldDto> FreeFields { get; private set; }
        private List<SelectAccessDto> FilteredAccesses { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;
        private readonly IList<EnumWrapper<EventStatus>> _eventStatusValues = EnumWrapper<EventStatus>.GetValues(false);
        private IEnumerable<EnumWrapper<EventStatus>> EventStatusValues => _eventStatusValues;

        /// <summary>
        /// False before the EditContext exists, so the getter is usable during the first render.
        /// </summary>
        private bool HasChanges => _editContext?.IsModified() ?? false;

        [Parameter]
        public bool Enabled { get; set; } = true;

        [Parameter]
        public bool ShowButtons { get; set; } = true;


        #region Attribute
        /// <summary>
        /// Returns the danger icon when either Description or ContactPersonId has validation
        /// messages, otherwise an empty string; needs _editContext to be built.
        /// </summary>
        private string OrgHeaderIcon
        {
            get
            {
                if (!_editContext.IsValid(() => Value.Description))
                {
                    return "fas fa-circle-exclamation text-danger";
                }

                if (!_editContext.IsValid(() => Value.ContactPersonId))
                {
                    return "fas fa-circle-exclamation text-danger";
                }

                return "";
            }
        }
        private DateTime StartDate
        {
            // StartDate and StartTime both read Value.StartDate; the date input and the time input
            // change the same value through separate service calls.
            get => Value.StartDate;
            set
            {
                // The service returns true when it had to move EndDate to keep it from lying
                // before the start, and the toast then shows the adjusted end date.
                if (EventEditService.SetStartDate(Value, value))
                {
                    Toaster.ShowInfo($"Das Endedatum wurde auf '{Value.EndDate:g}' angepasst, da es sonst vor dem Startdatum liegen würde.");
                }
                // Notifying marks the context as modified, so HasChanges turns true and field
                // validation runs again.
                _editContext.NotifyFieldChanged(_editContext.Field(nameof(Value.StartDate)));
                StateHasChanged();
            }
        }

        private DateTime StartTime
        {
            get => Value.StartDate;
            set
            {
                if (EventEditService.SetStartTime(Value, value))
                {
                    Toaster.ShowInfo($"Das Endedatum wurde auf '{Value.EndDate:g}' angepasst, da es sonst vor dem Startdatum liegen würde.");
                }
                _editContext.NotifyFieldChanged(_editContext.Field(nameof(Value.StartDate)));
                StateHasChanged();
            }
        }
        private DateTime EndDate
        {
            get => Value.EndDate;
            set
            {
                if (EventEditService.SetEndDate(Value, value))
                {
                    Toaster.ShowInfo($"Das Startdatum wurde auf '{Value.StartDate:g}' angepasst, da es sonst nach dem Endedatum liegen würde.");
                }
                _editContext.NotifyFieldChanged(_editContext.Field(nameof(Value.StartDate)));
                StateHasChanged();
            }
        }
        private DateTime EndTime
        {
            get => Value.EndDate;
            set
            {
                if (EventEditService.SetEndTime(Value, value))
                {
                    Toaster.ShowInfo($"Das Startdatum wurde auf '{Value.StartDate:g}' angepasst, da es sonst nach dem Endedatum liegen würde.");
                }
                _editContext.NotifyFieldChanged(_editContext.Field(nameof(Value.EndDate)));
                StateHasChanged();
            }
        }

        private IEnumerable<SelectAccessDto> Accesses
        {
            get => Value.Accesses;
            set
            {
                // The incoming sequence is copied into a new list, replacing the previous one.
                Value.Accesses = value.ToList();
                _editContext.NotifyFieldChanged(_editContext.Field(nameof(Value.Accesses)));
                StateHasChanged();
            }
        }


        #endregion

        #region CodeBehind

        /// <summary>
        /// For a positive location id, keeps only that location's accesses and locks those whose
        /// AttendeeTypes contain the current attendee type; for 0 or less, the full service list is
        /// used and IsLocked is left as it is.
        /// </summary>
        private void UpdateAccessSelections(int locationId)
        {
            if (locationId > 0)
            {
                FilteredAccesses = EventService.Accesses.Where(p => p.LocationId == locationId).ToList();
                FilteredAccesses.ForEach(p => p.IsLocked = p.AttendeeTypes.Any(a => a == Value.AttendeeTypeId));
            }
            else
            {
                FilteredAccesses = EventService.Accesses;
            }
        }

        /// <summary>
        /// Example: location 3 and attendee type 2 select the accesses of location 3 that list type
        /// 2; with no location, every access listing type 2 qualifies.
        /// </summary>
        private void GetDefaultAccesses()
        {
            if (Value.LocationId > 0)
            {
                _defaultAccesses = EventService.Accesses.Where(p => p.AttendeeTypes.Any(a => a == Value.AttendeeTypeId) && p.LocationId == Value.LocationId).ToList();
            }
            else
            {
                _defaultAccesses = EventService.Accesses.Where(p => p.AttendeeTypes.Any(a => a == Value.AttendeeTypeId)).ToList();
            }
        }

        protected override void OnInitialized()
        {

            // Free fields are read once per component instance, not on each parameter change.
            FreeFields = FieldDef.GetFreeFields(FieldTarget.Event).ToList();
        }


        /// <summary>
        /// Runs on every parameter change, so a new Id or LocationId reloads Value and rebuilds the
        /// EditContext.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            try
            {
                if (Id > 0)
                {
                    Value = await EventService.GetEventViaIdAsync(Id);
                }
                else
                {
                    Value = await EventService.CreateNewEvent(LocationId);
                }
                _loaded = true;

                if (Value is null)
                {
                    return;
                }
                // Overrides the Enabled parameter: cancelled or completed events become read-only.
                Enabled = Value.Status is not (EventStatus.Cancelled or EventStatus.Completed);
            }
            catch (ServiceException ex)
            {
                Toaster.ShowError(ex.Message);
                // A service failure during loading leaves the form and returns to the event list.
                NavigationManager.NavigateTo("/events");
                return;
            }

            _editContext = new EditContext(Value);
            _modelState = new ValidationMessageStore(_editContext);
            UpdateAccessSelections(Value.LocationId);

            if (Value?.ContactPersonId > 0)
            {
                var person = await PersonService.GetAsync(Value.ContactPersonId);
                ContactPerson = new(person);
            }
            else
            {
                ContactPerson = null;
            }
            GetDefaultAccesses();
            // The handler is attached to the newly built context once all initial values are in
            // place.
            _editContext.OnFieldChanged += EditContextFieldChanged;
        }

        /// <summary>
        /// Exceptions are caught here because the caller of an async void handler cannot await it
        /// or observe its failure.
        /// </summary>
        private async void EditContextFieldChanged(object? sender, FieldChangedEventArgs e)
        {
            try
            {
                // Changes are dispatched by the type of the model that raised them; changes from
                // any other model only cause a re-render.
                switch (e.FieldIdentifier.Model)
                {
                    case LocationSelector:
                        UpdateLocation();
                        break;
                    case AttendeeTypeSelector:
                        UpdateDefaultAccesses();
                        await UpdateDefaultContactPerson();
                        break;
                }
                // InvokeAsync is used because the handler can resume after an await outside the
                // renderer's context.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Toaster.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Order matters: the access filter is rebuilt first, then selected accesses not offered at
        /// the new location are dropped, then defaults are recomputed, and the attendee type is
        /// reset to the location's default if it does not belong to that location.
        /// </summary>
        private void UpdateLocation()
        {
            UpdateAccessSelections(Value.LocationId);
            Value.Accesses.RemoveAll(p => !FilteredAccesses.Contains(p));
            UpdateDefaultAccesses();

            if (!EventService.AttendeeTypeIsInLocation(Value.AttendeeTypeId, Value.LocationId))
            {
                Value.AttendeeTypeId = EventService.GetDefaultAttendeeTypeId(Value.LocationId);
            }
        }

        private void AssignContactPerson(PersonListDto person)
        {
            // A null selection leaves the contact person unchanged.
            if (person is null)
            {
                return;
            }
            ContactPerson = person;
            Value.ContactPersonId = person.Id;
        }
        #endregion
        /// <summary>
        /// Id is 0 for a new event; the id returned by the service is passed to OnAfterSave. On any
        /// exception the error is shown and 0 is returned, and the form stays marked as modified.
        /// </summary>
        private async Task<int> HandleSubmit()
        {
            try
            {
                var id = await EventService.SaveDataAsync(Id, Value);
                _editContext.MarkAsUnmodified();
                Toaster.ShowInfo("Termin erfolgreich gespeichert.");
                await OnAfterSave.InvokeAsync(id);

                return id;
            }
            catch (Exception e)
            {
                Toaster.ShowError(e.Message);
            }

            return 0;
        }

        private async Task AddAttendee(PersonListDto person)
        {
            var result = await EventService.AddAttendee(Value, person.Id);
            // On a non-success result, nothing is notified and the result is shown as a toast.
            if (result.Status == ResultStatus.Success)
            {
                _editContext.NotifyFieldChanged(_editContext.Field(nameof(Value.Attendees)));
                _attendeeListComponent.Refresh();
                StateHasChanged();
            }
            else
            {
                Toaster.ShowResult(result);
            }
        }

        private void RemoveAttendee(Attendee attendee)
        {
            try
            {
                EventService.RemoveAttendee(Value, attendee);
                _editContext.NotifyFieldChanged(_editContext.Field(nameof(Value.Attendees)));
                _attendeeListComponent.Refresh();
            }
            catch (Exception ex)
            {
                Toaster.ShowError(ex.Message);
            }
            // A re-render is requested even when removal failed, so the shown list matches Value.
            InvokeAsync(StateHasChanged);
        }


        #region Dialog

        private void ShowPersonSelectDialog()
        {
            _personSelectDialog.Show();
        }

        private void ShowContactPersonSelectDialog()
        {
            _contactPersonSelectDialog.Show();
        }

        private void ShowPersonImportDialog()
        {
            _personImportDialog.Show();
        }

        /// <summary>
        /// Selected persons are added one after another, each add awaited before the next.
        /// </summary>
        private async Task OnPersonSelectDialogClose([MaybeNull] IEnumerable<PersonListDto> persons)
        {
            if (persons is null)
            {
                return;
            }
            foreach (var personListDto in persons)
            {
                await AddAttendee(personListDto);
            }
        }

        private async Task OnContactPersonSelectDialogClose([MaybeNull] IList<PersonListDto> persons)
        {
            // Only the first selected person becomes the contact person; an empty or null
            // selection changes nothing.
            if (persons is null || !persons.Any())
            {
                return;
            }
            AssignContactPerson(persons.First());
            _editContext.NotifyFieldChanged(_editContext.Field(nameof(Value.ContactPersonId)));

            await InvokeAsync(StateHasChanged);
        }

        private async Task OnPersonImportDialogClose([MaybeNull] IEnumerable<PersonListDto> persons)
        {
            if (persons is null)
            {
                return;
            }

            // Unlike the selection dialog, all adds are started together and awaited as a group.
            await Task.WhenAll(persons.Select(AddAttendee));
        }

        #endregion

        /// <summary>
        /// Swaps the old defaults for the new ones: previous defaults are removed (matched with
        /// SelectAccessDtoComparer), defaults are recomputed, and each new default is added if
        /// absent and, when a non-empty filtered list exists, only if that list contains it.
        /// Example: old {A,B}, new {B,C}, filtered {B,C} removes A and B, then adds B and C.
        /// </summary>
        private void UpdateDefaultAccesses()
        {
            Value.Accesses.RemoveAll(p => _defaultAccesses.Contains(p, new SelectAccessDtoComparer()));
            GetDefaultAccesses();
            foreach (var access in _defaultAccesses)
            {
                if (!Value.Accesses.Contains(access)
                    && (!(FilteredAccesses?.Count > 0) || FilteredAccesses.Contains(access)))
                {
                    Value.Accesses.Add(access);
                }
            }
        }

        private async Task UpdateDefaultContactPerson()
        {
            // An existing contact person is never replaced by a default.
            if (Value.ContactPersonId != 0)
            {
                return;
            }
            var personId = await EventService.GetDefaultContactPersonIdAsync(Value.AttendeeTypeId, default);
            // A result of 0 or less leaves the contact person empty.
            if (personId > 0)
            {
                Value.ContactPersonId = personId;
                var person = await PersonService.GetAsync(personId);
                ContactPerson = new(person);

                await InvokeAsync(StateHasChanged);
            }
        }

       
    }
}
