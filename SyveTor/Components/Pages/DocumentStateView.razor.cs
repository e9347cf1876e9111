/*
 * Shows a table of the documents stored for one person, with a coloured status icon and row per
 * document. Nothing is loaded until after the first render, so that render shows the Loading
 * component in the table body. LoadData then fetches the list and renders again. Each row's status
 * compares the days left until ValidUntil with the document type's WarningTime. A PDF link appears
 * only when the signed file exists on disk.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using System.IO;

namespace SyveTor.Components.Pages;

public class DocumentStateView : ComponentBase
{
    /// <summary>
    /// Comes from an ancestor's cascading value. It is read only in LoadData, so a later change
    /// does not reload the list.
    /// </summary>
    [CascadingParameter]
    public int PersonId { get; set; }

    [Inject]
    private PersonDocumentService DocumentService { get; set; }

    private IList<PersonDocument> Documents { get; set; }

    /// <summary>
    /// Loading here rather than in OnInitializedAsync means the first paint always has Documents
    /// null.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Later renders, including the one LoadData triggers, return here, so the query runs once
        // per component instance.
        if(!firstRender)
            return;
        await LoadData();
    }

    private async Task LoadData()
    {
        Documents = await DocumentService.Repository.GetDocumentsForPersonAsync(PersonId);
        // OnAfterRenderAsync does not re-render by itself when it completes, so the fetched list
        // would not appear without this call.
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "table");
        builder.AddMarkupContent(2,
            "<thead><tr style=\"font-weight: bold\">" +
            "<th scope=\"col\">Status</th>" +
            "<th scope=\"col\">Name</th>" +
            "<th scope=\"col\">Gültig bis</th>" +
            "<th scope=\"col\"></th>" +
            "</tr></thead>");
        builder.OpenElement(3, "tbody");

        // Null means not loaded yet; an empty list just gives an empty tbody.
        if(Documents == null)
        {
            builder.OpenComponent<Loading>(4);
            builder.CloseComponent();
        }
        else
        {
            foreach(var personDocument in Documents)
            {
                // Status, name and warning time all come from Document, so rows without one are
                // skipped.
                if(personDocument.Document is null)
                    continue;

                var warningTime = personDocument.Document.WarningTime;
                // TimeSpan.Days truncates toward zero. ValidUntil today at 18:00 gives 0.75 days,
                // which becomes 0 and counts as expired.
                var daysLeft = (personDocument.ValidUntil - DateTime.Today).Days;

                string iconClass;
                // Valid rows keep this empty string, so their tr gets no Bootstrap row colour.
                string rowClass = "";
                string title;
                // With WarningTime 30, ValidUntil 10 days ahead is a warning, 45 days ahead is
                // valid, and 0 or fewer days is expired.
                if(daysLeft < 1)
                {
                    iconClass = "text-danger";
                    rowClass = "table-danger";
                    title = "Abgelaufen";
                }
                else if(daysLeft <= warningTime)
                {
                    iconClass = "text-warning";
                    rowClass = "table-warning";
                    title = "Läuft bald ab";
                }
                else
                {
                    iconClass = "text-success";
                    title = "Gültig";
                }

                builder.OpenElement(5, "tr");
                builder.AddAttribute(6, "class", rowClass);

                builder.OpenElement(7, "td");
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "fas fa-shield-alt " + iconClass);
                builder.AddAttribute(10, "title", title);
                builder.AddAttribute(11, "style", "padding: 2px;");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(13, "td");
                builder.AddAttribute(14, "style", "font-weight: bold");
                builder.AddContent(15, personDocument.Document.Name);
                builder.CloseElement();

                builder.OpenElement(17, "td");
                builder.AddContent(18, personDocument.ValidUntil.ToString("dd.MM.yyyy"));
                builder.CloseElement();

                builder.OpenElement(20, "td");
                // The fourth cell is always emitted and stays empty when there is no file name or
                // no file.
                if(!string.IsNullOrWhiteSpace(personDocument.FileName))
                {
                    var link = Path.Combine(global::SyveTor.Services.DocumentService.DocumentsRoute, "Signed", personDocument.FileName);
                    var file = Path.Combine(global::SyveTor.Services.DocumentService.DocumentsDir, "Signed", personDocument.FileName);
                    // Checked synchronously on every render, so the link appears or disappears as
                    // the file on disk changes.
                    if(File.Exists(file))
                    {
                        builder.OpenElement(21, "a");
                        builder.AddAttribute(22, "href", link);
                        builder.AddAttribute(23, "target", "_blank");
                        builder.AddMarkupContent(24, "<span class=\"fas fa-file-pdf\"></span>");
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        // Closes tbody, then table.
        builder.CloseElement();
        builder.CloseElement();
    }
}
