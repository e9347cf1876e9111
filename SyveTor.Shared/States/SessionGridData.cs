/*
 * Pairs a grid layout string, empty by default, with a filter fixed at construction, null when
 * none given.
 */
using SyveTor.Shared.Filter;

namespace SyveTor.Shared.States
{
    public sealed class SessionGridData
    {
        public SessionGridData(IFilter filter)
        {
            Filter = filter;
        }

        public SessionGridData()
        {
        }

        public string GridLayout { get; set; } = "";
        public IFilter Filter { get; private set; }
    }
}
