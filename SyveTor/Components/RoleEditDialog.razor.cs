/*
 * Shows a popup for editing the permission claims of the role named by RoleName. Show makes the
 * popup visible, clears the last result and loads the role with its claims into _role, which
 * RoleForm then edits in place. Save compares that edited claim list with a fresh read from
 * RoleService: it adds missing claims first, then removes dropped ones. A ValidationException
 * becomes a failed Result, which the body shows as alerts while the popup stays open. A successful
 * save closes the popup and calls OnClose with true, while Cancel closes it and calls OnClose with
 * false.
 */
namespace SyveTor.Components;

using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using DevExpress.Blazor;
using SyveTor.Shared.Entities;
using SyveTor.Services.Authorization;
using SyveTor.Shared.Permissions;
using SyveTor.Components.Shared;

public class RoleEditDialog : ComponentBase
{
    /// <summary>
    /// Stays null until LoadData finds the role; while it is null the body shows Loading and Save
    /// refuses with an error.
    /// </summary>
    private ApplicationRole? _role;
    
    [Parameter]
    public string RoleName { get; set; } = default!;
    
    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    [Inject]
    private RoleService RoleService { get; set; } = default!;

    private bool Visible { get; set; }

    public Task Show()
    {
        Visible = true;
        // Clears errors from an earlier failed save so they do not reappear when the dialog is
        // reopened.
        Result = IdentityResult.Success;
        return LoadData();
    }

    private async Task LoadData()
    {
        _role = await RoleService.GetByNameAsync(RoleName);

        if (_role is not null)
        {
            // Claims are stored on the entity itself so RoleForm edits this list directly; Save
            // later compares it with a fresh read from the service.
            _role.PermissionClaims = await RoleService.GetClaimsAsync(_role);
        }

        // LoadData runs after awaits outside the normal event flow, so the re-render is queued
        // through the renderer's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Show assigns this before it starts loading; the body template reads Result.Succeeded to
    /// decide whether to render alerts.
    /// </summary>
    private IdentityResult Result { get; set; } = null!;

    private async Task Save()
    {
        if (_role is null)
        {
            Result = IdentityResult.Failed(new IdentityError { Code = "Role", Description = "Die Rolle ist nicht geladen." });
            return;
        }

        Result = IdentityResult.Success;
        try
        {
            // Änderungen an den Rechten übernehmen
            // Erst neu hinzugefügte Rechte, dann entfernte Rechte.
            var currentClaims = await RoleService.GetClaimsAsync(_role!);
            foreach (var claim in _role!.PermissionClaims)
            {
                if (!currentClaims.Any(x => x.Type == claim.Type && x.Value == claim.Value))
                {
                    await RoleService.AddClaimToRoleAsync(_role, claim.Type, claim.Value);
                }
            }
            
            foreach (var claim in currentClaims)
            {
                if (!_role.PermissionClaims.Any(x => x.Type == claim.Type && x.Value == claim.Value))
                {
                    await RoleService.RemoveClaimFromRoleAsync(_role, claim.Type, claim.Value);
                }
            }
        }
        catch (ValidationException ex)
        {
            var error = new IdentityError { Code = "Validation", Description = ex.Message };
            Result = IdentityResult.Failed(error);
        }
        
        
        // On failure the popup stays open so the errors can show under the form.
        if (Result.Succeeded)
        {
            Visible = false;
            await OnClose.InvokeAsync(true);
        }
    }

    private async Task Cancel()
    {
        Visible = false;
        await OnClose.InvokeAsync(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddComponentParameter(1, "ShowFooter", true);
        builder.AddComponentParameter(2, "CloseOnOutsideClick", false);
        builder.AddComponentParameter(3, "HeaderText", "Benutzerrolle bearbeiten");
        builder.AddComponentParameter(4, "Visible", Visible);
        // Keeps Visible in step when the popup closes itself; this path sets the flag only and
        // does not call OnClose.
        builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { Visible = value; }));
        builder.AddAttribute(6, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(popupInfo => body =>
        {
            if (_role is not null)
            {
                body.OpenComponent<RoleForm>(7);
                body.AddComponentParameter(8, "Role", _role);
                body.CloseComponent();
            }
            else
            {
                body.OpenComponent<Loading>(9);
                body.CloseComponent();
            }

            if (!Result.Succeeded)
            {
                body.OpenElement(10, "div");
                // Each error becomes a danger alert with its code in bold, a non-breaking space
                // and then its description.
                foreach (var error in Result.Errors)
                {
                    body.OpenComponent<Alert>(11);
                    body.AddComponentParameter(12, "Level", Alert.AlertLevel.Danger);
                    body.AddAttribute(13, "ChildContent", (RenderFragment)(alert =>
                    {
                        alert.OpenElement(14, "b");
                        alert.AddContent(15, error.Code);
                        alert.CloseElement();
                        alert.AddContent(16, "\u00A0");
                        alert.AddContent(17, error.Description);
                    }));
                    body.CloseComponent();
                }
                body.CloseElement();
            }
        }));
        builder.AddAttribute(18, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(popupInfo => footer =>
        {
            footer.OpenElement(19, "div");
            footer.AddAttribute(20, "class", "gap-2");
            footer.OpenComponent<DxButton>(21);
            footer.AddComponentParameter(22, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddComponentParameter(23, "IconCssClass", "fas fa-save btn-icon");
            footer.AddComponentParameter(24, "Text", "Speichern");
            // Save runs as an EventCallback, so the component re-renders when it finishes and any
            // new Result appears.
            footer.AddComponentParameter(25, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            footer.CloseComponent();
            footer.AddMarkupContent(26, "\r\n            ");
            footer.OpenComponent<DxButton>(27);
            footer.AddComponentParameter(28, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(29, "Text", "Schließen");
            footer.AddComponentParameter(30, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            footer.CloseComponent();
            footer.CloseElement();
        }));
        builder.CloseComponent();
    }
}
