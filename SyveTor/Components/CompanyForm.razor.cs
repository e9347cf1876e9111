/*
 * Edits one company as a Blazor form. On initialization it reads the signed-in user's name and the
 * company free-field definitions. On each parameter set it loads an edit DTO from CompanyService
 * and wraps it in a new EditContext. Submit saves the DTO with the user name, notifies OnAfterSave
 * and returns the saved id, or shows an error toast and returns 0.
 */
using Blazored.FluentValidation;
using DevExpress.Blazor;
using DevExpress.Blazor.Internal;
using DevExpress.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using SyveTor.Shared.States;

namespace SyveTor.Components;

public partial class CompanyForm : ComponentBase
{
    [Parameter] public int Id { get; set; }

    private EditCompanyDto? _value;
    /// <summary>
    /// Null when the user has no identity; passed as is to the save call.
    /// </summary>
    private string? _currentUserName;

    [Inject] private ToastService Toaster { get; set; } = null!;
    [Inject] private CompanyService Service { get; set; } = null!;
    [Inject] private FieldDefinitionStateProvider FieldDef { get; set; } = null!;
    [Inject] private AuthenticationStateProvider AuthState { get; set; } = null!;
    [Parameter] public EventCallback<int> OnAfterSave { get; set; }

    public EditContext? Ctx { get; private set; }
    public IList<EditFieldDto> FreeFields { get; private set; } = null!;

    /// <summary>
    /// Zeigt die Save leiste unten an. Default ist true.
    /// </summary>
    [Parameter] public bool ShowButtons { get; set; } = true;

    /// <summary>
    /// Wird leider nicht genutzt da die Felder sonst evtl. leer sind wenn sie disabled sind.
    /// </summary>
    [Parameter] public bool Enabled { get; set; } = true;

    protected override async Task OnInitializedAsync()
    {
        var state = await AuthState.GetAuthenticationStateAsync();
        _currentUserName = state.User.Identity?.Name;

        FreeFields = FieldDef.GetFreeFields(FieldTarget.Company).ToList();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter update, so unsaved edits are replaced by a freshly loaded DTO
        // and context.
        await LoadValue(Id);
    }

    /// <summary>
    /// InvokeAsync routes StateHasChanged through the component's dispatcher so the form re-renders
    /// after each field change.
    /// </summary>
    private void EditContextOnFieldChanged(object? sender, FieldChangedEventArgs e) => InvokeAsync(StateHasChanged);

    private async Task LoadValue(int id)
    {
        try
        {
            _value = await Service.CreateEditDto(Id);
            Ctx = new EditContext(_value);
            Ctx.OnFieldChanged += EditContextOnFieldChanged;
        }
        catch (Exception e)
        {
            // On failure _value and Ctx keep their previous values, which are null before the
            // first successful load.
            Toaster.ShowError(e.Message);
        }
    }

    /// <summary>
    /// Speichert die Firma und gibt deren Id zurück, im Fehlerfall 0.
    /// </summary>
    /// <returns></returns>
    public async Task<int> Submit()
    {
        try
        {
            // Needs a prior successful load, because _value and Ctx are used with the
            // null-forgiving operator.
            var id = await Service.SaveEditDto(Id, _value!, _currentUserName);
            // Resets modification tracking so the just-saved values count as unchanged.
            Ctx!.MarkAsUnmodified();
            Toaster.ShowInfo("Firma erfolgreich gespeichert.");
            await OnAfterSave.InvokeAsync(id);
            return id;
        }
        catch (Exception e)
        {
            Toaster.ShowError(e.Message);
            return 0;
        }
    }
}
