/*
 * Renders a yes/no toggle as a Bootstrap button group of two radio inputs with button-styled
 * labels "Ja" and "Nein", and supports two-way binding through Value and ValueChanged. A click on
 * either input goes through SetAnswer, which updates the local Value and notifies the parent. On
 * the next render ButtonCssClass recolours both labels so the chosen one is primary. SizeMode only
 * adds a Bootstrap size prefix to the label classes.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Shared.Enums;

namespace SyveTor.Components.Shared;

public class AnswerToggle : ComponentBase
{
    /// <summary>
    /// A prefix unique to each instance for the input ids, so each label's for attribute points at
    /// the input of its own toggle when several toggles are on one page.
    /// </summary>
    private readonly string _guid = Guid.NewGuid().ToString();

    [Parameter]
    public Answer Value { get; set; }

    [Parameter]
    public EventCallback<Answer> ValueChanged { get; set; }

    [Parameter]
    public SizeMode SizeMode { get; set; } = SizeMode.Medium;

    /// <summary>
    /// Value is set locally first, so the highlight can change before the parent passes the bound
    /// value back; the ValueChanged callback is not awaited.
    /// </summary>
    private void SetAnswer(Answer answer)
    {
        Value = answer;
        ValueChanged.InvokeAsync(answer);
    }

    private string ButtonCssClass(Answer answer)
    {
        // For example, SizeMode.Small with answer equal to Value gives "btn-sm btn-primary"; a
        // SizeMode outside the three listed cases throws.
        var css = SizeMode switch
        {
            SizeMode.Small => "btn-sm ",
            SizeMode.Medium => "",
            SizeMode.Large => "btn-lg ",
            _ => throw new ArgumentOutOfRangeException()
        };
        if (answer == Value)
        {
            css += "btn-primary";
        } else
        {
            css += "btn-secondary";
        }
        return css;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "btn-group");
        builder.AddAttribute(2, "role", "group");

        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "radio");
        builder.AddAttribute(5, "class", "btn-check");
        builder.AddAttribute(6, "name", "btnradio");
        builder.AddAttribute(7, "id", _guid + "1");
        builder.AddAttribute(8, "autocomplete", "off");
        builder.AddAttribute(9, "value", "0");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAnswer(Answer.Yes)));
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n    ");
        builder.OpenElement(12, "label");
        builder.AddAttribute(13, "class", "btn " + ButtonCssClass(Answer.Yes));
        builder.AddAttribute(14, "for", _guid + "1");
        builder.AddContent(15, "Ja");
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n    ");

        builder.OpenElement(17, "input");
        builder.AddAttribute(18, "type", "radio");
        builder.AddAttribute(19, "class", "btn-check");
        builder.AddAttribute(20, "name", "btnradio");
        builder.AddAttribute(21, "id", _guid + "2");
        builder.AddAttribute(22, "autocomplete", "off");
        builder.AddAttribute(23, "value", "1");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAnswer(Answer.No)));
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n    ");
        builder.OpenElement(26, "label");
        builder.AddAttribute(27, "class", "btn " + ButtonCssClass(Answer.No));
        builder.AddAttribute(28, "for", _guid + "2");
        builder.AddContent(29, "Nein");
        builder.CloseElement();

        builder.CloseElement();
    }
}
