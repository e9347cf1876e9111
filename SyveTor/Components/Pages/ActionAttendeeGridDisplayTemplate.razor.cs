/*
 * Computes how one attendee appears in a grid. After each parameter change it asks
 * PersonControlService for the document check result, then turns that result, the invitation date,
 * badge and print flag into texts and CSS colour classes.
 */
using Microsoft.AspNetCore.Components;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components.Pages;

public partial class ActionAttendeeGridDisplayTemplate
{
    [Parameter]
    public Attendee? Attendee { get; set; }
    [Inject]
    public PersonControlService ControlService { get; set; }

    private string _invitationText = string.Empty;
    private string _invitationColor = "text-light";
    private string _cssColor = "text-danger";
    private string _printCssColor = "text-light";
    private string _badgeCssColor = "text-light";
    /// <summary>
    /// Starts as NotChecked so the page has a status before the first check completes.
    /// </summary>
    private DocumentNeededStatusResult _docStatus = DocumentNeededStatusResult.Fail(DocumentNeededStatus.NotChecked, string.Empty);
    private string _badgeTitle;

    protected override async Task OnParametersSetAsync()
    {
        // Attendee is read below without a null check, so callers must supply one.
        var status = await ControlService.CheckDocuments(Attendee);

        _docStatus = status;
        // Any status other than NotChecked, None or Valid falls through to text-danger.
        _cssColor = status.Status switch
        {
            DocumentNeededStatus.NotChecked => "text-light",
            DocumentNeededStatus.None => "text-warning",
            DocumentNeededStatus.Valid => "text-success",
            _ => "text-danger",
        };
        if (Attendee.InvitationDate is not null)
        {
            _invitationText = "Einladung gesendet am " + Attendee.InvitationDate?.ToString("dd.MM.yyyy");
            _invitationColor = "text-success";
        }
        else
        {
            _invitationText = string.Empty;
            _invitationColor = "text-light";
        }
        // A BadgeNumber of 123 gives the title Ausweis: '123'.
        _badgeTitle = Attendee.Badge == null ? "kein Ausweis" : "Ausweis: '" + Attendee.Badge.BadgeNumber + "'";
        _badgeCssColor = Attendee.Badge == null ? "text-light" : "text-success";

        _printCssColor = Attendee.IsPrinted ? "text-success" : "text-light";
    }
}
