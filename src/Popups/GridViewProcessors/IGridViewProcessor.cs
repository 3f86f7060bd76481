/*
 * Contract for steps that process a grid view using its parameters.
 */
using TrackIt.Core.DAL.BOM.Popups;

namespace TrackIt.Core.BLL.Popups.GridViewProcessors
{
    public interface IGridViewProcessor
    {
        void Process(GridViewParams gridViewParams, GridView gridView);
    }
}
