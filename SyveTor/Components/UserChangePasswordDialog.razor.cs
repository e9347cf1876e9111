/*
 * Shows a popup that assigns a new password to the user with id UserId. Show loads the user, makes
 * a new ChangePasswordModel and opens the popup. The footer's Ok button submits the EditForm by
 * its id; once DataAnnotationsValidator passes, SaveNewPassword checks the confirmation. It then
 * either verifies the old password and calls ChangePasswordAsync, or calls SetPasswordAsync
 * directly. Any failure or exception is stored in ErrorMessage and shown as an alert inside the
 * form while the popup stays open. Success only hides the popup, and no callback informs the
 * parent.
 */
namespace SyveTor.Components;

using System.Linq.Expressions;
using System.Security.Cryptography;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using DevExpress.Blazor;
using SyveTor.Shared.Entities;
using SyveTor.Services.Authorization;
using SyveTor.Models;
using SyveTor.Components.Shared;


public class UserChangePasswordDialog : ComponentBase
{
    [Inject]
    private UserService Service { get; set; } = default!;

    [Parameter]
    public int UserId { get; set; }

    /// <summary>
    /// Filled in by Show from the loaded user name; it stays empty until then.
    /// </summary>
    private string? _headerText = string.Empty;

    private string ErrorMessage { get; set; } = "";

    /// <summary>
    /// Kept outside Model and compared by hand in SaveNewPassword. If nothing is typed it stays
    /// null, and that comparison fails with the mismatch message. Show does not reset it, so an
    /// earlier entry is kept when the popup is opened again.
    /// </summary>
    private string PasswordConfirm { get; set; } = default!;
    
    [Parameter]
    public string? CssClass { get; set; }

    /// <summary>
    /// Drives the popup's Visible parameter and is kept in sync through VisibleChanged.
    /// </summary>
    private bool ShowModal { get; set; } = false;

    /// <summary>
    /// If RequireOldPassword is true, Model.OldPassword is checked before the new password is assigned.
    /// Else the new password is set without checking the old one.
    /// </summary>
    [Parameter]
    public bool RequireOldPassword { get; set; }

    /// <summary>
    /// Replaced by Show on each opening; every form field binds to it or to its User.
    /// </summary>
    private ChangePasswordModel Model { get; set; } = default!;

    /// <summary>
    /// Only hides the popup; ErrorMessage keeps its text until the next save attempt, because Show
    /// does not clear it.
    /// </summary>
    private void ModalCancel()
    {
        ShowModal = false;
    }

    public async Task Show()
    {
        // The result is forced to be non-null; if no user is found, reading UserName for the
        // header throws.
        var user = await Service.GetUserAsync(UserId);

        // A new model on each opening discards passwords typed during an earlier opening.
        Model = new ChangePasswordModel { User = user! };
        _headerText = $"Neues Passwort für '{Model.User!.UserName}' zuweisen";

        ShowModal = true;
        // Show is called from outside the render cycle, so the re-render goes through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Runs only after the form passes validation. The EventCallback ignores the returned bool, so
    /// the UI reacts only to ErrorMessage and ShowModal.
    /// </summary>
    private async Task<bool> SaveNewPassword(EditContext editContext)
    {
        // Clears the previous message; null works here because the render checks with
        // IsNullOrEmpty.
        ErrorMessage = null!;
        try
        {
            // Compares character by character without culture rules, so for example "abc" and "abc
            // " count as different.
            if (!Model.NewPassword.Equals(PasswordConfirm, StringComparison.InvariantCulture))
            {
                ErrorMessage = "Die Passwörter stimmen nicht überein.";
                return false;
            }

            // Two paths: with RequireOldPassword the stored password is verified before the
            // change, otherwise the new password is set directly.
            if (RequireOldPassword)
            {
                // Altes Passwort kontrollieren
                var isValid = await Service.CheckPasswordAsync(Model.User!, Model.OldPassword!);
                if (!isValid)
                {
                    ErrorMessage = "Das alte Passwort ist nicht korrekt.";
                    return false;
                }
            
                // Altes Passwort wurde korrekt eingegeben. Jetzt kann das neue Passwort zugewiesen werden.
                var result = await Service.ChangePasswordAsync(Model.User, Model.OldPassword!, Model.NewPassword);
                if (!result.Succeeded)
                {
                    // Only the first Identity error is shown, even if several are returned.
                    ErrorMessage = result.Errors.First().Description;
                    return false;
                }
            }
            else
            {
                // This path skips CheckPasswordAsync and passes the old password value as it
                // stands, even when that field was never shown.
                var result = await Service.SetPasswordAsync(Model.User, Model.NewPassword, Model.OldPassword!);
                if (!result.Succeeded)
                {
                    ErrorMessage = result.Errors.First().Description;
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            return false;
        }

        // The popup closes only after one of the two service calls succeeds.
        ShowModal = false;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddComponentParameter(1, "HeaderText", _headerText);
        builder.AddComponentParameter(2, "ShowFooter", true);
        builder.AddComponentParameter(3, "CssClass", CssClass);
        builder.AddComponentParameter(4, "Visible", ShowModal);
        builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { ShowModal = value; }));
        builder.AddAttribute(6, "Content", (RenderFragment)(content =>
        {
            content.OpenComponent<EditForm>(7);
            // The footer's Ok button points at this id through its form attribute, so a button
            // outside the form can still submit it.
            content.AddComponentParameter(8, "id", "pass-from");
            content.AddComponentParameter(9, "Model", Model);
            content.AddComponentParameter(10, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveNewPassword));
            content.AddAttribute(11, "ChildContent", (RenderFragment<EditContext>)(formContext => form =>
            {
                form.OpenComponent<DxFormLayout>(12);
                form.AddComponentParameter(13, "CaptionPosition", CaptionPosition.Vertical);
                form.AddAttribute(14, "ChildContent", (RenderFragment)(layout =>
                {
                    // Validates the data annotations on Model when the form is submitted; the
                    // ValidationMessage components show the results per field.
                    layout.OpenComponent<DataAnnotationsValidator>(15);
                    layout.CloseComponent();

                    layout.OpenComponent<DxFormLayoutItem>(17);
                    layout.AddComponentParameter(18, "Caption", "Benutzer");
                    layout.AddComponentParameter(19, "ColSpanMd", 12);
                    // The user name is shown for context only; the box is read-only and disabled.
                    layout.AddAttribute(20, "Template", (RenderFragment<object>)(itemContext => item =>
                    {
                        item.OpenComponent<DxTextBox>(21);
                        item.AddComponentParameter(22, "ReadOnly", true);
                        item.AddComponentParameter(23, "Enabled", false);
                        item.AddComponentParameter(24, "Text", Model.User.UserName);
                        item.AddComponentParameter(25, "TextChanged", EventCallback.Factory.Create<string>(this, value => { Model.User.UserName = value; }));
                        item.AddComponentParameter(26, "TextExpression", (Expression<Func<string>>)(() => Model.User.UserName));
                        item.CloseComponent();
                    }));
                    layout.CloseComponent();

                    // The old password field appears only when the old password must be checked.
                    if (RequireOldPassword)
                    {
                        layout.OpenComponent<DxFormLayoutItem>(27);
                        layout.AddComponentParameter(28, "Caption", "Altes Passwort");
                        layout.AddComponentParameter(29, "ColSpanMd", 12);
                        layout.AddAttribute(30, "Template", (RenderFragment<object>)(itemContext => item =>
                        {
                            item.OpenComponent<DxTextBox>(31);
                            item.AddComponentParameter(32, "Password", true);
                            item.AddComponentParameter(33, "required", true);
                            item.AddComponentParameter(34, "Text", Model.OldPassword);
                            item.AddComponentParameter(35, "TextChanged", EventCallback.Factory.Create<string>(this, value => { Model.OldPassword = value; }));
                            item.AddComponentParameter(36, "TextExpression", (Expression<Func<string>>)(() => Model.OldPassword));
                            item.CloseComponent();
                            item.OpenComponent<ValidationMessage<string>>(38);
                            item.AddComponentParameter(39, "For", (Expression<Func<string>>)(() => Model.OldPassword));
                            item.CloseComponent();
                        }));
                        layout.CloseComponent();
                    }

                    layout.OpenComponent<DxFormLayoutItem>(40);
                    layout.AddComponentParameter(41, "Caption", " Neues Passwort");
                    layout.AddComponentParameter(42, "ColSpanMd", 12);
                    layout.AddAttribute(43, "Template", (RenderFragment<object>)(itemContext => item =>
                    {
                        item.OpenComponent<DxTextBox>(44);
                        item.AddComponentParameter(45, "Password", true);
                        item.AddComponentParameter(46, "Text", Model.NewPassword);
                        item.AddComponentParameter(47, "TextChanged", EventCallback.Factory.Create<string>(this, value => { Model.NewPassword = value; }));
                        item.AddComponentParameter(48, "TextExpression", (Expression<Func<string>>)(() => Model.NewPassword));
                        item.CloseComponent();
                        item.OpenComponent<ValidationMessage<string>>(50);
                        item.AddComponentParameter(51, "For", (Expression<Func<string>>)(() => Model.NewPassword));
                        item.CloseComponent();
                    }));
                    layout.CloseComponent();

                    layout.OpenComponent<DxFormLayoutItem>(53);
                    layout.AddComponentParameter(54, "Caption", "Passwort bestätigen");
                    layout.AddComponentParameter(55, "ColSpanMd", 12);
                    layout.AddAttribute(56, "Template", (RenderFragment<object>)(itemContext => item =>
                    {
                        item.OpenComponent<DxTextBox>(57);
                        item.AddComponentParameter(58, "Password", true);
                        item.AddComponentParameter(59, "Text", PasswordConfirm);
                        item.AddComponentParameter(60, "TextChanged", EventCallback.Factory.Create<string>(this, value => { PasswordConfirm = value; }));
                        item.AddComponentParameter(61, "TextExpression", (Expression<Func<string>>)(() => PasswordConfirm));
                        item.CloseComponent();
                        item.OpenComponent<ValidationMessage<string>>(63);
                        item.AddComponentParameter(64, "For", (Expression<Func<string>>)(() => PasswordConfirm));
                        item.CloseComponent();
                    }));
                    layout.CloseComponent();
                }));
                form.CloseComponent();

                // The save error is drawn inside the form, below the layout, after a failed
                // submit.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    form.OpenElement(65, "div");
                    form.AddAttribute(66, "class", "m-3");
                    form.OpenComponent<Alert>(67);
                    form.AddComponentParameter(68, "Level", Alert.AlertLevel.Danger);
                    form.AddAttribute(69, "ChildContent", (RenderFragment)(alert => alert.AddContent(70, ErrorMessage)));
                    form.CloseComponent();
                    form.CloseElement();
                }
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(71, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(popupInfo => footer =>
        {
            footer.OpenComponent<DxButton>(72);
            footer.AddComponentParameter(73, "RenderStyle", ButtonRenderStyle.Primary);
            // Clicking Ok submits the form named by the id, which runs validation and then
            // SaveNewPassword.
            footer.AddComponentParameter(74, "SubmitFormOnClick", true);
            footer.AddComponentParameter(75, "form", "pass-from");
            footer.AddComponentParameter(76, "Text", "Ok");
            footer.CloseComponent();
            footer.AddMarkupContent(77, "\r\n        ");
            footer.OpenComponent<DxButton>(78);
            footer.AddComponentParameter(79, "RenderStyle", ButtonRenderStyle.Secondary);
            // Abbruch hides the popup without saving and without resetting any entered values.
            footer.AddComponentParameter(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalCancel));
            footer.AddComponentParameter(81, "Text", "Abbruch");
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
