/*
 * Shows one device on a blank layout, reached by a token route with or without a numeric id. On
 * first initialization it looks the device up by token in the injected service's shared state and
 * marks the page as loaded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using SyveTor.Components.Layout;
using SyveTor.Components.Shared;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components.Pages;

[Layout(typeof(BlankLayout))]
[Route("/device/{Id:int}/{Token}")]
[Route("/device/{Token}")]
public partial class DevicePage
{
    private bool _loaded;

    [Parameter]
    public int Id { get; set; }
    [Parameter]
    public string Token { get; set; }

    [Inject]
    private DeviceService Service { get; set; }

    private DeviceDto Item { get; set; }

    protected override void OnInitialized()
    {
        Load();
    }

    private void Load()
    {
        // The lookup uses only Token, so the two routes resolve to the same device for the same
        // token whatever Id holds.
        Item = Service.State.GetDevice(Token);
        // Set whether or not a device was found, so it records that the lookup ran.
        _loaded = true;
    }
}
