/*
 * Keeps an in-memory device list for shared use, and every access to the list happens under one
 * private lock. Add, Delete, SetStatus and Clear change the list or a device, then raise OnChange
 * while still holding the lock, so handlers run inside it. StartAction only checks the device's
 * role and busy state, then raises OnStart with the device and attendee ids. Marking a device busy
 * happens separately, through SetStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.States;

public class DeviceStateProvider
{
    private readonly List<DeviceDto> _entries = [];
    private readonly object _lock;

    public event Action OnChange;
    public event Action<int, int> OnStart;

    public DeviceStateProvider()
    {
        _lock = new object();
    }

    public DeviceDto GetDevice([Required] string token)
    {
        lock (_lock)
        {
            return _entries.FirstOrDefault(a => a.Token == token);
        }
    }

    private DeviceDto GetDevice(int deviceId)
    {
        lock (_lock)
        {
            return _entries.FirstOrDefault(a => a.Id == deviceId);
        }
    }

    public void Add(DeviceDto device)
    {
        lock (_lock)
        {
            _entries.Add(device);
            OnChange?.Invoke();
        }
    }

    public void Delete(int deviceId)
    {
        lock (_lock)
        {
            // Taking the same lock again is allowed here, because a C# lock is re-entrant for the
            // thread that already holds it.
            var device = GetDevice(deviceId);
            if (device == null) return;
            _entries.Remove(device);
            OnChange?.Invoke();
        }
    }

    public void SetStatus(DeviceDto device, DeviceStatus status)
    {
        lock (_lock)
        {
            device.DeviceStatus = status;
            // Busy stamps the local time; any other status clears SessionStart.
            if (status == DeviceStatus.Busy)
                device.SessionStart = DateTime.Now;
            else device.SessionStart = null;
            OnChange?.Invoke();
        }
    }

    public void Clear()
    {
        lock (_lock)
        {
            _entries.Clear();
            OnChange?.Invoke();
        }
    }

    public Result StartAction(int deviceId, int attendeeId)
    {
        var device = GetDevice(deviceId);
        // An unknown id gives null, so both checks are false and OnStart still fires with Success,
        // e.g. deviceId 99 not in the list.
        if (device?.Role == DeviceRole.SelfCheckin)
        {
            return Result.Fail($"Ein {DeviceRole.SelfCheckin} Gerät kann nicht gestartet werden.");
        }

        if (device?.DeviceStatus == DeviceStatus.Busy)
        {
            return Result.Fail($"{device.Name} ist aktuell belegt.");
        }
        OnStart?.Invoke(deviceId, attendeeId);
        return Result.Success();
    }

    public IEnumerable<DeviceDto> GetSignatureDevices(int locationId = 0)
    {
        List<DeviceDto> result;
        lock (_lock)
        {
            // ToList inside the lock returns a snapshot, so callers can enumerate it outside the
            // lock. A locationId of 0 means every location; 3 keeps only signature devices at
            // location 3.
            result = _entries.Where(a => a.Role == DeviceRole.SignatureDevice)
                .Where(b => locationId == 0 || b.LocationId == locationId).ToList();
        }
        return result;
    }
}
