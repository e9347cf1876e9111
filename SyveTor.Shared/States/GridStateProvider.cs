/*
 * Holds session grid state: the indexer keeps SessionGridData per grid name in a private
 * dictionary, while five get-only properties hold separate presets with default filters.
 */
using System;
using System.Collections.Generic;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;

namespace SyveTor.Shared.States
{
    public sealed class GridStateProvider
    {
        public SessionGridData this[string gridName]
        {
            // Unknown grid names return null instead of throwing.
            get => _gridSettings.TryGetValue(gridName, out var data) ? data : null;
            set
            {
                // Assigning null removes the entry; removing a missing name is harmless.
                if (value is null)
                {
                    _gridSettings.Remove(gridName);
                    return;
                }

                _gridSettings[gridName] = value;
            }
        }

        private readonly IDictionary<string, SessionGridData> _gridSettings =
            new Dictionary<string, SessionGridData>();

        public SessionGridData CompanyGridData { get; } = new SessionGridData(new CompanyFilter());

        /// <summary>
        /// DateTime.Today is read once at construction, so the start date stays fixed.
        /// </summary>
        public SessionGridData EventGridData { get; } = new SessionGridData(new EventFilter
            { DateFilterMode = DateFilterMode.Day, StartDate = DateTime.Today });

        public SessionGridData PersonGridData { get; } = new SessionGridData(new PersonFilter { IsDeleted = false });

        public SessionGridData ActivityLogGridData { get; } = new SessionGridData(new ActivityLogFilter());

        public SessionGridData ChangeLogGridData { get; } = new SessionGridData(new ChangeLogFilter());
    }
}
