/*
 * Renders a two-option Yes/No choice as a Bootstrap button group of radio inputs with styled
 * labels, and reports the clicked option through ValueChanged. BuildRenderTree emits one region
 * per option via AddOption, and ButtonCssClass picks each label's style by comparing the option
 * with Value and mapping SizeMode to a size class. A click sets Value locally before invoking the
 * callback, so the highlight moves on the next render even when no parent binds ValueChanged.
 */
using System;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Shared.Enums;

namespace SyveTor.Components;

public class AnswerToggle : ComponentBase
{
    /// <summary>
    /// Per-instance id prefix, so each label's for attribute points at this toggle's own input when
    /// several toggles share a page; Yes gets prefix+"1" and No gets prefix+"2".
    /// </summary>
    private readonly string _guid = Guid.NewGuid().ToString();

    [Parameter]
    public Answer Value { get; set; }

    [Parameter]
    public EventCallback<Answer> ValueChanged { get; set; }

    [Parameter]
    public SizeMode SizeMode { get; set; } = SizeMode.Medium;

    private void SetAnswer(Answer answer)
    {
        Value = answer;
        ValueChanged.InvokeAsync(answer);
    }

    private string ButtonCssClass(Answer answer)
    {
        // Unknown SizeMode values throw. Example: with Small and Value Yes, the Yes label gets
        // "btn btn-sm btn-primary" and the No label gets "btn btn-sm btn-secondary"; Medium adds
        // no size class.
        var c = SizeMode switch
        {
            SizeMode.Small => "btn-sm ",
            SizeMode.Medium => "",
            SizeMode.Large => "btn-lg ",
            _ => throw new ArgumentOutOfRangeException()
        };

        if (answer == Value)
        {
            c += "btn-primary";
        }
        else
        {
            c += "btn-secondary";
        }

        return c;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "btn-group");
        builder.AddAttribute(2, "role", "group");
        AddOption(builder, 3, Answer.Yes, "1", "0", "Ja");
        AddOption(builder, 4, Answer.No, "2", "1", "Nein");
        builder.CloseElement();
    }

    private void AddOption(RenderTreeBuilder builder, int sequence, Answer answer, string idSuffix, string value, string text)
    {
        var id = _guid + idSuffix;

        // The region gives each option its own sequence numbering, so both calls can reuse 0 to 11
        // without clashing when renders are compared.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "radio");
        builder.AddAttribute(2, "class", "btn-check");
        builder.AddAttribute(3, "name", "btnradio");
        builder.AddAttribute(4, "id", id);
        builder.AddAttribute(5, "autocomplete", "off");
        builder.AddAttribute(6, "value", value);
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAnswer(answer)));
        builder.CloseElement();

        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "btn " + ButtonCssClass(answer));
        builder.AddAttribute(10, "for", id);
        builder.AddContent(11, text);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
