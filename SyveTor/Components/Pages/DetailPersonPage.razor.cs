/*
 * Shows one person's details on an authorized route and lets the user block or unblock the person
 * and create a bookings report for a date range. OnParametersSetAsync calls LoadValue, which
 * fetches the person and an activity entry through PersonService, builds the change-log and
 * activity-log filters for that person, sets _loaded and re-renders. BuildRenderTree is written by
 * hand and picks one of three states: a loaded person, a failed load (_loaded set but no value),
 * or a loading indicator. The _showBlockDialog and _showPopup flags drive the block dialog and the
 * report popup. Closing the dialog with submit reloads the person, and submitting the popup's form
 * runs ExecuteReport.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components.Pages;

/// <summary>
/// Stellt eine Detailansicht für eine <see cref="PersonDetailsDto"/> dar.
/// </summary>
[Authorize]
[Route("/detail/person/{Id:int}")]
public class DetailPersonPage : ComponentBase
{
    /// <summary>
    /// Bound from the route segment; it is also the ID passed to the report, the edit link and the
    /// error message, so these use the requested ID rather than the ID of the loaded person.
    /// </summary>
    [Parameter]
    public int Id { get; set; }

    [Parameter]
    public int CompanyId { get; set; }

    /// <summary>
    /// A single instance is reused for every report run, which is why ExecuteReport clears its
    /// parameter list before adding new entries.
    /// </summary>
    private readonly ReportDto _currentReport = new ReportDto
    {
        FileName = "default_personbookings.frx",
        Name = "Personen-Buchungen",
    };

    /// <summary>
    /// Bound to the popup's form; the two date editors write into it directly through their
    /// DateChanged callbacks.
    /// </summary>
    private ReportModel _model = new ReportModel();

    private class ReportModel
    {
        /// <summary>
        /// Evaluated when the model is created, so the range stays as it was when the page was
        /// first built until the user changes it. AddMonths clamps the day: on the 31st of a month
        /// that follows a 30-day month, From becomes the 30th.
        /// </summary>
        public DateTime From { get; set; } = DateTime.Today.AddMonths(-1);
        public DateTime To { get; set; } = DateTime.Today;
    }

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private ToastService ToastService { get; set; } = default!;

    [Inject]
    private PersonService Service { get; set; } = default!;

    [Inject]
    private ReportService ReportService { get; set; } = default!;

    [Inject]
    private IJSRuntime Js { get; set; } = default!;

    [Inject]
    private ILogger<DetailPersonPage> Logger { get; set; } = default!;

    /// <summary>
    /// Null until LoadValue gets a person; BuildRenderTree branches on it, and each tab lambda
    /// reads it at render time.
    /// </summary>
    private PersonDetailsDto? _value = null!;
    /// <summary>
    /// Shown in the block tab as a reason with its date and executor, but only when the service
    /// returned one.
    /// </summary>
    private ActivityEntry? _entry = null!;
    /// <summary>
    /// Both filters are created in LoadValue only when a person was found, and the filter boxes and
    /// grids in the tabs share the same instances.
    /// </summary>
    private ActivityLogFilter _activityLogFilter = null!;
    private ChangeLogFilter _changeLogFilter = null!;
    /// <summary>
    /// Separates "still loading" from "load finished without a person", so a null _value can show
    /// either the spinner or the error alert.
    /// </summary>
    private bool _loaded = false;
    private bool _showBlockDialog = false;
    private bool _showPopup = false;

    /// <summary>
    /// OnClose handler of PersonBlockDialog. The flag is cleared first so that the next render
    /// removes the dialog.
    /// </summary>
    private async Task CloseBlockDialog(bool submit)
    {
        _showBlockDialog = false;

        if (submit)
        {
            // A submitted dialog has changed the block state, so the person and entry are fetched
            // again; LoadValue re-renders by itself.
            await LoadValue(Id);
        }
        else
        {
            // A cancel changes no data, so only a re-render is needed to remove the dialog.
            await InvokeAsync(StateHasChanged);
        }
    }

    private void ShowBlockDialog()
    {
        _showBlockDialog = true;
        // The returned task is discarded, so this method stays synchronous for its click handler.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Runs on each parameter change, so moving to another person ID on the same component instance
    /// loads that person again.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        try
        {
            await LoadValue(Id);
        }
        catch (Exception)
        {
            // Only the ID is logged. Setting _loaded afterwards turns the loading indicator into
            // the "could not load" alert, unless a person from an earlier load is still held in
            // _value.
            Logger.LogWarning("PersonDetailPage: Die Person mit der ID '{id}' konnte nicht geladen werden.", Id);
            _loaded = true;
        }
    }

    /// <summary>
    /// The service returns the person and the entry as a tuple, and both are assigned together; a
    /// null person still counts as a completed load.
    /// </summary>
    private async Task LoadValue(int personId)
    {
        (_value, _entry) = await Service.GetPersonDetails(personId);

        if (_value is not null)
        {
            // Both logs are limited to this person by reference and object type, so the filter
            // boxes in the tabs can run with their object filter turned off.
            _activityLogFilter = new() { ObjectReference = _value.Id, ObjectType = ObjectType.Person };
            _changeLogFilter = new() { ObjectReference = _value.Id, ObjectType = ObjectType.Person };
        }

        _loaded = true;

        // Marshals the re-render onto the renderer's context, because the awaited service call may
        // have resumed elsewhere.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Submit handler of the popup's form. Parameters are rebuilt on each run, so changing the
    /// dates and submitting again creates a new report with the new range.
    /// </summary>
    private async Task ExecuteReport()
    {
        try
        {
            _currentReport.Params.Clear();
            _currentReport.Params.Add(new ReportParam("ID", Id));
            _currentReport.Params.Add(new ReportParam("From", _model.From));
            _currentReport.Params.Add(new ReportParam("To", _model.To));
            // Called synchronously; the returned string is treated as an address to open. An empty
            // or null result shows neither a toast nor a window.
            var result = ReportService.SaveReport(_currentReport.FileName, _currentReport.Params, ReportType.Internal);

            if (!string.IsNullOrEmpty(result))
            {
                ToastService.ShowSuccess($"Report '{_currentReport.Name}' wurde erfolgreich erstellt.");
                // Calls the browser's window.open with a new tab as target. The popup itself is
                // not closed here.
                await Js.InvokeVoidAsync("open", result, "_blank");
            }
        }
        catch (Exception e)
        {
            // Any failure while building parameters, saving or opening ends up here, and only the
            // exception message reaches the user.
            ToastService.ShowError(e.Message);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed constants, each unique in this method, and the diff uses them to
    /// match frames between renders. New frames need their own unused numbers, and existing ones
    /// must not be renumbered depending on conditions.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card");
        builder.AddAttribute(6, "style", "margin-bottom: 7px");

        builder.OpenElement(7, "h3");
        builder.AddAttribute(8, "class", "card-header");
        builder.AddMarkupContent(9, "\r\n                Person anzeigen\r\n");
        // If the person is both blocked and deleted, only the "blocked" icon appears, because the
        // deleted check is an else branch.
        if (_value is not null)
        {
            if (_value.IsBlocked)
            {
                builder.AddMarkupContent(10, "<span class=\"fas fa-ban text-danger\" title=\"Gesperrt\"></span>");
            }
            else if (_value.IsDeleted)
            {
                builder.AddMarkupContent(11, "<span class=\"fas fa-ban text-danger\" title=\"Gelöscht\"></span>");
            }
        }
        builder.CloseElement();

        builder.AddMarkupContent(12, "\r\n            ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "card-body");

        if (_value is not null)
        {
            // This paragraph stays open past the name line: the activity-policy button below is
            // placed inside it, and it is closed only after that button.
            builder.OpenElement(15, "p");
            builder.OpenElement(16, "small");
            builder.AddMarkupContent(17, "\r\n                            Id: ");
            builder.OpenElement(18, "b");
            builder.AddContent(19, _value.Id.ToString());
            builder.CloseElement();
            builder.AddContent(20, ", Name: ");
            builder.OpenElement(21, "b");
            builder.AddContent(22, _value.FullName);
            builder.CloseElement();
            builder.CloseElement();

            // For deleted persons the bookings button is not rendered at all, so the report popup
            // cannot be opened for them.
            if (!_value.IsDeleted)
            {
                builder.OpenComponent<AuthorizeView>(23);
                builder.AddComponentParameter(24, "Policy", "CanViewPersonActivity");
                // ChildContent of AuthorizeView renders only for users who meet the policy; no
                // NotAuthorized fallback is given here, so others see no button.
                builder.AddAttribute(25, "ChildContent", (RenderFragment<AuthenticationState>)(context => builder2 =>
                {
                    builder2.OpenElement(26, "span");
                    builder2.AddAttribute(27, "class", "float-end");
                    builder2.OpenComponent<DxButton>(28);
                    builder2.AddComponentParameter(29, "IconCssClass", "fas fa-file-arrow-down btn-icon");
                    builder2.AddComponentParameter(30, "Text", "Buchungsliste");
                    // Only sets the flag; the EventCallback tied to this component re-renders
                    // afterwards, which makes the popup visible.
                    builder2.AddComponentParameter(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showPopup = true; }));
                    builder2.AddComponentParameter(32, "RenderStyle", ButtonRenderStyle.Secondary);
                    builder2.AddComponentParameter(33, "RenderStyleMode", ButtonRenderStyleMode.Outline);
                    builder2.CloseComponent();
                    builder2.CloseElement();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Every tab below reads _value without a null check; this is sound only because the
            // whole tab block sits inside the _value is not null branch.
            builder.OpenComponent<DxTabs>(34);
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(builder2 =>
            {
                // Stammdaten
                builder2.OpenComponent<DxTabPage>(36);
                builder2.AddComponentParameter(37, "Text", "Stammdaten");
                builder2.AddComponentParameter(38, "TabIconCssClass", "fas fa-id-card");
                builder2.AddAttribute(39, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenElement(40, "div");
                    builder3.AddAttribute(41, "class", "p-3");
                    // A deleted person gets a notice instead of the detail view, while the tab
                    // itself stays enabled.
                    if (_value.IsDeleted)
                    {
                        builder3.OpenComponent<Alert>(42);
                        builder3.AddComponentParameter(43, "Level", Alert.AlertLevel.Danger);
                        builder3.AddAttribute(44, "ChildContent", (RenderFragment)(builder4 =>
                        {
                            builder4.AddMarkupContent(45, "Diese Person wurde gelöscht.");
                        }));
                        builder3.CloseComponent();
                    }
                    else
                    {
                        builder3.OpenComponent<PersonDetailsView>(46);
                        builder3.AddComponentParameter(47, "Value", _value);
                        builder3.CloseComponent();
                    }
                    builder3.CloseElement();
                }));
                builder2.CloseComponent();

                builder2.AddMarkupContent(48, "\r\n\r\n                        ");

                // Sperre
                builder2.OpenComponent<DxTabPage>(49);
                builder2.AddComponentParameter(50, "Text", "Sperre");
                // The block, security and changes tabs are disabled for deleted persons; the
                // activity tab has no Enabled setting and stays usable.
                builder2.AddComponentParameter(51, "Enabled", !_value.IsDeleted);
                builder2.AddComponentParameter(52, "TabIconCssClass", "fas fa-unlock-alt");
                builder2.AddAttribute(53, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenElement(54, "div");
                    builder3.AddAttribute(55, "class", "p-3");
                    builder3.OpenElement(56, "div");
                    builder3.AddAttribute(57, "class", "text-center mb-1");
                    if (_value.IsBlocked)
                    {
                        builder3.OpenComponent<Alert>(58);
                        builder3.AddComponentParameter(59, "Level", Alert.AlertLevel.Danger);
                        builder3.AddAttribute(60, "ChildContent", (RenderFragment)(builder4 =>
                        {
                            builder4.AddMarkupContent(61, "\r\n                                            Die Person ist gesperrt!\r\n                                        ");
                        }));
                        builder3.CloseComponent();
                    }
                    else
                    {
                        builder3.OpenComponent<Alert>(62);
                        builder3.AddComponentParameter(63, "Level", Alert.AlertLevel.Success);
                        builder3.AddAttribute(64, "ChildContent", (RenderFragment)(builder4 =>
                        {
                            builder4.AddMarkupContent(65, "\r\n                                            Die Person ist ");
                            builder4.AddMarkupContent(66, "<b>nicht</b> gesperrt!\r\n                                        ");
                        }));
                        builder3.CloseComponent();
                    }
                    builder3.CloseElement();

                    if (_entry is not null)
                    {
                        builder3.OpenElement(67, "div");
                        builder3.AddAttribute(68, "class", "mb-3");
                        builder3.AddMarkupContent(69, "\r\n                                        Grund:\r\n                                        ");
                        builder3.OpenElement(70, "textarea");
                        builder3.AddAttribute(71, "value", _entry.Message);
                        builder3.AddAttribute(72, "class", "form-control");
                        builder3.AddAttribute(73, "rows", "3");
                        builder3.AddAttribute(74, "disabled");
                        builder3.CloseElement();
                        builder3.AddMarkupContent(75, "\r\n                                        ");
                        builder3.OpenElement(76, "small");
                        builder3.AddContent(77, _entry.DateTime.ToLongDateString());
                        builder3.AddContent(78, " von ");
                        builder3.AddContent(79, _entry.Executor);
                        builder3.CloseElement();
                        builder3.CloseElement();
                    }

                    builder3.OpenElement(80, "div");
                    builder3.AddAttribute(81, "class", "b-1");
                    builder3.OpenComponent<DxButton>(82);
                    // The same button blocks or unblocks; its caption follows the current state,
                    // and it only opens the dialog that does the work.
                    builder3.AddComponentParameter(83, "Text", _value.IsBlocked ? "Entsperren" : "Sperren");
                    builder3.AddComponentParameter(84, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => { ShowBlockDialog(); }));
                    builder3.AddComponentParameter(85, "IconCssClass", "fas fa-unlock-alt btn-icon");
                    builder3.AddComponentParameter(86, "RenderStyle", ButtonRenderStyle.Secondary);
                    builder3.CloseComponent();
                    builder3.CloseElement();

                    // The dialog is mounted only while the flag is set, so each opening creates a
                    // fresh PersonBlockDialog instance.
                    if (_showBlockDialog)
                    {
                        builder3.OpenComponent<PersonBlockDialog>(87);
                        builder3.AddComponentParameter(88, "Id", _value.Id);
                        // Routes the dialog's bool result to CloseBlockDialog, where true triggers
                        // a reload.
                        builder3.AddComponentParameter(89, "OnClose", EventCallback.Factory.Create<bool>(this, CloseBlockDialog));
                        builder3.CloseComponent();
                    }
                    builder3.CloseElement();
                }));
                builder2.CloseComponent();

                builder2.AddMarkupContent(90, "\r\n\r\n                        ");

                // Sicherheit
                builder2.OpenComponent<DxTabPage>(91);
                builder2.AddComponentParameter(92, "Text", "Sicherheit");
                builder2.AddComponentParameter(93, "Enabled", !_value.IsDeleted);
                builder2.AddComponentParameter(94, "TabIconCssClass", "fas fa-shield-alt");
                builder2.AddAttribute(95, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenElement(96, "div");
                    builder3.AddAttribute(97, "class", "p-3");
                    // Cascades the person ID by type without a name, so DocumentStateView can
                    // receive it as an int cascading parameter instead of a normal parameter.
                    builder3.OpenComponent<CascadingValue<int>>(98);
                    builder3.AddComponentParameter(99, "Value", _value.Id);
                    builder3.AddComponentParameter(100, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<DocumentStateView>(101);
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                }));
                builder2.CloseComponent();

                builder2.AddMarkupContent(102, "\r\n\r\n                        ");

                // Änderungen
                builder2.OpenComponent<AuthorizeView>(103);
                // Authorized users get the full changes tab; others get a disabled tab of the same
                // name with a tooltip, so the tab strip keeps the same headers for everyone.
                builder2.AddComponentParameter(104, "Policy", "CanViewPersonChanges");
                builder2.AddAttribute(105, "Authorized", (RenderFragment<AuthenticationState>)(context => builder3 =>
                {
                    builder3.OpenComponent<DxTabPage>(106);
                    builder3.AddComponentParameter(107, "Text", "Änderungen");
                    builder3.AddComponentParameter(108, "Enabled", !_value.IsDeleted);
                    builder3.AddComponentParameter(109, "TabIconCssClass", "fas fa-history");
                    builder3.AddAttribute(110, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenElement(111, "div");
                        builder4.AddAttribute(112, "class", "p-3");
                        // The branch depends on the route ID rather than on the loaded person, so
                        // a positive ID shows the filter box and grid bound to _changeLogFilter.
                        if (Id > 0)
                        {
                            builder4.OpenComponent<ChangeLogFilterBox>(113);
                            builder4.AddComponentParameter(114, "Filter", _changeLogFilter);
                            builder4.AddComponentParameter(115, "ObjectFilterEnabled", false);
                            builder4.CloseComponent();
                            builder4.AddMarkupContent(116, "\r\n                                            ");
                            builder4.OpenComponent<ChangeLogGrid>(117);
                            builder4.AddComponentParameter(118, "Filter", _changeLogFilter);
                            builder4.AddComponentParameter(119, "ObjectColumnEnabled", false);
                            builder4.CloseComponent();
                        }
                        else
                        {
                            builder4.OpenComponent<Alert>(120);
                            builder4.AddComponentParameter(121, "Level", Alert.AlertLevel.Primary);
                            builder4.AddAttribute(122, "ChildContent", (RenderFragment)(builder5 =>
                            {
                                builder5.AddMarkupContent(123, "\r\n                                                Die Person hat keine Änderungen\r\n                                            ");
                            }));
                            builder4.CloseComponent();
                        }
                        builder4.CloseElement();
                    }));
                    builder3.CloseComponent();
                }));
                builder2.AddAttribute(124, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => builder3 =>
                {
                    builder3.OpenComponent<DxTabPage>(125);
                    builder3.AddComponentParameter(126, "Text", "Änderungen");
                    builder3.AddComponentParameter(127, "TabIconCssClass", "fas fa-history");
                    builder3.AddComponentParameter(128, "Enabled", false);
                    builder3.AddComponentParameter(129, "Tooltip", "Sie haben nicht die Berechtigungen diese Daten zu sehen.");
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();

                builder2.AddMarkupContent(130, "\r\n\r\n                        ");

                // Aktivität
                builder2.OpenComponent<AuthorizeView>(131);
                // Uses the same policy as the bookings button in the header, so users who lack it
                // see neither the button nor this tab's content.
                builder2.AddComponentParameter(132, "Policy", "CanViewPersonActivity");
                builder2.AddAttribute(133, "Authorized", (RenderFragment<AuthenticationState>)(context => builder3 =>
                {
                    builder3.OpenComponent<DxTabPage>(134);
                    builder3.AddComponentParameter(135, "Text", "Aktivität");
                    builder3.AddComponentParameter(136, "TabIconCssClass", "fas fa-clock");
                    builder3.AddAttribute(137, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenElement(138, "div");
                        builder4.AddAttribute(139, "class", "p-3");
                        if (Id > 0)
                        {
                            builder4.OpenComponent<ActivityLogFilterBox>(140);
                            builder4.AddComponentParameter(141, "Filter", _activityLogFilter);
                            builder4.AddComponentParameter(142, "ObjectFilterEnabled", false);
                            builder4.CloseComponent();
                            builder4.AddMarkupContent(143, "\r\n                                            ");
                            builder4.OpenComponent<ActivityLogGrid>(144);
                            builder4.AddComponentParameter(145, "Filter", _activityLogFilter);
                            // Unlike the change-log grid, this grid keeps its object column turned
                            // on, while the company column is turned off.
                            builder4.AddComponentParameter(146, "ObjectColumnEnabled", true);
                            builder4.AddComponentParameter(147, "CompanyColumnEnabled", false);
                            builder4.CloseComponent();
                        }
                        else
                        {
                            builder4.AddMarkupContent(148, "<div class=\"alert alert-primary\" role=\"alert\">\r\n                                                Diese Person hat keine Aktivität\r\n                                            </div>");
                        }
                        builder4.CloseElement();
                    }));
                    builder3.CloseComponent();
                }));
                builder2.AddAttribute(149, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => builder3 =>
                {
                    builder3.OpenComponent<DxTabPage>(150);
                    builder3.AddComponentParameter(151, "Text", "Aktivität");
                    builder3.AddComponentParameter(152, "TabIconCssClass", "fas fa-clock");
                    builder3.AddComponentParameter(153, "Enabled", false);
                    builder3.AddComponentParameter(154, "Tooltip", "Sie haben nicht die Berechtigungen diese Daten zu sehen.");
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else if (_loaded)
        {
            // Reached only after a load finished without a person, including the case where
            // OnParametersSetAsync caught an exception.
            builder.OpenComponent<Alert>(155);
            builder.AddComponentParameter(156, "Level", Alert.AlertLevel.Danger);
            builder.AddAttribute(157, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.AddMarkupContent(158, "\r\n                        Konnte die Person mit Id: ");
                builder2.OpenElement(159, "b");
                builder2.AddContent(160, Id);
                builder2.CloseElement();
                builder2.AddMarkupContent(161, " nicht laden!\r\n                    ");
            }));
            builder.CloseComponent();
        }
        else
        {
            // Shown while the first load is still pending, before _loaded becomes true.
            builder.OpenComponent<Loading>(162);
            builder.CloseComponent();
        }

        // These three calls close the card, the column and the row opened at the top, in reverse
        // order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(163, "\r\n\r\n    ");
        builder.OpenElement(164, "div");
        builder.AddAttribute(165, "class", "col-12");
        builder.AddAttribute(166, "style", "margin-top: 5px;");

        builder.OpenComponent<DxButton>(167);
        builder.AddComponentParameter(168, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(169, "IconCssClass", "fas fa-plus btn-icon");
        builder.AddComponentParameter(170, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => { Nav.NavigateTo("/edit/person"); }));
        builder.AddComponentParameter(171, "Text", "Neu");
        builder.AddComponentParameter(172, "style", "margin-right: 5px");
        builder.CloseComponent();

        builder.AddMarkupContent(173, "\r\n        ");
        builder.OpenComponent<DxButton>(174);
        builder.AddComponentParameter(175, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(176, "IconCssClass", "fas fa-pen btn-icon");
        // The null-conditional comparison is false both when no person is loaded and when the
        // person is deleted, so editing is possible only for a loaded, non-deleted person.
        builder.AddComponentParameter(177, "Enabled", _value?.IsDeleted == false);
        // Navigates with the route ID, so the edit page gets the same ID that was requested here.
        builder.AddComponentParameter(178, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => { Nav.NavigateTo($"/edit/person/{Id}"); }));
        builder.AddComponentParameter(179, "Text", "Bearbeiten");
        builder.AddComponentParameter(180, "style", "margin-right: 5px");
        builder.CloseComponent();

        builder.AddMarkupContent(181, "\r\n        ");
        builder.OpenComponent<DxButton>(182);
        builder.AddComponentParameter(183, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(184, "IconCssClass", "fas fa-chevron-left btn-icon");
        builder.AddComponentParameter(185, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => { Nav.NavigateTo("/persons"); }));
        builder.AddComponentParameter(186, "Text", "Personen");
        builder.AddComponentParameter(187, "style", "margin-right: 5px");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(188, "\r\n\r\n");
        builder.OpenComponent<DxPopup>(189);
        builder.AddComponentParameter(190, "HeaderText", "Buchungsliste");
        builder.AddComponentParameter(191, "ShowFooter", true);
        // With outside clicks ignored, the popup closes only through its own controls, which
        // report the change through VisibleChanged.
        builder.AddComponentParameter(192, "CloseOnOutsideClick", false);
        builder.AddComponentParameter(193, "Visible", _showPopup);
        // Two-way binding: the popup reports its own closing here, so _showPopup does not stay
        // true after the user dismisses it.
        builder.AddComponentParameter(194, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _showPopup = value; }));
        builder.AddAttribute(195, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(popup => builder2 =>
        {
            builder2.AddMarkupContent(196, "<div>Hier können Sie die Zeitspanne für die Liste aller Buchungen zu dieser Person bestimmen.</div>\r\n        <hr>\r\n        ");
            builder2.OpenComponent<EditForm>(197);
            // OnSubmit runs the handler without the automatic validation that OnValidSubmit would
            // perform, so any From/To pair, even a reversed one, reaches ExecuteReport.
            builder2.AddComponentParameter(198, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, ExecuteReport));
            builder2.AddComponentParameter(199, "Model", _model);
            // This id ties the form to the submit button in the footer template, which is rendered
            // outside the form element.
            builder2.AddComponentParameter(200, "id", "reportForm");
            builder2.AddAttribute(201, "ChildContent", (RenderFragment<EditContext>)(formContext => builder3 =>
            {
                builder3.AddMarkupContent(202, "<label>Von</label>\r\n            ");
                builder3.OpenComponent<DxDateEdit<DateTime>>(203);
                builder3.AddComponentParameter(204, "Date", _model.From);
                builder3.AddComponentParameter(205, "DateChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime value) => { _model.From = value; }));
                // The expression tells the editor which model field it edits; the value itself
                // flows through Date and DateChanged.
                builder3.AddComponentParameter(206, "DateExpression", (Expression<Func<DateTime>>)(() => _model.From));
                builder3.CloseComponent();
                builder3.AddMarkupContent(207, "\r\n            ");
                builder3.AddMarkupContent(208, "<label>Bis</label>\r\n            ");
                builder3.OpenComponent<DxDateEdit<DateTime>>(209);
                builder3.AddComponentParameter(210, "Date", _model.To);
                builder3.AddComponentParameter(211, "DateChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime value) => { _model.To = value; }));
                builder3.AddComponentParameter(212, "DateExpression", (Expression<Func<DateTime>>)(() => _model.To));
                builder3.CloseComponent();
            }));
            builder2.CloseComponent();
        }));
        builder.AddAttribute(213, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(popup => builder2 =>
        {
            // The HTML form attribute makes this button submit the form with the matching id, even
            // though the footer is not inside the form's markup.
            builder2.AddMarkupContent(214, "<button class=\"btn btn-primary\" type=\"submit\" form=\"reportForm\">Erzeugen</button>");
        }));
        builder.CloseComponent();
    }
}
