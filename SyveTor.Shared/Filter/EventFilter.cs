/*
 * Filter for events by text, location, status and date, with a date mode whose Day and Week
 * settings reset the start date or the week number to today's. Most setters skip unchanged values
 * and raise PropertyChanged through the base class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.Filter;

public class EventFilter : BaseFilter
{
    private DateTime? _endDate;
    private DateFilterMode _filterMode = DateFilterMode.All;
    private string _filterText = "";
    private int? _location;
    private DateTime? _startDate;
    private int _weekNumber;
    /// <summary>
    /// Captured at construction; the mode setter does not change it.
    /// </summary>
    private int _year = DateTime.Today.Year;
    private EventStatus? _status;

    /// <summary>
    /// The mode field starts as All, so assigning Day passes the guard, sets the start date to
    /// today and notifies. The following StartDate assignment then finds an equal value and returns
    /// without notifying.
    /// </summary>
    public EventFilter()
    {
        DateFilterMode = DateFilterMode.Day;
        StartDate = DateTime.Today;
    }

    public DateTime? StartDate
    {
        get => _startDate;
        set
        {
            if (_startDate == value) return;
            _startDate = value;
            NotifyPropertyChanged();
        }
    }

    public DateTime? EndDate
    {
        get => _endDate;
        set
        {
            if (_endDate == value) return;
            _endDate = value;
            NotifyPropertyChanged();
        }
    }

    public DateFilterMode DateFilterMode
    {
        get => _filterMode;
        set
        {
            if (_filterMode == value) return;

            // Writes the backing fields directly, so listeners get only the DateFilterMode
            // notification and no separate StartDate or WeekNumber one.
            if (value == DateFilterMode.Day)
                _startDate = DateTime.Today;

            if (value == DateFilterMode.Week)
                _weekNumber = ISOWeek.GetWeekOfYear(DateTime.Today);

            _filterMode = value;
            NotifyPropertyChanged();
        }
    }

    public int WeekNumber
    {
        get => _weekNumber;
        set
        {
            if (_weekNumber == value) return;
            _weekNumber = value;
            NotifyPropertyChanged();
        }
    }

    public int Year
    {
        get => _year;
        set
        {
            if (_year == value) return;
            _year = value;
            NotifyPropertyChanged();
        }
    }

    public override bool IsModified
    {
        // True when any criterion differs from its initial state: text other than its empty start
        // value, a location, either date, a mode other than Day, a week number other than 0, or a
        // status.
        get => _filterText != ""
            || _location.HasValue
            || _startDate.HasValue
            || _endDate.HasValue
            || _filterMode != DateFilterMode.Day
            || _weekNumber != 0
            || _status.HasValue;
    }

    public string FilterText
    {
        get => _filterText;
        set
        {
            if (_filterText == value) return;
            _filterText = value;
            NotifyPropertyChanged();
        }
    }

    public int? LocationId
    {
        get => _location.GetValueOrDefault();
        set
        {
            if (_location == value) return;
            _location = value;
            NotifyPropertyChanged();
        }
    }

    public EventStatus? Status
    {
        get => _status;
        set
        {
            _status = value;
            NotifyPropertyChanged();
        }
    }
}
