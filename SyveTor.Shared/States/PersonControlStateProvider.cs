/*
 * Keeps the pending control entries of persons in two lists, one for direction In and one for
 * every other direction, behind a single lock. Adds, removals and clears change the lists under
 * that lock and then raise OnChange with a null sender, passing true for additions and false
 * otherwise; handlers run while the lock is still held. Readers get copied lists, optionally
 * filtered by location, so they can enumerate without holding the lock.
 */
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.States
{
    public class PersonControlStateProvider
    {
        private readonly IList<ControlEntryDto> _entriesOut = new List<ControlEntryDto>();
        private readonly IList<ControlEntryDto> _entriesIn = new List<ControlEntryDto>();
        /// <summary>
        /// Shared result returned when the requested list is empty, instead of allocating a new
        /// copy.
        /// </summary>
        private readonly IEnumerable<ControlEntryDto> _empty = Enumerable.Empty<ControlEntryDto>();
        private readonly object _lock;

        public event EventHandler<bool> OnChange;

        public PersonControlStateProvider()
        {
            _lock = new object();
        }
        /// <summary>
        /// A null or non-positive locationId means no location filter; any direction other than In
        /// reads the out list.
        /// </summary>
        public IEnumerable<ControlEntryDto> GetEntries(Direction direction, int? locationId)
        {
            switch (direction)
            {
                case Direction.In:
                    lock (_lock)
                    {
                        if (_entriesIn.Count < 1)
                        {
                            return _empty;
                        }
                            
                        // The filtered and unfiltered results are copies of the list,
                        // taken while the lock is held.
                        if (locationId is > 0)
                        {
                            return _entriesIn.Where(p => p.LocationId == locationId).ToList();
                        }
                        return _entriesIn.ToList();
                    }
                default:
                    lock (_lock)
                    {
                        if (_entriesOut.Count < 1)
                        {
                            return _empty;
                        }
                            
                        if (locationId is > 0)
                        {
                            return _entriesOut.Where(p => p.LocationId == locationId).ToList();
                        }
                        return _entriesOut.ToList();
                    }
            }
        }

        public void AddRange(IEnumerable<ControlEntryDto> entries)
        {
            // Each entry is placed by its own Direction property; OnChange is raised once for the
            // whole batch, even when entries is empty.
            lock (_lock)
            {
                foreach (var entry in entries)
                {
                    if (entry.Direction == Direction.In)
                    {
                        _entriesIn.Add(entry);
                    }
                    else
                    {
                        _entriesOut.Add(entry);
                    }
                }
                OnChange?.Invoke(null, true);
            }
        }
        /// <summary>
        /// The list is chosen by the direction argument; entry.Direction is not read here.
        /// </summary>
        public void AddEntry(ControlEntryDto entry, Direction direction)
        {
            lock (_lock)
            {
                if (direction == Direction.In)
                {
                    _entriesIn.Add(entry);
                }
                else
                {
                    _entriesOut.Add(entry);
                }
                OnChange?.Invoke(null, true);
            }
        }

        public void RemoveEntry(ControlEntryDto? entry, Direction direction)
        {
            if (entry == null)
            {
                return;
            }
            lock (_lock)
            {
                if (direction == Direction.In)
                {
                    _entriesIn.Remove(entry);
                }
                else
                {
                    _entriesOut.Remove(entry);
                }
                OnChange?.Invoke(null, false);
            }
        }
        /// <summary>
        /// The lookup and the removal take the lock separately, so the entry found may already be
        /// gone when RemoveEntry runs; Remove then leaves the list unchanged. Only the first entry
        /// with the badge id is removed.
        /// </summary>
        public void RemoveEntry(int badgeId, Direction direction)
        {
            ControlEntryDto? entry;
            lock (_lock)
            {
                if (direction == Direction.In)
                {
                    entry = _entriesIn.FirstOrDefault(p => p.BadgeId == badgeId);
                }
                else
                {
                    entry = _entriesOut.FirstOrDefault(p => p.BadgeId == badgeId);
                }
            }
            RemoveEntry(entry, direction);
        }

        /// <summary>
        /// Changes the entry in place without taking the lock, then notifies with false.
        /// </summary>
        public void SetState(ControlEntryDto entry, ControlEntryStatus status)
        {
            entry.Status = status;
            OnChange?.Invoke(null, false);
        }

        public bool Any(int badgeId, Direction direction)
        {
            if (direction == Direction.In)
            {
                lock (_lock)
                {
                    return _entriesIn.Any(p => p.BadgeId == badgeId);
                }

            }
            else
            {
                lock (_lock)
                {
                    return _entriesOut.Any(p => p.BadgeId == badgeId);
                }
            }
        }

        public void ClearEntries(Direction direction, int? locationId)
        {
            lock (_lock)    
            {
                if (direction == Direction.In)
                {
                    if (locationId is > 0)
                    {
                        // Walks backward from the last index so removing an item does not shift
                        // the ones still to be checked; with three entries, indices 2, 1 and 0 are
                        // visited.
                        for (var i = _entriesIn.Count; i > 0; i--)
                        {
                            if (_entriesIn[i - 1].LocationId == locationId)
                            {
                                _entriesIn.Remove(_entriesIn[i - 1]);
                            }
                        }
                    }
                    else
                    {
                        _entriesIn.Clear();
                    }
                }
                else
                {
                    if (locationId is > 0)
                    {
                        for (var i = _entriesOut.Count; i > 0; i--)
                        {
                            if (_entriesOut[i - 1].LocationId == locationId)
                            {
                                _entriesOut.Remove(_entriesOut[i - 1]);
                            }
                        }
                    }
                    else
                    {
                        _entriesOut.Clear();
                    }
                }
                // Raised even when nothing matched and no entry was removed.
                OnChange?.Invoke(null, false);
            }
        }

    }
}
