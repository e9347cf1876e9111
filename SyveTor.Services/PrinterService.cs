/*
 * Finds the printer to use for a location, a user or the host's default printer, either as a
 * stored printer id or, after a second lookup, as its name. Location lookups fall back to the
 * badge printer id from the system settings. AddPrintersAsync keeps the stored printers in step
 * with the printers installed on the host: it adds new ones and deactivates ones that are gone.
 * New and edited printers are saved through SaveEditDto, which checks that the id matches the DTO.
 */
using System.Collections.Generic;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public class PrinterService
{
    private readonly LocationRepository _locationRepository;
    private readonly PrinterRepository _repository;
    private readonly ILogger _logger;
    private readonly Settings<SystemSettings> _systemSettings;

    public PrinterService(IServiceProvider serviceProvider, IDbContextFactory<ApplicationDbContext> contextFactory, ILogger<PrinterService> logger, Settings<SystemSettings> systemSettings)
    {
        _logger = logger;
        _systemSettings = systemSettings;
        _repository = new PrinterRepository(contextFactory);
        _locationRepository = new LocationRepository(serviceProvider.GetRequiredService<IDbContextFactory<ApplicationDbContext>>());
    }

    public async Task<int> GetLocationPrinterIdAsync(int locationId, CancellationToken ct = default)
    {
        var location = await _locationRepository.GetAsync(locationId, ct);
        // A missing location, a null default printer, or a default id of zero or less all fall
        // back to DefaultBadgePrinterId. For example, DefaultPrinterId 3 returns 3, and null
        // returns the settings value.
        return location?.DefaultPrinterId is > 0
            ? location.DefaultPrinterId.Value
            : _systemSettings.Value.DefaultBadgePrinterId;
    }

    public async Task<int> GetUserPrinterIdAsync(string userName, CancellationToken ct = default) => await _repository.GetUserPrinterAsync(userName, ct);

    public Task<string> GetPrinterNameAsync(int printerId, CancellationToken ct = default) => _repository.GetPrinterNameAsync(printerId, ct);
    

    /// <summary>
    /// Looks up the stored printer whose PrinterName equals the name System.Drawing reports for the
    /// host's default printer.
    /// </summary>
    public Task<int> GetSystemDefaultPrinterId(CancellationToken ct = default)
    {
        var printerSettings = new System.Drawing.Printing.PrinterSettings();
        return GetPrinterIdByName(printerSettings.PrinterName, ct);
    }

    public async Task AddPrintersAsync(CancellationToken ct = default)
    {
        List<string> installedPrinters;

        try
        {
            // Enumerating installed printers can throw; the error is logged and the sync is
            // skipped, so no printers get added or deactivated.
            installedPrinters = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error while retrieving printers from system.");
            return;
        }

        var printers = await _repository.LoadAllAsync(ct); 
        // Installed names are matched to stored PrinterName values with exact string equality.
        // Each unmatched name is saved through SaveEditDto with id 0 and becomes both the stored
        // printer name and the display name.
        foreach (var printerName in installedPrinters.Where(printerName => !printers.Any(a => a.PrinterName == printerName)))
            await SaveEditDto(0, new EditPrinterDto
            {
                PrinterName = printerName, 
                Name = printerName
            }, ct);

        // Active stored printers that are no longer installed get status true through
        // SetStatusAsync. Printers that are already deactivated are skipped. This list was loaded
        // before the adds above, so newly added printers are not checked here.
        foreach (var p in printers.Where(p => !installedPrinters.Contains(p.PrinterName) && !p.IsDeactivated))
            await _repository.SetStatusAsync(p.Id, true, ct);

    }

    public Task<List<SelectPrinterDto>> LoadSelectAsync(CancellationToken ct = default) => _repository.LoadSelectAsync(ct);

    /// <summary>
    /// Resolves the id first, including the settings fallback, then turns it into a printer name.
    /// </summary>
    public async Task<string> GetLocationPrinterAsync(int locationId, CancellationToken ct = default)
    {
        var printerId = await GetLocationPrinterIdAsync(locationId, ct); 
        return await _repository.GetPrinterNameAsync(printerId, ct);
    }

    public async Task<string> GetUserPrinterAsync(string userName, CancellationToken ct = default)
    {
        var printerId = await GetUserPrinterIdAsync(userName, ct);
        return await _repository.GetPrinterNameAsync(printerId, ct);
    }

    private Task<int> GetPrinterIdByName(string printerName, CancellationToken ct) => _repository.GetPrinterIdAsync(printerName, ct);
    
    public Task<bool> AnyAsync(string? printerName, CancellationToken ct = default) => _repository.AnyAsync(printerName, ct);

    public async Task<EditPrinterDto> CreateEditDto(int id, CancellationToken ct = default) => id > 0
        ? await _repository.CreateEditDto(id, ct)
        : new EditPrinterDto();

    public Task<int> SaveEditDto(int id, EditPrinterDto data, CancellationToken ct = default)
    {
        // An id argument that differs from the DTO's Id throws a ServiceException before the
        // repository is called.
        if (id != data.Id)
            throw new ServiceException("Die angegebenen Daten passen nicht zusammen.");

        return _repository.SaveEditDto(id, data, ct);
    }
}
