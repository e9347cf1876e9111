using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Settings;

/// <summary>Page tests of the settings area: form helpers.</summary>
public abstract class SettingsTest : PageTest
{
    /// <summary>
    /// "S" plus 32 hex digits, cut to 12 characters, such as "S3fa9c0d12b4"; each test instance
    /// gets its own.
    /// </summary>
    protected readonly string Name = $"S{Guid.NewGuid():N}"[..12];

    /// <summary>The editor of the form item with this caption.</summary>
    protected static IElement Field<T>(IRenderedComponent<T> page, string caption, string tag = "input") where T : IComponent =>
        page.FindAll(".dxbl-fl-item").Last(i => i.QuerySelector(".dxbl-fl-cpt")?.TextContent.Trim() == caption).QuerySelector(tag)!;

    /// <summary>
    /// Buttons match on trimmed text, and the last one wins.
    /// </summary>
    protected static IElement Button<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.FindAll("button").Last(b => b.TextContent.Trim() == text);

    /// <summary>
    /// The option is chosen by its visible text, and its value is sent.
    /// </summary>
    protected static void Select(IElement select, string text) =>
        select.Change(select.QuerySelectorAll("option").First(o => o.TextContent.Trim() == text).GetAttribute("value"));
}
