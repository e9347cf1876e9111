/*
 * Shows the pending person-control entries for one location, taken from the route Id, in two
 * columns: incoming and outgoing. Staff can book each entry on its own, book all entries of one
 * direction at once, delete single entries, or delete a whole column after a confirmation dialog.
 * The entries live in the State object of the injected PersonControlService. The page subscribes
 * to its OnChange event when it initialises, re-renders on every change, and unsubscribes in
 * Dispose. Bookings go through BookingService, and failures are shown as error toasts. The whole
 * page body is the Licensed fragment of a LicenseView for the PersonControl module.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using SyveTor.Components.Layout;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.License;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components.Pages.PersonControl
{
    /// <summary>
    /// Only the Admin and Superuser roles may open the page, and the :int constraint means the
    /// route matches only numeric ids.
    /// </summary>
    [Authorize(Roles = "Admin,Superuser")]
    [Layout(typeof(MainLayoutWithoutNav))]
    [Route("/personcontrol/{Id:int}")]
    public class PersonControlPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Both dialog references stay null until the Licensed fragment has rendered and its
        /// reference captures have run. The Delete buttons that call Show live in that same
        /// fragment, so they exist only after the capture.
        /// </summary>
        RequestDialog _deleteAllInDialog;
        RequestDialog _deleteAllOutDialog;

        /// <summary>
        /// Location id from the route. It filters which entries are listed, and it is the location
        /// every booking is made for.
        /// </summary>
        [Parameter] public int Id { get; set; }
        [Inject] private PersonControlService ControlService { get; set; }
        [Inject] private BookingService BookingService { get; set; }
        [Inject] private ToastService ToastService { get; set; }
        [Inject] private ILogger<PersonControlPage> Logger { get; set; }
        [Inject] private LocationService LocationService { get; set; }
        [Inject] private IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Header text; it stays empty when no listed location has the route Id.
        /// </summary>
        private string _locName;

        protected override async Task OnInitializedAsync()
        {
            // Fetches the whole location list and picks the match in memory. FirstOrDefault gives
            // null when nothing matches.
            var loc = (await LocationService.ListAsync()).FirstOrDefault(a => a.Id == Id);
            _locName = loc?.Name ?? "";
            // Dispose removes this handler. Without that, the shared state object would keep a
            // reference to this page and call it after the page is gone.
            ControlService.State.OnChange += EntryStateChanged;
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Books one entry at this location in the entry's own direction. On success the entry is
        /// marked Validated and then removed from the list. On failure it is marked Failed, stays
        /// listed and the service messages are shown. Exceptions, including a missing badge, are
        /// logged and shown as a toast without touching the entry's state.
        /// </summary>
        private async Task CheckEntry(ControlEntryDto item)
        {
            try
            {
                // An entry without a badge cannot be booked. The catch below shows this as an
                // error.
                if (!item.BadgeId.HasValue)
                    throw new InvalidDataException();

                var res = await BookingService.CreateBookingAsync(item.BadgeId.Value, Id, item.Direction);
                // For example, a result with IsSuccess false gives Failed, which is stored in the
                // state object and on the item below.
                var state = res.IsSuccess ? ControlEntryStatus.Validated : ControlEntryStatus.Failed;
                ControlService.State.SetState(item, state);
                if (!res.IsSuccess)
                {
                    // The item object itself also gets the Failed status, and the page re-renders
                    // before the toast is shown.
                    item.Status = state;
                    await InvokeAsync(StateHasChanged);
                    ToastService.ShowError(res.Messages);
                    return;
                }
                // Reached only on success. SetState(Validated) runs first, then the entry is
                // removed for its direction.
                ControlService.State.RemoveEntry(item, item.Direction);
            }
            catch (Exception e)
            {
                Logger.LogCritical(e, "Fehler beim Buchen!");
                ToastService.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Each flag is cleared while a bulk booking runs, so the Confirm button cannot start a
        /// second booking of the same entries before the first one ends.
        /// </summary>
        private bool _checkButtonInEnabled = true;
        private bool _checkButtonOutEnabled = true;

        /// <summary>
        /// Both the Confirm and Delete buttons of a column bind to this. Each is enabled only when
        /// no bulk booking for that direction is running and at least one entry exists for it at
        /// this location.
        /// </summary>
        private bool CheckButtonInEnabled => _checkButtonInEnabled && ControlService.State.GetEntries(Direction.In, Id).Any();
        private bool CheckButtonOutEnabled => _checkButtonOutEnabled && ControlService.State.GetEntries(Direction.Out, Id).Any();

        /// <summary>
        /// Disables the button and starts the bulk booking without awaiting it. The click handler
        /// returns at once, and Blazor's automatic re-render after the event shows the button
        /// disabled.
        /// </summary>
        private void CheckInCallback()
        {
            _checkButtonInEnabled = false;
            // ContinueWith runs whether the task succeeded or not. CheckEntries catches its own
            // exceptions, so the flag is reset in every case.
            CheckEntries(Direction.In, Id).ContinueWith(
                (a) =>
                {
                    _checkButtonInEnabled = true;
                    // The continuation may run outside the renderer's context, so the re-render is
                    // marshalled through InvokeAsync.
                    InvokeAsync(StateHasChanged);
                }
            );
        }

        /// <summary>
        /// Same pattern as CheckInCallback, for the outgoing column and its own flag.
        /// </summary>
        private void CheckOutCallback()
        {
            _checkButtonOutEnabled = false;
            CheckEntries(Direction.Out, Id).ContinueWith(
                (a) =>
                {
                    _checkButtonOutEnabled = true;
                    InvokeAsync(StateHasChanged);
                }
            );
        }

        /// <summary>
        /// Books all entries of one direction in a single call. The locationId argument only
        /// selects the entries, while the booking is always made for Id; both callers pass Id for
        /// both. This method does not remove or mark entries itself. It only reports failures and
        /// exceptions as toasts.
        /// </summary>
        private async Task CheckEntries(Direction direction, int? locationId)
        {
            // The entry list is read before the try block, so an exception thrown while reading it
            // is not caught here.
            var entries = ControlService.State.GetEntries(direction, locationId);
            try
            {
                var res = await BookingService.CreateBookingsAsync(entries, Id, direction);
                if (!res.IsSuccess)
                    ToastService.ShowError(res.Messages);
            }
            catch (Exception e)
            {
                Logger.LogCritical(e, "Fehler beim Buchen!");
                ToastService.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Only opens the confirmation. The user's answer arrives in OnCloseDeleteAllInRequest.
        /// </summary>
        private void DeleteAllInRequest()
        {
            _deleteAllInDialog.Show();
        }

        private void DeleteAllOutRequest()
        {
            _deleteAllOutDialog.Show();
        }

        /// <summary>
        /// The dialog passes false on cancel, which leaves the list unchanged. True clears every
        /// incoming entry for this location without booking any of them.
        /// </summary>
        private void OnCloseDeleteAllInRequest(bool submit)
        {
            if (!submit)
                return;
            ControlService.State.ClearEntries(Direction.In, Id);

        }

        /// <summary>
        /// Same as OnCloseDeleteAllInRequest, for the outgoing entries.
        /// </summary>
        private void OnCloseDeleteAllOutRequest(bool submit)
        {
            if (!submit)
                return;
            ControlService.State.ClearEntries(Direction.Out, Id);

        }

        /// <summary>
        /// Removes one entry from its direction's list without booking it.
        /// </summary>
        private void ClearEntry(ControlEntryDto item)
        {
            ControlService.State.RemoveEntry(item, item.Direction);
        }

        public void Dispose()
        {
            ControlService.State.OnChange -= EntryStateChanged;
        }

        /// <summary>
        /// The method is async void because it must match the event's handler signature. The event
        /// may be raised outside this component's render context, so the re-render goes through
        /// InvokeAsync.
        /// </summary>
        private async void EntryStateChanged(object sender, bool value)
        {
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Imports the playsound.js module on each call and invokes its playSound export. Failures
        /// are only logged, so a missing module or browser error never reaches the caller.
        /// </summary>
        public async Task PlaySound()
        {
            try
            {
                IJSObjectReference module = await JsRuntime.InvokeAsync<IJSObjectReference>("import", $"./js/playsound.js");
                await module.InvokeVoidAsync("playSound");
            }
            catch (Exception ex)
            {
                Logger.LogCritical(ex, "Exception was thrown on playsound");
            }
        }

        /// <summary>
        /// The sequence numbers identify fixed positions in the markup for Blazor's diffing. Each
        /// must stay unique within its builder and must not be computed at runtime; moving or
        /// adding elements needs new constant numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The audio element is static markup outside the license check, so it is present even
            // when the module is not licensed.
            builder.AddMarkupContent(0, "<audio id=\"sound\" src=\"sound/notification.mp3\"></audio>\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "text-center display-6 mb-5");
            builder.AddContent(3, _locName);
            builder.CloseElement();
            builder.AddMarkupContent(4, "\r\n\r\n");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex");
            // LicenseView receives the module and two fragments. The buttons, lists and dialogs
            // all sit inside Licensed.
            builder.OpenComponent<LicenseView>(7);
            builder.AddComponentParameter(8, "Module", ApplicationModule.PersonControl);
            builder.AddAttribute(9, "Licensed", (RenderFragment)(licensed =>
            {
                licensed.OpenElement(10, "div");
                licensed.AddAttribute(11, "class", "flex-fill m-2");
                licensed.OpenComponent<DxFormLayout>(12);
                licensed.AddAttribute(13, "ChildContent", (RenderFragment)(layout =>
                {
                    layout.OpenComponent<DxFormLayoutItem>(14);
                    layout.AddComponentParameter(15, "ColSpanMd", 12);
                    // The layout item's template ignores its context argument and renders the two
                    // buttons of the incoming column.
                    layout.AddAttribute(16, "Template", (RenderFragment<object>)(context => buttons =>
                    {
                        buttons.OpenComponent<DxButton>(17);
                        buttons.AddComponentParameter(18, "RenderStyle", ButtonRenderStyle.Primary);
                        buttons.AddComponentParameter(19, "SizeMode", (SizeMode?)SizeMode.Large);
                        buttons.AddComponentParameter(20, "Text", "Bestätigen");
                        buttons.AddComponentParameter(21, "IconCssClass", "fas fa-user-check btn-icon");
                        buttons.AddComponentParameter(22, "style", "margin-right: 15px;");
                        buttons.AddComponentParameter(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckInCallback));
                        buttons.AddComponentParameter(24, "Enabled", CheckButtonInEnabled);
                        buttons.CloseComponent();
                        buttons.AddMarkupContent(25, "\r\n                            ");
                        buttons.OpenComponent<DxButton>(26);
                        buttons.AddComponentParameter(27, "RenderStyle", ButtonRenderStyle.Secondary);
                        buttons.AddComponentParameter(28, "SizeMode", (SizeMode?)SizeMode.Large);
                        buttons.AddComponentParameter(29, "Text", "Löschen");
                        buttons.AddComponentParameter(30, "IconCssClass", "fas fa-trash-alt btn-icon");
                        buttons.AddComponentParameter(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAllInRequest));
                        // The Delete button shares CheckButtonInEnabled, so delete-all is also
                        // blocked while a bulk booking runs or when the list is empty.
                        buttons.AddComponentParameter(32, "Enabled", CheckButtonInEnabled);
                        buttons.CloseComponent();
                    }));
                    layout.CloseComponent();
                    layout.AddMarkupContent(33, "\r\n                    ");
                    layout.OpenComponent<DxFormLayoutGroup>(34);
                    layout.AddComponentParameter(35, "Caption", "Eingangskontrolle");
                    layout.AddComponentParameter(36, "ColSpanMd", 12);
                    layout.AddAttribute(37, "ChildContent", (RenderFragment)(group =>
                    {
                        // GetEntries already filters by direction and location. The inner check
                        // keeps any entry whose own Direction differs out of this column.
                        foreach (var entry in ControlService.State.GetEntries(Direction.In, Id))
                        {
                            if (entry.Direction == Direction.In)
                            {
                                group.OpenComponent<PersonControlCard>(38);
                                group.AddComponentParameter(39, "Item", entry);
                                // Each card gets the same single-entry handlers. The entry the
                                // card passes back decides the direction used for booking or
                                // removal.
                                group.AddComponentParameter(40, "OnCheck", EventCallback.Factory.Create<ControlEntryDto>(this, CheckEntry));
                                group.AddComponentParameter(41, "OnDelete", EventCallback.Factory.Create<ControlEntryDto>(this, ClearEntry));
                                group.CloseComponent();
                            }
                        }
                    }));
                    layout.CloseComponent();
                }));
                licensed.CloseComponent();
                licensed.CloseElement();
                licensed.AddMarkupContent(42, "\r\n\r\n            ");
                licensed.OpenElement(43, "div");
                licensed.AddAttribute(44, "class", "flex-fill m-2");
                licensed.OpenComponent<DxFormLayout>(45);
                licensed.AddAttribute(46, "ChildContent", (RenderFragment)(layout =>
                {
                    layout.OpenComponent<DxFormLayoutItem>(47);
                    layout.AddComponentParameter(48, "ColSpanMd", 12);
                    layout.AddAttribute(49, "Template", (RenderFragment<object>)(context => buttons =>
                    {
                        buttons.OpenComponent<DxButton>(50);
                        buttons.AddComponentParameter(51, "RenderStyle", ButtonRenderStyle.Primary);
                        buttons.AddComponentParameter(52, "SizeMode", (SizeMode?)SizeMode.Large);
                        buttons.AddComponentParameter(53, "Text", "Bestätigen");
                        buttons.AddComponentParameter(54, "IconCssClass", "fas fa-user-check btn-icon");
                        buttons.AddComponentParameter(55, "style", "margin-right: 15px;");
                        buttons.AddComponentParameter(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckOutCallback));
                        buttons.AddComponentParameter(57, "Enabled", CheckButtonOutEnabled);
                        buttons.CloseComponent();
                        buttons.AddMarkupContent(58, "\r\n                            ");
                        buttons.OpenComponent<DxButton>(59);
                        buttons.AddComponentParameter(60, "RenderStyle", ButtonRenderStyle.Secondary);
                        buttons.AddComponentParameter(61, "SizeMode", (SizeMode?)SizeMode.Large);
                        buttons.AddComponentParameter(62, "Text", "Löschen");
                        buttons.AddComponentParameter(63, "IconCssClass", "fas fa-trash-alt btn-icon");
                        buttons.AddComponentParameter(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAllOutRequest));
                        buttons.AddComponentParameter(65, "Enabled", CheckButtonOutEnabled);
                        buttons.CloseComponent();
                    }));
                    layout.CloseComponent();
                    layout.AddMarkupContent(66, "\r\n\r\n                    ");
                    layout.OpenComponent<DxFormLayoutGroup>(67);
                    layout.AddComponentParameter(68, "Caption", "Ausgangskontrolle");
                    layout.AddComponentParameter(69, "ColSpanMd", 12);
                    layout.AddAttribute(70, "ChildContent", (RenderFragment)(group =>
                    {
                        // Same as the incoming loop, filtered to outgoing entries.
                        foreach (var entry in ControlService.State.GetEntries(Direction.Out, Id))
                        {
                            if (entry.Direction == Direction.Out)
                            {
                                group.OpenComponent<PersonControlCard>(71);
                                group.AddComponentParameter(72, "Item", entry);
                                group.AddComponentParameter(73, "OnCheck", EventCallback.Factory.Create<ControlEntryDto>(this, CheckEntry));
                                group.AddComponentParameter(74, "OnDelete", EventCallback.Factory.Create<ControlEntryDto>(this, ClearEntry));
                                group.CloseComponent();
                            }
                        }
                    }));
                    layout.CloseComponent();
                }));
                licensed.CloseComponent();
                licensed.CloseElement();
                licensed.AddMarkupContent(75, "\r\n\r\n            ");
                licensed.OpenComponent<RequestDialog>(76);
                licensed.AddComponentParameter(77, "OnClose", EventCallback.Factory.Create<bool>(this, OnCloseDeleteAllInRequest));
                licensed.AddComponentParameter(78, "Title", "ALLE eingehenden Anfragen löschen");
                licensed.AddAttribute(79, "ChildContent", (RenderFragment)(dialog =>
                {
                    dialog.AddMarkupContent(80, "<p>Möchten Sie ALLE eingehenden Anfragen löschen?</p>");
                }));
                // This capture fills _deleteAllInDialog on render, which DeleteAllInRequest needs
                // before it can call Show.
                licensed.AddComponentReferenceCapture(81, value => _deleteAllInDialog = (RequestDialog)value);
                licensed.CloseComponent();
                licensed.AddMarkupContent(82, "\r\n\r\n            ");
                licensed.OpenComponent<RequestDialog>(83);
                licensed.AddComponentParameter(84, "OnClose", EventCallback.Factory.Create<bool>(this, OnCloseDeleteAllOutRequest));
                licensed.AddComponentParameter(85, "Title", "ALLE ausgehenden Anfragen löschen");
                licensed.AddAttribute(86, "ChildContent", (RenderFragment)(dialog =>
                {
                    dialog.AddMarkupContent(87, "<p>Möchten Sie ALLE ausgehenden Anfragen löschen?</p>");
                }));
                // Fills _deleteAllOutDialog in the same way for DeleteAllOutRequest.
                licensed.AddComponentReferenceCapture(88, value => _deleteAllOutDialog = (RequestDialog)value);
                licensed.CloseComponent();
            }));
            // Without a license only the module error component renders, so no buttons or dialogs
            // exist and the dialog fields stay null.
            builder.AddAttribute(89, "NotLicensed", (RenderFragment)(notLicensed =>
            {
                notLicensed.OpenComponent<_LicenseModuleError>(90);
                notLicensed.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
