/*
 * Holds the criteria for searching activity log entries: a start and end date, an activity kind,
 * an object type with an object reference, and free text. Each setter stores its value and calls
 * NotifyPropertyChanged with the property's name only when the value really differs. IsModified
 * reports whether any criterion is set, and two static lists supply the enum choices.
 */
using System;
using System.Collections.Generic;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;

namespace SyveTor.Shared.Filter
{
    public class ActivityLogFilter : BaseFilter
    {
        private Activity? _activity;
        private DateTime? _endDate;
        private string _filterText;
        private int? _objectReference;
        private ObjectType? _objectType;
        private DateTime? _startDate;

        /// <summary>
        /// Start of the date range. This setter and its siblings compare with ==, so assigning the
        /// same date again, or null when already null, raises no notification.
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

        public Activity? Activity
        {
            get => _activity;
            set
            {
                if (_activity == value) return;
                _activity = value;
                NotifyPropertyChanged("Activity");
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
        /// True as soon as any of the six backing fields is non-null. An empty FilterText counts as
        /// set, so FilterText = "" makes this true while FilterText = null alone leaves it false.
        /// </summary>
        public override bool IsModified => _filterText != null || _startDate != null || _endDate != null ||
                                           _objectReference != null || _objectType != null || _activity != null;

        /// <summary>
        /// Static, so the list is built once for the type and shared by every instance, for binding
        /// the Activity choices. ObjectTypes below follows the same pattern.
        /// </summary>
        public static IEnumerable<EnumWrapper<Activity>> ArchiveActions { get; } = EnumWrapper<Activity>.GetValues(true);

        public static IEnumerable<EnumWrapper<ObjectType>> ObjectTypes { get; } =
            EnumWrapper<ObjectType>.GetValues(true);
    }
}
