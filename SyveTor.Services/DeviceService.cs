/*
 * Wraps DeviceRepository and keeps the shared DeviceStateProvider in step with the database:
 * InitStateAsync reloads every device into State, and SaveEditDto and DeleteAsync call it after
 * each change.
 */
using Mapster;
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services
{
    public class DeviceService
    {
        public DeviceStateProvider State { get; }
        private readonly DeviceRepository _repository;

        public DeviceService(IDbContextFactory<ApplicationDbContext> contextFactory, IMapper mapper, DeviceStateProvider state)
        {
            State = state;
            _repository = new DeviceRepository(contextFactory, mapper);
        }

        // ------------------------------------------------------------------------------------------------------------

        public async Task InitStateAsync(CancellationToken ct = default)
        {
            // Clearing first keeps repeated reloads from adding devices twice.
            State.Clear();
            foreach (var dev in await _repository.LoadAllAsync(ct))
                State.Add(dev);
        }

        public Task<bool> AnyAsync(int id, CancellationToken ct = default) => _repository.AnyAsync(id, ct);

        /// <summary>
        /// An id of 0 or less yields an empty dto for a new device without touching the database.
        /// </summary>
        public async Task<EditDeviceDto> CreateEditDto(int id, CancellationToken ct = default)
        {
            // return existing device
            if (id > 0) 
                return await _repository.CreateEditDto(id, ct);

            // new device
            return new EditDeviceDto();
        }

        public async Task<int> SaveEditDto(int id, EditDeviceDto data, CancellationToken ct = default)
        {
            int deviceId = await _repository.SaveEditDto(id, data, ct);
            // The whole list is reloaded, not just this device, so State matches the database
            // after the save.
            await InitStateAsync(ct); 
            return deviceId;
        }

        public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
        {
            var rowsAffected = await _repository.DeleteAsync(id, ct);
            await InitStateAsync(ct);
            return rowsAffected;
        }
    }

}
