/*
 * Holds the country list in memory: Set swaps in a new list reference, and Countries exposes it as
 * a read-only enumerable, empty until set.
 */
using System.Collections.Generic;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.States
{
    public class CountryStateProvider
    {
        public IEnumerable<Country> Countries => _countries;

        private IList<Country> _countries = [];

        public void Set(IList<Country> countries)
        {
            _countries = countries;
        }
    }
}
