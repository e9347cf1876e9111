using System.Text.Encodings.Web;
using System.Text.Json;
using DevExpress.Blazor;
using DevExpress.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using SyveTor.Components.Shared;
using SyveTor.Services;

namespace SyveTor.Components.Pages;

[Authorize]
[Route("/edit/company/")]
[Route("/edit/company/{Id:int}")]
public partial class EditCompanyPage
{
    private RequestDialog _discardChangesDialog;
    private bool _newRequested;

    [Parameter]
    public int Id { get; set; }

    [Inject]
    ToastService Toaster { get; set; } = null!;

    [Inject]
    NavigationManager Nav { get; set; } = null!;

    [Inject]
    LicenseService LicenseService { get; set; } = null!;

    private void BackRequest(bool showDialog)
    {
        _newRequested = false;
        Nav.NavigateTo("/companies");
    }

    /// <summary>
    /// Closing without confirming keeps the page as it is; a confirmed close starts a new entry
    /// when _newRequested is set, otherwise it returns to the company list.
    /// </summary>
    private void OnDialogClose(bool submit)
    {
        if (!submit)
        {
            return;
        }

        if (_newRequested)
        {
            UpdatePage(0);
        }
        else
        {
            BackRequest(false);
        }
    }

    /// <summary>
    /// Id 0 stands for a new, unsaved company, so "Neu" and "Details" are disabled until a save
    /// passes a positive Id.
    /// </summary>
    private void UpdatePage(int id)
    {
        Id = id;
        Nav.NavigateTo($"edit/company/{Id}");
        // Re-renders so CompanyForm receives the new Id.
        InvokeAsync(StateHasChanged);
    }
}
