/*
 * Holds an in-memory set of presence entries behind one lock, so several threads can look entries
 * up by attendee id (a key of an entry's Events), person id or event id, list them through a
 * filter, add or remove them and update document status. Queries returning many entries copy them
 * into a list inside the lock, so callers iterate a snapshot. Adds, removes and document-status
 * changes raise OnChange synchronously while the lock is held; Clear empties the set without
 * raising it.
 */
using Microsoft.Extensions.Logging;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyveTor.Shared.States
{
    public class PresenceStateProvider
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Every public method takes this lock before reading or changing _hashSet.
        /// </summary>
        private readonly object _lock;
        /// <summary>
        /// Duplicates are decided by the equality PresenceDto defines, which AddEntry and
        /// RemoveEntry rely on through Contains.
        /// </summary>
        private readonly HashSet<PresenceDto> _hashSet = new HashSet<PresenceDto>();


        /// <summary>
        /// Handlers run on the caller's thread inside the lock; a handler calling back into this
        /// provider re-enters the lock without blocking.
        /// </summary>
        public event Action? OnChange;

        public PresenceStateProvider(ILogger<PresenceStateProvider> logger)
        {
            this._lock = new object();
            this._logger = logger;

        }

        public PresenceDto? GetEntryByAttendee(int attendeeId)
        {
            // If several entries hold the attendee id in Events, the first found in set
            // enumeration order is returned.
            lock (_lock) { return _hashSet.FirstOrDefault(a => a.Events.ContainsKey(attendeeId)); }
        }

        public PresenceDto? GetEntryByPerson(int personId)
        {
            lock (_lock) { return _hashSet.FirstOrDefault(a => a.PersonId == personId); }
        }

        public IEnumerable<PresenceDto> GetEntriesByEvent(int eventId)
        {
            lock (_lock)
            {
                // The query is evaluated inside the lock, so callers receive a snapshot.
                return _hashSet.Where(a => a.Events.Any(e => e.Value.EventId == eventId)).ToList();
            }
        }

        public int Count()
        {
            lock (_lock)
            {
                return _hashSet.Count;
            }
        }

        public void SetEntryDocumentStatus(int attendeeId, DocumentNeededStatusResult documentNeededStatus)
        {
            lock (_lock)
            {
                // Calling GetEntryByAttendee here re-enters the same lock, which Monitor allows on
                // the owning thread.
                var entry = GetEntryByAttendee(attendeeId);
                if (entry == null)
                    return;

                // The stored result is replaced only when Status differs; a result with the same
                // Status but another message is ignored and OnChange does not fire.
                if (entry.DocumentStatus.Status != documentNeededStatus.Status)
                {
                    entry.DocumentStatus = documentNeededStatus;
                    OnChange?.Invoke();
                }
            }
        }
        public void AddEntry(PresenceDto entry)
        {
            lock (_lock)
            {
                // Checked explicitly so a duplicate is logged; HashSet.Add alone would just return
                // false.
                if (_hashSet.Contains(entry))
                {
                    _logger.LogWarning("Trying to add duplicate to PresenceState. Value = '{firstName} {lastName}'", entry.FirstName, entry.LastName);
                    return;
                }

                _hashSet.Add(entry);
                OnChange?.Invoke();
            }
        }

        public void RemoveEntry(PresenceDto entry)
        {
            lock (_lock)
            {
                if (!_hashSet.Contains(entry))
                {
                    _logger.LogWarning("Trying to remove non existing entry from PresenceState. Value = '{firstName} {lastName}'", entry.FirstName, entry.LastName);
                    return;
                }

                _hashSet.Remove(entry);
                OnChange?.Invoke();
            }
        }

        public void RemoveEntryByAttendee(int attendeeId)
        {
            // Ids of zero or below return before locking, so for example attendeeId 0 removes
            // nothing.
            if (attendeeId <= 0) return;

            lock (_lock)
            {
                var entry = _hashSet.FirstOrDefault(a => a.Events.ContainsKey(attendeeId));
                if (entry == null)
                    return;

                if (!_hashSet.Contains(entry))
                {
                    _logger.LogWarning("Trying to remove non existing entry from PresenceState. Value = '{firstName} {lastName}'", entry.FirstName, entry.LastName);
                    return;
                }

                _hashSet.Remove(entry);
                OnChange?.Invoke();
            }
        }

        public void RemoveEntryByPerson(int personId)
        {
            if (personId <= 0) return;

            lock (_lock)
            {
                var entry = _hashSet.FirstOrDefault(a => a.PersonId == personId);
                if (entry == null)
                    return;

                if (!_hashSet.Contains(entry))
                {
                    _logger.LogWarning("Trying to remove non existing entry from PresenceState. Value = '{firstName} {lastName}'", entry.FirstName, entry.LastName);
                    return;
                }

                _hashSet.Remove(entry);
                OnChange?.Invoke();
            }
        }

        public bool AnyAttendee(int attendeeId)
        {
            if (attendeeId <= 0) return false;

            lock (_lock)
            {
                return _hashSet.Any(a => a.Events.ContainsKey(attendeeId));
            }
        }

        public bool AnyPerson(int personId)
        {
            if (personId <= 0) return false;

            lock (_lock)
            {
                return _hashSet.Any(a => a.PersonId == personId);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _hashSet.Clear();
            }
        }

        public IEnumerable<PresenceDto>? GetEntries(PresenceFilter? filter)
        {
            lock (_lock)
            {
                // The query is evaluated inside the lock, so callers receive a snapshot of the set.
                IQueryable<PresenceDto> query = _hashSet.AsQueryable();

                if (filter != null)
                    query = InternalApplyFilter(query, filter);

                return query.ToList();
            }
        }

        // --- Filter helpers

        private static IQueryable<PresenceDto> InternalApplyFilter(IQueryable<PresenceDto> query, PresenceFilter filter)
        {
            // A null IsOverdue means the overdue flag is not filtered.
            if (filter.IsOverdue != null)
                query = query.Where(p => p.IsOverdue == filter.IsOverdue);

            if (!string.IsNullOrWhiteSpace(filter.FilterText))
            {
                // Both sides are lowercased, making the match case-insensitive; with text "ann
                // sm", FirstName "Ann" and LastName "Smith" match through the combined "ann
                // smith", though neither name alone contains it.
                var filterText = filter.FilterText.ToLower();
                // Because && binds tighter than ||, each field check is guarded by its own null
                // test; a null LastName counts as empty in the combined name.
                query = query.Where(p =>
                             p.CompanyName != null && p.CompanyName.ToLower().Contains(filterText) ||
                             p.FirstName != null && (p.FirstName.ToLower() + ' ' + (p.LastName ?? "").ToLower()).Contains(filterText) ||
                             p.LastName != null && p.LastName.ToLower().Contains(filterText));
            }

            // A LocationId of null, zero or below leaves locations unfiltered.
            if (filter.LocationId != null && filter.LocationId > 0)
                query = query.Where(p => p.LocationId == filter.LocationId);

            return query;
        }



    }
}
