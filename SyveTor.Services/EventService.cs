/*
 * Deletes, loads and looks up appointments through EventRepository and AttendeeRepository, which
 * are both built from the same context factory. A deletion checks that the appointment exists and
 * that no one is still present. It removes the attendees before the appointment itself and records
 * the current user in the activity log. Bulk deletion of old appointments runs every item through
 * that same path.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyveTor.Services
{
	public class EventService
	{
		private readonly ActivityLogService _activityLogService;
		private readonly AttendeeRepository _attendeeRepository;
		private readonly EventRepository _eventRepository;
		private readonly HttpContextService _httpContextService;

		public EventService(IDbContextFactory<Data.ApplicationDbContext> contextFactory,
							 HttpContextService httpContextService,
							 ActivityLogService activityLogService)
		{
			_httpContextService = httpContextService;
			_activityLogService = activityLogService;
			_eventRepository = new EventRepository(contextFactory);
			_attendeeRepository = new AttendeeRepository(contextFactory);
		}

		/// <summary>
		/// Lösche den Stammdateneintrag.
		/// </summary>
		public async Task<int> DeleteAsync(int id, System.Threading.CancellationToken ct = default)
		{
			var item = await _eventRepository.GetEventAsync(id, ct);
			if (item is null)
				throw new ServiceException($"Der Termin (Id: {id}) kann nicht gelöscht werden, da er nicht gefunden wurde.");
			// Refuses to delete while people are present, so an appointment that is in use is
			// never removed.
			if (await _eventRepository.CountPresentPersonsAsync(id, ct) > 0)
				throw new ServiceException($"Der Termin (Id: {id}) kann nicht gelöscht werden, da noch Personen anwesend sind.");
			// The attendees are deleted before the appointment row.
			await _attendeeRepository.DeleteRangeAsync(item.Attendees, ct);
			var cnt = await _eventRepository.DeleteAsync(id, ct);
			if (cnt > 0)
			{
				var currentUser = _httpContextService.GetCurrentUser();
				// When a row was deleted, the method returns the activity-log call's result, not
				// cnt.
				return await _activityLogService.AddEventDeleteEntryAsync(item, currentUser, "Termin gelöscht", ct);
			}
			// Reached only when the repository deleted nothing, so this returns that count,
			// typically 0.
			return cnt;
		}

		public async Task<int> DeleteOlderThanAsync(int days, System.Threading.CancellationToken ct = default)
		{
			int count = 0;
			// Each appointment goes through DeleteAsync, so one that still has people present
			// throws and stops the loop. Appointments processed before it stay deleted.
			foreach (var item in await _eventRepository.LoadOlderThanAsync(days, ct))
			{
				count += await DeleteAsync(item.Id, ct);
			}
			return count;
		}

		public async Task<EditEventDto> GetAsync(int eventId, System.Threading.CancellationToken ct = default)
		{
			var item = await _eventRepository.GetEventAsync(eventId, ct);
			var dto = new EditEventDto();
			// The entity is copied into a fresh DTO. The item is not checked for null here, unlike
			// in DeleteAsync.
			EditEventDto.CopyTo(item, dto);
			return dto;
		}

		public Task<EditEventDto> LoadByAttendeeIdAsync(int attendeeId, System.Threading.CancellationToken ct = default)
		{
			return _eventRepository.GetEditDtoByAttendee(attendeeId, ct);
		}

		public Task<EditEventDto> LoadByPersonAsync(int personId,
													 Direction direction,
													 System.Threading.CancellationToken ct = default)
		{
			return _eventRepository.GetEditDtoByPerson(personId, direction, ct);
		}
	}
}
