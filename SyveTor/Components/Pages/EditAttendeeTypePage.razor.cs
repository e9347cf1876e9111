/*
 * Renders an admin-only page for editing an attendee type, chosen by an optional integer route id.
 * The render tree is built by hand: a card hosting AttendeeTypeForm with that id and its buttons
 * shown, a back button, and a dialog asking whether to discard unsaved changes. The back button
 * and a confirmed dialog close both end in BackRequest, which steps back in browser history.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Localization;
using SyveTor.Services;

namespace SyveTor.Components.Pages;

/// <summary>
/// On the bare /edit/type/ route no Id is bound, so Id keeps its default of 0 when handed to the
/// form.
/// </summary>
[Authorize(Roles = "Admin")]
[Route("/edit/type/")]
[Route("/edit/type/{Id:int}")]
public class EditAttendeeTypePage : ComponentBase
{
    private const string FORM_ID = "attendeetype-form";
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private ToastService Toaster { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    [Parameter] public int Id { get; set; }
    private RequestDialog _discardChangesDialog = null!;

    private void OnDialogClose(bool submit)
    {
        // Only a true result from the dialog leads back; any other close leaves the page as it is.
        if (!submit)
        {
            return;
        }

        BackRequest(false);
    }

    private void BackRequest(bool showDialog)
    {
        // Navigation uses the browser's history.back through JS interop, so the target is whatever
        // page the browser history holds.
        Js.InvokeAsync<string>("history.back");
    }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders; keep
    /// each one constant and unique when editing, including those inside ChildContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Card holding the attendee type form
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card");
        builder.AddAttribute(6, "style", "margin-bottom: 7px");
        builder.AddMarkupContent(7, "<h4 class=\"card-header\">Besuchertyp</h4>\r\n            ");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "card-body");
        builder.OpenComponent<AttendeeTypeForm>(10);
        builder.AddComponentParameter(11, "Id", Id);
        builder.AddComponentParameter(12, "ShowButtons", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n");

        // Back button
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "col-12");
        builder.AddAttribute(16, "style", "margin-top: 5px;");
        builder.OpenComponent<DxButton>(17);
        builder.AddComponentParameter(18, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(19, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => BackRequest(true)));
        builder.AddComponentParameter(20, "Text", "Zurück");
        builder.AddComponentParameter(21, "style", "margin-right: 5px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n\r\n");

        // Discard changes dialog
        builder.OpenComponent<RequestDialog>(23);
        builder.AddComponentParameter(24, "OnClose", EventCallback.Factory.Create<bool>(this, OnDialogClose));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(26, "\r\n    Wollen Sie alle ungespeicherte Änderungen ");
            content.AddMarkupContent(27, "<b>verwerfen</b>?\r\n");
        }));
        // The field is set once the dialog is rendered, so it stays null until then despite the
        // null! initializer.
        builder.AddComponentReferenceCapture(28, value => _discardChangesDialog = (RequestDialog)value);
        builder.CloseComponent();
    }
}
