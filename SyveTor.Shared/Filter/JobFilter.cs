/*
 * Filter for jobs by status, type, start and end date and free text, raising PropertyChanged only
 * when a value actually changes.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.Filter;

public class JobFilter : BaseFilter
{
    private DateTime? _endDate;
    private JobStatus? _jobStatus;
    private JobType? _jobType;
    private DateTime? _startDate;
    private string? _filterText;

    public JobStatus? JobStatus
    {
        get => _jobStatus;
        set
        {
            // Lifted equality on the nullable enum treats two nulls as equal, so clearing an
            // already empty status raises nothing.
            if (_jobStatus == value) return;

            _jobStatus = value;
            NotifyPropertyChanged();
        }
    }

    public JobType? JobType
    {
        get => _jobType;
        set
        {
            if (_jobType == value) return;

            _jobType = value;
            NotifyPropertyChanged();
        }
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

    /// <summary>
    /// True once either date, the job type or the job status holds a value.
    /// </summary>
    public override bool IsModified => _startDate.HasValue || _endDate.HasValue || _jobType.HasValue || _jobStatus.HasValue;

    /// <summary>
    /// Null means no text is set, and the guard compares strings by value.
    /// </summary>
    public string? FilterText
    {
        get => _filterText;
        set
        {
            if (_filterText == value) return;
            _filterText = value;
            NotifyPropertyChanged();
        }
    }
}
