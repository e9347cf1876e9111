/*
 * Exposes read-only application information on routes of the form api/Application/{action}: the
 * assembly version, the device's hardware id and the current license details, each wrapped in an
 * ApiResponse. Only GetVersion can be called without a Bearer token. The controller derives from
 * ControllerBase directly, so an exception thrown here is not mapped through ExceptionResult.
 * License data comes from the injected LicenseStateProvider, while the hardware id is read from a
 * static property of LicenseService.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using SyveTor.Services;

namespace SyveTor.Controllers;

[Route("api/[controller]/[action]")]
[ApiController]
public class ApplicationController : ControllerBase
{
    private readonly LicenseStateProvider _licenseStateProvider;

    public ApplicationController(LicenseStateProvider licenseStateProvider)
    {
        _licenseStateProvider = licenseStateProvider;
    }
    
    [HttpGet]
    public ActionResult<ApiResponse<VersionApiDto>> GetVersion()
    {
        // The version string is null when the executing assembly's name carries no version.
        return Ok(new ApiResponse<VersionApiDto>()
        {
            Data = new VersionApiDto
            {
                Application = "SMARTentry Visit",
                Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString()
            }
        });
    }

    [Authorize(AuthenticationSchemes = "Bearer")]
    [HttpGet]
    public ActionResult<ApiResponse<HardwareIdApiDto>> GetHardwareId()
    {
        return Ok(new ApiResponse<HardwareIdApiDto>()
        {
            Data = new HardwareIdApiDto
            {
                HardwareId = LicenseService.DeviceId
            }
        });
    }

    [Authorize(AuthenticationSchemes = "Bearer")]
    [HttpGet]
    public ActionResult<ApiResponse<LicenseApiDto>> GetLicense()
    {
        // Each call reads State and License from the provider at request time and converts State
        // and Edition to strings, so the response reflects the provider's current values.
        return Ok(new ApiResponse<LicenseApiDto>()
        {
            Data = new LicenseApiDto
            {
                State = this._licenseStateProvider.State.ToString(),
                LicenseVersion = this._licenseStateProvider.License.Version,
                SerialNumber = this._licenseStateProvider.License.SerialNumber,
                Edition = this._licenseStateProvider.License.Edition.ToString(),
                SubscriptionDate = this._licenseStateProvider.License.SubscriptionDate,
                ExpireDate = this._licenseStateProvider.License.ExpirationDate,
                CreateDate = this._licenseStateProvider.License.CreateDate
            }
        });
    }
}

/// <summary>
/// Response shape for GetLicense; ExpireDate carries the license's ExpirationDate.
/// </summary>
public class LicenseApiDto
{
    [Required]
    public string State { get; set; }
    public string Edition { get; set; }
    public string SerialNumber { get; set; }
    public DateTime? SubscriptionDate { get; set; }
    public DateTime? ExpireDate { get; set; }
    public DateTime? CreateDate { get; set; }
    public string LicenseVersion { get; set; }
}

public class HardwareIdApiDto
{
    [Required]
    public string HardwareId { get; set; }
}

public class VersionApiDto
{
    [Required]
    public string Application { get; set; }
    [Required]
    public string Version { get; set; }
}
