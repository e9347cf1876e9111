/*
 * Wraps a PersonForm in a FormDialog and forwards the dialog's close result to the parent through
 * OnClose. The FormDialog instance is captured during rendering into _editDialog, so Show can only
 * be called after the first render. BackRequest and OnDialogClose form a discard-changes flow.
 * With showDialog set, a confirmation dialog opens first. Otherwise BackRequest navigates to the
 * company edit page when CompanyId is positive, or back in browser history.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class PersonEditDialog : ComponentBase
{
    private const string FORM_ID = "person-form";

    [Parameter]
    public EventCallback<bool> OnClose { get; set;}

    [Inject]
    private CompanyService CompanyService { get; set; } = default!;

    private int Id { get; set; }
    [Parameter]
    public bool IsOrganizer { get ;set; } = default!;
    private int CompanyId { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private HttpContextService HttpContextService { get; set; } = default!;

    [Inject]
    private IJSRuntime Js { get; set; } = default!;
    [Inject]
    private SyveTor.Services.ToastService Toaster { get; set; } = default!;
    private FormDialog _editDialog = default!;
    private PersonForm Form { get; set; } = default!;
    private RequestDialog DiscardChangesDialog { get; set; } = default!;
    private bool HasChanges => true;
    /// <summary>
    /// Records which request opened the discard dialog, so OnDialogClose can resume the matching
    /// one.
    /// </summary>
    private bool _newRequested = false;
    private void BackRequest(bool showDialog){ 
        _newRequested = false;
        // HasChanges is constant true, so passing showDialog true opens the discard dialog.
        if (showDialog && HasChanges) {
            DiscardChangesDialog?.Show();
            return;
        }

        // A positive CompanyId such as 7 navigates to /edit/company/7; zero or less goes back
        // through JS history, and that call is not awaited.
        if (CompanyId > 0) {
            NavigationManager.NavigateTo($"/edit/company/{CompanyId}");
        } else {
            Js.InvokeAsync<string>("history.back");
        }
    }

    private Task NewValueRequest(bool showDialog){ 
        _newRequested = true;
        if (showDialog && HasChanges) {
            DiscardChangesDialog?.Show();
            return Task.CompletedTask;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Ignores a cancelled dialog and a missing form, then resumes the pending request with
    /// showDialog false so the confirmation is not shown again.
    /// </summary>
    private async Task OnDialogClose(bool submit)
    {
        if (submit == false) return;
        if (Form == null) return;

        if (_newRequested) {
            await NewValueRequest(false);
        }
        else
        {
            BackRequest(false);
        }
    }

    private void OnEditDialogClose(bool submit)
    {
        OnClose.InvokeAsync(submit);
    }

    public async Task Show(int personId, int companyId)
    {
        // _editDialog is assigned by the reference capture in BuildRenderTree.
        _editDialog.Show();
        await InvokeAsync(() => StateHasChanged());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FormDialog>(0);
        builder.AddComponentParameter(1, "CssClass", "va-Popup");
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create<bool>(this, OnEditDialogClose));
        builder.AddComponentParameter(3, "Title", "Person Bearbeiten");
        builder.AddComponentParameter(4, "FormId", FORM_ID);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => {
            content.OpenComponent<PersonForm>(6);
            content.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(7, component => { _editDialog = (FormDialog)component; });
        builder.CloseComponent();
    }
}
