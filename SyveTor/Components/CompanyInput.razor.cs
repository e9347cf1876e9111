/*
 * Form input that holds a company id and shows that company's name. On each parameter set it
 * fetches the name for the current id using a short-lived context. Picking a company in the
 * dialog, or deselecting, changes the id, raises ValueChanged and notifies the EditContext so that
 * validation reacts. Deselecting stores 0.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Shared.Events;

namespace SyveTor.Components;

public partial class CompanyInput : InputBase<int>
{
    private CompanySelectorDialog? _selectorDialog;
    private string? _companyName;

    [Parameter] public bool Enabled { get; set; } = true;

    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get;  set; } = default!;

    protected override async Task OnParametersSetAsync()
    {
        // This runs on every parameter set, so each parent render costs one query, and an id with
        // no match leaves the name null.
        await LoadCompanyName(Value);
    }

    private async Task LoadCompanyName(int id)
    {
        using var context = ContextFactory.CreateDbContext();

        _companyName = await context.Companies
            .Where(p => p.Id == id)
            .Select(p => p.Name)
            .FirstOrDefaultAsync();
    }

    private void OnClose(SelectCompanyEventArgs args)
    {
        // The name comes from Company and the id from CompanyId, so a null Company clears the name
        // while the id is still taken.
        _companyName = args.Company?.Name;
        Value = args.CompanyId;
        ValueChanged.InvokeAsync(Value);
        EditContext.NotifyFieldChanged(FieldIdentifier);
        InvokeAsync(StateHasChanged);
    }

    private void OnDeselect()
    {
        _companyName = string.Empty;

        Value = 0;
        ValueChanged.InvokeAsync(Value);
        EditContext.NotifyFieldChanged(FieldIdentifier);
    }

    protected override bool TryParseValueFromString(string value, out int result, out string validationErrorMessage)
    {
        // A failed parse returns false and gives an empty validation message.
        var success = int.TryParse(value, out result);
        validationErrorMessage = string.Empty;
        return success;
    }
}
