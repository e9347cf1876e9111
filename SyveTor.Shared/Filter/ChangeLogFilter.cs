/*
 * Holds the criteria for searching change log entries: a date range, a change action, an object
 * type with an object reference, and free text. Each setter stores its value and calls
 * NotifyPropertyChanged with the property's name only when the value differs. IsModified reports
 * whether any criterion is set, and two static lists supply the enum choices.
 */
using System;
using System.Collections.Generic;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;

namespace SyveTor.Shared.Filter
{
    public class ChangeLogFilter : BaseFilter
    {
        private ChangeAction? _action;
        private DateTime? _endDate;
        private string _filterText;
        private int? _objectReference;
        private ObjectType? _objectType;
        private DateTime? _startDate;

        /// <summary>
        /// Start of the date range. Every setter here compares with == first, so repeating the
        /// current value, including null, sends no notification.
        /// </summary>
        public DateTime? StartDate
        {
            get => _startDate;
            set
            {
                if (_startDate == value) return;
                _startDate = value;
                NotifyPropertyChanged("StartDate");
            }
        }

        public DateTime? EndDate
        {
            get => _endDate;
            set
            {
                if (_endDate == value) return;
                _endDate = value;
                NotifyPropertyChanged("EndDate");
            }
        }

        public ChangeAction? Action
        {
            get => _action;
            set
            {
                if (_action == value) return;
                _action = value;
                NotifyPropertyChanged("Action");
            }
        }

        public ObjectType? ObjectType
        {
            get => _objectType;
            set
            {
                if (_objectType == value) return;
                _objectType = value;
                NotifyPropertyChanged("ObjectType");
            }
        }

        public int? ObjectReference
        {
            get => _objectReference;
            set
            {
                if (_objectReference == value) return;
                _objectReference = value;
                NotifyPropertyChanged("ObjectReference");
            }
        }

        public string FilterText
        {
            get => _filterText;
            set
            {
                if (_filterText == value) return;
                _filterText = value;
                NotifyPropertyChanged("FilterText");
            }
        }

        /// <summary>
        /// True when any of the six backing fields is non-null. An empty FilterText counts, so
        /// FilterText = "" alone makes it true, while all fields null gives false.
        /// </summary>
        public override bool IsModified => _filterText != null || _action != null || _startDate != null ||
                                           _endDate != null || _objectReference != null || _objectType != null;

        /// <summary>
        /// Built once for the type and shared by every instance, for binding the ChangeAction
        /// choices. ObjectTypes below follows the same pattern.
        /// </summary>
        public static IEnumerable<EnumWrapper<ChangeAction>> ArchiveActions { get; } =
            EnumWrapper<ChangeAction>.GetValues(true);

        public static IEnumerable<EnumWrapper<ObjectType>> ObjectTypes { get; } =
            EnumWrapper<ObjectType>.GetValues(true);
    }
}
