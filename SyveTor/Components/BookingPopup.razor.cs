/*
 * Looks up a typed or scanned badge number or invitation code, shows the matching person and event
 * in a popup, and lets the user print a badge or book the person in or out. BuildRenderTree builds
 * the DxPopup by hand. Submitting the text box's form runs OnSubmit, which either sets _message or
 * fills _bookingModel. The cards and the three footer buttons read _bookingModel on the next
 * render. The two booking buttons call BookingService and then RefreshAttendeeAsync, whose new
 * status flips which of them is enabled. Closing the popup clears all of this state, and showing
 * it moves focus to the input through JavaScript.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;
using System.Security.Claims;

namespace SyveTor.Components;

public class BookingPopup : ComponentBase
{
    [Inject] private BookingService BookingService { get; set; }
    [Inject] private BadgeService BadgeService { get; set; }
    [Inject] private EventService EventService { get; set; }
    [Inject] private InvitationService InvitationService { get; set; }
    [Inject] private ToastService Toast { get; set; }
    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    /// <summary>
    /// The form and the text box share this one instance, so OnClosed clears its property rather
    /// than replacing the object.
    /// </summary>
    readonly InputModel _inputModel = new();
    /// <summary>
    /// Its token goes to the lookups, bookings and printing below.
    /// </summary>
    readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Set by OnSubmit when a lookup fails and cleared at the start of every submit and on close;
    /// any text that is not blank renders as an info alert under the form.
    /// </summary>
    string _message = "";
    /// <summary>
    /// Stays null until a lookup succeeds; while it is null the person and event cards are not
    /// rendered and all three footer buttons are disabled.
    /// </summary>
    BookingModel _bookingModel;

    /// <summary>
    /// Visible and VisibleChanged are handed straight to DxPopup, so a parent can bind visibility
    /// two-way.
    /// </summary>
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals that Blazor's diffing matches by position in the source,
    /// so new elements need their own unused numbers and existing ones should not be shifted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddComponentParameter(1, "Visible", Visible);
        builder.AddComponentParameter(2, "VisibleChanged", VisibleChanged);
        builder.AddComponentParameter(3, "VerticalAlignment", (VerticalAlignment?)VerticalAlignment.Top);
        builder.AddComponentParameter(4, "HeaderText", "Buchung");
        builder.AddComponentParameter(5, "ShowFooter", true);
        // OnClosed resets the input and the loaded booking, so the popup opens blank the next
        // time.
        builder.AddComponentParameter(6, "Closed", EventCallback.Factory.Create<PopupClosedEventArgs>(this, OnClosed));
        // With this off, a click beside the popup does not close it and so does not discard the
        // loaded booking through OnClosed.
        builder.AddComponentParameter(7, "CloseOnOutsideClick", false);
        // Once the popup is shown, OnShown moves the keyboard focus into the badge text box.
        builder.AddComponentParameter(8, "Shown", EventCallback.Factory.Create<PopupShownEventArgs>(this, OnShown));
        builder.AddAttribute(9, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(context => body =>
        {
            body.OpenComponent<EditForm>(10);
            body.AddComponentParameter(11, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, OnSubmit));
            body.AddComponentParameter(12, "Model", _inputModel);
            // Pressing Enter in the text box submits the EditForm, which runs OnSubmit with the
            // current _inputModel.
            body.AddAttribute(13, "ChildContent", (RenderFragment<EditContext>)(modelContext => form =>
            {
                form.OpenComponent<DxTextBox>(14);
                // OnShown passes this same class name to the focusEditor script, so the two must
                // stay identical.
                form.AddComponentParameter(15, "CssClass", "focusinput");
                form.AddComponentParameter(16, "Id", "badgenumber");
                form.AddComponentParameter(17, "Text", _inputModel.BadgeNumber);
                // The typed text is written straight into the model; TextExpression tells the
                // EditForm which field the box edits.
                form.AddComponentParameter(18, "TextChanged", EventCallback.Factory.Create<string>(this, value => _inputModel.BadgeNumber = value));
                form.AddComponentParameter(19, "TextExpression", (Expression<Func<string>>)(() => _inputModel.BadgeNumber));
                form.CloseComponent();
            }));
            body.CloseComponent();

            if (_bookingModel != null)
            {
                body.OpenElement(20, "div");
                body.AddAttribute(21, "class", "card mt-2");
                body.OpenElement(22, "div");
                body.AddAttribute(23, "class", "card-header d-flex");
                body.AddMarkupContent(24, "<span>Person</span>");
                // The person link is rendered only for a positive PersonId; an attendee with
                // PersonId 0 shows the header without a link.
                if (_bookingModel.Attendee.PersonId > 0)
                {
                    body.OpenElement(25, "a");
                    body.AddAttribute(26, "href", "/detail/person/" + _bookingModel.Attendee.PersonId);
                    body.AddMarkupContent(27, "<i class=\"ps-2 fas fa-fw fa-arrow-up-right-from-square\"></i>");
                    body.CloseElement();
                }
                body.OpenElement(28, "div");
                body.AddAttribute(29, "class", "ms-auto");
                body.OpenComponent<Pages.ActionAttendeeGridDisplayTemplate>(30);
                body.AddComponentParameter(31, "Attendee", _bookingModel.Attendee);
                body.CloseComponent();
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(33, "div");
                body.AddAttribute(34, "class", "card-body");
                body.OpenComponent<DxFormLayout>(35);
                body.AddComponentParameter(36, "ItemCaptionAlignment", ItemCaptionAlignment.All);
                body.AddAttribute(37, "ChildContent", (RenderFragment)(layout =>
                {
                    layout.OpenComponent<DxFormLayoutItem>(38);
                    layout.AddComponentParameter(39, "Caption", "Name");
                    layout.AddAttribute(40, "ChildContent", (RenderFragment<object>)(ctx => item =>
                    {
                        item.OpenComponent<DxTextBox>(41);
                        item.AddComponentParameter(42, "Text", _bookingModel.PersonName);
                        item.AddComponentParameter(43, "ReadOnly", true);
                        item.CloseComponent();
                    }));
                    layout.CloseComponent();

                    layout.OpenComponent<DxFormLayoutItem>(45);
                    layout.AddComponentParameter(46, "Caption", "Firma");
                    layout.AddAttribute(47, "ChildContent", (RenderFragment<object>)(ctx => item =>
                    {
                        item.OpenComponent<DxTextBox>(48);
                        item.AddComponentParameter(49, "Text", _bookingModel.CompanyName);
                        item.AddComponentParameter(50, "ReadOnly", true);
                        item.CloseComponent();
                    }));
                    layout.CloseComponent();

                    layout.OpenComponent<DxFormLayoutItem>(52);
                    layout.AddComponentParameter(53, "Caption", "Status");
                    layout.AddAttribute(54, "ChildContent", (RenderFragment<object>)(ctx => item =>
                    {
                        item.OpenComponent<DxTextBox>(55);
                        // The status enum is shown through its display name rather than the raw
                        // member name.
                        item.AddComponentParameter(56, "Text", EnumHelper.GetDisplayName(_bookingModel.Attendee.Status));
                        item.AddComponentParameter(57, "ReadOnly", true);
                        item.CloseComponent();
                    }));
                    layout.CloseComponent();
                }));
                body.CloseComponent();
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(58, "div");
                body.AddAttribute(59, "class", "card mt-2");
                body.OpenElement(60, "div");
                body.AddAttribute(61, "class", "card-header");
                body.AddMarkupContent(62, "<span>Termin</span>");
                // As with the person link, the event link appears only for a positive EventId.
                if (_bookingModel.EventId > 0)
                {
                    body.OpenElement(63, "a");
                    body.AddAttribute(64, "href", "/action/event/" + _bookingModel.EventId);
                    body.AddMarkupContent(65, "<i class=\"ps-2 fas fa-fw fa-arrow-up-right-from-square\"></i>");
                    body.CloseElement();
                }
                body.CloseElement();

                body.OpenElement(67, "div");
                body.AddAttribute(68, "class", "card-body");
                body.OpenComponent<DxFormLayout>(69);
                body.AddComponentParameter(70, "ItemCaptionAlignment", ItemCaptionAlignment.All);
                body.AddAttribute(71, "ChildContent", (RenderFragment)(layout =>
                {
                    layout.OpenComponent<DxFormLayoutItem>(72);
                    layout.AddComponentParameter(73, "Caption", "Name");
                    layout.AddComponentParameter(74, "ReadOnly", true);
                    layout.AddComponentParameter(75, "ColSpanMd", 12);
                    layout.AddAttribute(76, "ChildContent", (RenderFragment<object>)(ctx => item =>
                    {
                        item.OpenComponent<DxTextBox>(77);
                        item.AddComponentParameter(78, "Text", _bookingModel.Event.Description);
                        item.CloseComponent();
                    }));
                    layout.CloseComponent();

                    layout.OpenComponent<DxFormLayoutItem>(80);
                    layout.AddComponentParameter(81, "Caption", "Start");
                    layout.AddComponentParameter(82, "BeginRow", true);
                    layout.AddComponentParameter(83, "ReadOnly", true);
                    layout.AddAttribute(84, "ChildContent", (RenderFragment<object>)(ctx => item =>
                    {
                        item.OpenComponent<DxTextBox>(85);
                        // "g" formats with the current culture's short date and short time
                        // pattern.
                        item.AddComponentParameter(86, "Text", _bookingModel.Event.StartDate.ToString("g"));
                        item.CloseComponent();
                    }));
                    layout.CloseComponent();

                    layout.OpenComponent<DxFormLayoutItem>(88);
                    layout.AddComponentParameter(89, "Caption", "Ende");
                    layout.AddComponentParameter(90, "ReadOnly", true);
                    layout.AddAttribute(91, "ChildContent", (RenderFragment<object>)(ctx => item =>
                    {
                        item.OpenComponent<DxTextBox>(92);
                        item.AddComponentParameter(93, "Text", _bookingModel.Event.EndDate.ToString("g"));
                        item.CloseComponent();
                    }));
                    layout.CloseComponent();
                }));
                body.CloseComponent();
                body.CloseElement();
                body.CloseElement();
            }

            // A message made only of whitespace does not render an alert.
            if (!string.IsNullOrWhiteSpace(_message))
            {
                body.OpenComponent<Shared.Alert>(94);
                body.AddComponentParameter(95, "Level", Shared.Alert.AlertLevel.Info);
                body.AddComponentParameter(96, "CssClass", "mt-2");
                body.AddAttribute(97, "ChildContent", (RenderFragment)(alert => alert.AddContent(98, _message)));
                body.CloseComponent();
            }
        }));
        builder.AddAttribute(99, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
        {
            footer.OpenElement(100, "div");
            footer.AddAttribute(101, "class", "d-flex gap-1");

            footer.OpenComponent<DxButton>(102);
            footer.AddComponentParameter(103, "Text", "Ausweis drucken");
            footer.AddComponentParameter(104, "Enabled", _bookingModel != null);
            footer.AddComponentParameter(105, "CssClass", "me-auto");
            footer.AddComponentParameter(106, "IconCssClass", "fas fa-fw fa-print");
            footer.AddComponentParameter(107, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddComponentParameter(108, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PrintBadge));
            footer.CloseComponent();

            footer.OpenComponent<DxButton>(110);
            footer.AddComponentParameter(111, "Text", "Einbuchen");
            // Einbuchen is enabled only when the attendee is not Present and Ausbuchen only when
            // it is, so once a booking model exists exactly one of the two can be clicked.
            footer.AddComponentParameter(112, "Enabled", _bookingModel != null && _bookingModel.Attendee.Status != AttendanceState.Present);
            footer.AddComponentParameter(113, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CheckinPerson));
            footer.CloseComponent();

            footer.OpenComponent<DxButton>(115);
            footer.AddComponentParameter(116, "Text", "Ausbuchen");
            footer.AddComponentParameter(117, "Enabled", _bookingModel != null && _bookingModel.Attendee.Status == AttendanceState.Present);
            footer.AddComponentParameter(118, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CheckoutPerson));
            footer.CloseComponent();

            footer.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Resolves the input through one of two paths and, on success, builds _bookingModel for
    /// rendering.
    /// </summary>
    private async Task OnSubmit()
    {
        _message = "";

        int badgeId = 0;
        Badge badge = null;
        EditEventDto ev = null;
        // Text starting with "INV:" is treated as an invitation code and is passed on whole,
        // prefix included; any other text is looked up as a badge number.
        if (_inputModel.BadgeNumber.StartsWith("INV:"))
        {
            if (!await InvitationService.CodeExistsAsync(_inputModel.BadgeNumber, _cts.Token))
            {
                _message = "Unbekannte Einladungsnummer.";
                return;
            }

            var invitation = await InvitationService.LoadAsync(_inputModel.BadgeNumber, _cts.Token);
            ev = await EventService.GetAsync(invitation.EventId, _cts.Token);
            // The invitation's person is matched against the loaded event's attendees; if none
            // matches, the badge is left as loaded and the shared check below decides.
            var attendee = ev.Attendees.FirstOrDefault(p => p.PersonId == invitation.PersonId);

            // The badge is searched for by person, then by attendee, and if still missing,
            // EnsureBadgeExists supplies an id that is then loaded.
            badge = await BadgeService.GetByPersonIdAsync(invitation.PersonId, _cts.Token);
            if (attendee is not null)
            {
                if (badge is null)
                {
                    badge = await BadgeService.GetByAttendeeIdAsync(attendee.Id, _cts.Token);
                }

                if (badge is null)
                {
                    badgeId = await BadgeService.EnsureBadgeExists(attendee);
                    badge = await BadgeService.GetBadgeAsync(badgeId);
                }

                // Attaching the attendee taken from this event means the name, company and status
                // shown all belong to the invited event.
                badge.Attendee = attendee;
            }
        }
        else
        {
            // Any id below 1 means no badge carries this number.
            badgeId = await BadgeService.GetIdByAsync(_inputModel.BadgeNumber, _cts.Token);

            if (badgeId < 1)
            {
                _message = "Unbekannte Ausweisnummer.";
                return;
            }

            badge = await BadgeService.GetBadgeAsync(badgeId, true, _cts.Token);
            // A badge that is known but has no attendee cannot be booked, so the lookup stops here
            // with a message.
            if (badge.Attendee is null)
            {
                _message = "Ausweis ist nicht zugewiesen.";
                return;
            }
            ev = await EventService.GetAsync(badge.Attendee.EventId, _cts.Token);
        }

        // Both paths end here: on the invitation path the badge may still be null or lack an
        // attendee, and an inactive badge gets the same message as an unassigned one.
        if (badge?.Attendee is null || !badge.IsActive)
        {
            _message = "Ausweis ist nicht zugewiesen.";
            return;
        }

        // LocationId comes from the event and is what CheckinPerson, CheckoutPerson and PrintBadge
        // later send with the badge id.
        _bookingModel = new BookingModel
        {
            PersonName = badge.Attendee.FullName,
            CompanyName = badge.Attendee.CompanyName,
            BadgeId = badge.Id,
            LocationId = ev.LocationId,
            EventId = ev.Id,
            Event = ev,
            Attendee = badge.Attendee
        };
    }

    /// <summary>
    /// Books the badge in at the event's location. On success it shows a toast and refreshes the
    /// attendee's status; on a failed result the result messages are shown, and any exception only
    /// raises an error toast, so the popup stays open.
    /// </summary>
    private async Task CheckinPerson()
    {
        try
        {
            ResultCollection messages = await BookingService.CreateBookingAsync(_bookingModel.BadgeId, _bookingModel.LocationId, Direction.In, _cts.Token);
            if (messages.IsSuccess)
            {
                Toast.ShowSuccess("Person wurde erfolgreich gebucht.");
                await RefreshAttendeeAsync();

            }
            else
            {
                Toast.ShowError(messages.Messages);
            }
        }
        catch (Exception e)
        {
            Toast.ShowError(e.Message);
        }
    }

    /// <summary>
    /// The same as CheckinPerson, but with Direction.Out.
    /// </summary>
    private async Task CheckoutPerson()
    {
        try
        {
            ResultCollection messages = await BookingService.CreateBookingAsync(_bookingModel.BadgeId, _bookingModel.LocationId, Direction.Out, _cts.Token);
            if (messages.IsSuccess)
            {
                Toast.ShowSuccess("Person wurde erfolgreich gebucht.");
                await RefreshAttendeeAsync();

            }
            else
            {
                Toast.ShowError(messages.Messages);
            }
        }
        catch (Exception e)
        {
            Toast.ShowError(e.Message);
        }
    }

    /// <summary>
    /// Reloads the event and copies Status and LastBooking onto the Attendee object already held by
    /// _bookingModel, matched by attendee id. Updating it in place means the status box, the
    /// attendee display template and the button states all show the new values on the next render.
    /// If the attendee is no longer in the event, the old values stay.
    /// </summary>
    private async Task RefreshAttendeeAsync()
    {
        var ev = await EventService.GetAsync(_bookingModel.EventId, _cts.Token);
        var attendee = ev.Attendees.FirstOrDefault(a => a.Id == _bookingModel.Attendee.Id);
        if (attendee is not null)
        {
            _bookingModel.Attendee.Status = attendee.Status;
            _bookingModel.Attendee.LastBooking = attendee.LastBooking;
        }
    }

    /// <summary>
    /// Resets the text, the message and the loaded booking, so the next submit starts from nothing.
    /// </summary>
    private void OnClosed()
    {
        _message = "";
        _inputModel.BadgeNumber = "";
        _bookingModel = null;
    }

    /// <summary>
    /// Calls the page script focusEditor with the CSS class set on the badge text box.
    /// </summary>
    private async Task OnShown()
    {
        await Js.InvokeVoidAsync("focusEditor", "focusinput");
    }

    #region Printing
    /// <summary>
    /// Reads the signed-in user from the authentication state and passes it with the badge and
    /// location to the print call; the button that calls this is enabled only once _bookingModel is
    /// set.
    /// </summary>
    private async Task PrintBadge()
    {
        ClaimsPrincipal user = (await AuthenticationStateProvider.GetAuthenticationStateAsync()).User;
        await BadgeService.PrintBadgeAsync(_bookingModel.BadgeId, _bookingModel.LocationId, user, _cts.Token);
    }
    #endregion

    #region InputModel
    /// <summary>
    /// Holds the raw text from the badge box; it starts as an empty string.
    /// </summary>
    private class InputModel
    {
        public string BadgeNumber { get; set; } = "";
    }
    #endregion

    /// <summary>
    /// Holds the result of one successful lookup: the attendee and event for display, plus the ids
    /// used for booking and printing.
    /// </summary>
    private class BookingModel
    {
        public string PersonName { get; set; }
        public string CompanyName { get; set; }
        public Attendee Attendee { get; set; }
        public EditEventDto Event { get; set; }
        public int BadgeId { get; set; }
        public int LocationId { get; set; }
        public int EventId { get; set; }
    }
}
