/*
 * Holds the parameters for a popup with header, content and hint, plus a private visibility flag
 * and a GUID string created once per component instance.
 */
using Microsoft.AspNetCore.Components;
using System;

namespace SyveTor.Components
{
    public partial class InfoPopup : ComponentBase
    {
        [Parameter] public RenderFragment? PopupContent { get; set; }
        [Parameter] public string? PopupHeader { get; set; }
        [Parameter] public string? Hint { get; set; }

        private bool PopupVisible { get; set; }
        private readonly string _id = Guid.NewGuid().ToString();
    }
}
