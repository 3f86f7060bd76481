/*
 * Deep-copies grid filter trees: every filter is rebuilt with the same field, value and operators,
 * and its nested group is cloned recursively, so changing a copy's groups leaves the source
 * untouched.
 */
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.DAL.BOM.Popups;

namespace TrackIt.Core.DAL.BOM.Common.Grids
{
    public static class GridViewFilterExtensions
    {
        /// <summary>
        /// Copies of the filters, their groups copied too.
        /// </summary>
        public static IEnumerable<GridViewFilter> Clone(this IEnumerable<GridViewFilter> filters)
        {
            // Runs lazily: nothing is copied, and a null source throws, only once the result is
            // enumerated.
            foreach (var filter in filters)
            {
                yield return new GridViewFilter
                {
                    field = filter.field,
                    value = filter.value,
                    @operator = filter.@operator,
                    logicalOperator = filter.logicalOperator,
                    filters = filter.filters?.Clone().ToList()
                };
            }
        }
    }
}
