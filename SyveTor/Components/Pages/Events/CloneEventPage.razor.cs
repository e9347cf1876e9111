/*
 * Confirmation page at /clone/event/{Id} that loads one event, shows its description with "Ja" and
 * "Nein" buttons, and on "Ja" asks the event service to duplicate it. OnInitializedAsync fetches
 * the event, and a ServiceException shows an error toast and sends the user back to /events.
 * Rendering depends on _value and _loaded together. The buttons appear only once an event is
 * loaded, and the not-found alert appears only when loading finished without an event. Confirming
 * opens the edit page for the Id the clone call returns, or the original event's edit page if
 * cloning fails.
 */
#region

using System.ComponentModel.DataAnnotations;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;

#endregion

namespace SyveTor.Components.Pages.Events;

[Authorize]
[Route("/clone/event/{Id:int}")]
public class CloneEventPage : ComponentBase
{
    #region Fields

    /// <summary>
    /// Event fetched for Id. It stays null while loading, after a service error, and when the
    /// service returns no event.
    /// </summary>
    private EditEventDto _value;

    /// <summary>
    /// Set only after the service call returns without throwing, so a null _value with _loaded true
    /// means "not found" rather than "still loading".
    /// </summary>
    private bool _loaded;

    #endregion

    #region Properties

    [Parameter] public int Id { get; set; }

    [Inject] private ToastService ToastService { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; }

    [Inject] private EventEditService EventService { get; set; }

    #endregion

    #region Lifecycle Handlers

    protected override async Task OnInitializedAsync()
    {
        try
        {
            _value = await EventService.GetEventViaIdAsync(Id);
            _loaded = true;
        }
        catch (ServiceException ex)
        {
            // _loaded stays false here, so no not-found alert renders while the page leaves for
            // the event list.
            ToastService.ShowError(ex.Message);
            NavigationManager.NavigateTo("/events");
        }
    }

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Event duplizieren</h3>\r\n");
        builder.AddMarkupContent(1, "<p>Wollen Sie das Event duplizieren?</p>");

        // While loading, or after a failed load, neither branch runs and only the heading and the
        // question are shown.
        if (_value is not null)
        {
            builder.OpenElement(2, "div");
            builder.OpenElement(3, "span");
            builder.AddContent(4, _value.Description);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n        <br>");
            builder.CloseElement();

            builder.OpenElement(6, "div");

            builder.OpenComponent<DxButton>(7);
            builder.AddComponentParameter(8, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CloneEvent));
            builder.AddAttribute(9, "ChildContent",
                (RenderFragment<RenderFragment>)(context => content => content.AddContent(10, "Ja")));
            builder.CloseComponent();

            builder.AddMarkupContent(11, "\r\n        ");

            builder.OpenComponent<DxButton>(12);
            builder.AddComponentParameter(13, "RenderStyle", ButtonRenderStyle.Danger);
            builder.AddComponentParameter(14, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
            builder.AddAttribute(15, "ChildContent",
                (RenderFragment<RenderFragment>)(context => content => content.AddContent(16, "Nein")));
            builder.CloseComponent();

            builder.CloseElement();
        }
        else if (_loaded)
        {
            builder.OpenComponent<Alert>(17);
            builder.AddComponentParameter(18, "Level", Alert.AlertLevel.Danger);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(20, "\r\n        Der Termin mit der ID: ");
                content.OpenElement(21, "b");
                content.AddContent(22, Id);
                content.CloseElement();
                content.AddMarkupContent(23, " konnte nicht gefunden werden!\r\n    ");
            }));
            builder.CloseComponent();
        }
    }

    #endregion

    #region Private Methods

    private async Task CloneEvent()
    {
        ValueResult<int> result = await EventService.CloneEventAsync(Id);
        // A warning does not stop the flow. The toast is shown and navigation to the returned
        // event still happens below.
        if (result.Status == ResultStatus.Warning)
        {
            ToastService.ShowWarning(result.Message);
        }

        // On failure result.Value is ignored and the user returns to the edit page of the event
        // that was to be copied.
        if (result.Status == ResultStatus.Fail)
        {
            ToastService.ShowError(result.Message);
            NavigationManager.NavigateTo($"/edit/event/{Id}");
            return;
        }

        // Opens the edit page of the Id the service returned. For example, a Value of 57 leads to
        // /edit/event/57.
        NavigationManager.NavigateTo($"/edit/event/{result.Value}");
    }

    private void CancelClicked()
    {
        NavigationManager.NavigateTo("/events");
    }

    #endregion
}
