using System;
using System.Linq;
using NAMMETADATALib;
using TrackIt.Core.DAL.BOM.Popups;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL.Popups.GridViewProcessors
{
    /// <summary>
    /// Builds columns from a popup tab's folders; subclasses choose the tab, the header text and
    /// the sort order.
    /// </summary>
    public class TabGridViewProcessor : IGridViewProcessor
    {
        protected ApplicationContext ApplicationContext { get; }

        public TabGridViewProcessor(ApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
        }
        
        /// <summary>
        /// Process the GridViewInfo instance
        /// </summary>
        /// <param name="gridViewParams">GridViewParams instance</param>
        /// <param name="gridView">GridView instance</param>
        public void Process(GridViewParams gridViewParams, GridView gridView)
        {
            // A null tab leaves the grid view untouched.
            var moduleTab = GetModuleTab(gridViewParams, gridView);
            
            if (moduleTab != null)
            {
                gridView.viewDisplayName = moduleTab.DisplayName;

                var actualWidth = 0;
                var folders = moduleTab.Folders;
                for (var i = 0; i <= folders.Count - 1; i++)
                {
                    var folder = folders.GetFolderByIndex(i);
                    var field = folder.Field; 
                    
                    // The sorter comes from the first folder even when the current group cannot
                    // see that field.
                    if (i == 0)
                        gridView.layout.sorter = GetSorter(moduleTab, field);

                    // Fields the current group cannot see get no field entry and no column, and
                    // their widths are not summed.
                    if (ApplicationContext.CurrentGroup.get_FieldInView(field))
                    {
                        actualWidth = actualWidth + folder.Width;
                        var displayName = GetFieldDisplayName(gridViewParams, gridView, folder, field);

                        var gridViewField = new GridViewField
                        {
                            sequence = field.Sequence,
                            dbType = field.DBType,
                            deType = field.DEType
                        };

                        gridView.layout.fields.Add(gridViewField);

                        var gridViewColumn = new GridViewColumn
                        {
                            field = field.Sequence,
                            header = displayName,
                            width = folder.Width
                        };

                        gridView.layout.columns.Add(gridViewColumn);
                    }
                }

                // The divisor counts all folders, including those skipped above.
                var widthOffset = CalculateColumnsWidthOffset(moduleTab, actualWidth, folders.Count);
                gridView.layout.columns.ForEach(column => column.width += widthOffset);
                
                // Zero keeps the grid view's existing page size.
                if (moduleTab.NumRowsToDisplay != 0)
                    gridView.pageSize = moduleTab.NumRowsToDisplay;
            }
        }

        /// <summary>
        /// Returns the Form PopupTab.
        /// </summary>
        /// <param name="gridViewParams">GridViewInfo instance</param>
        /// <param name="gridView">GridView instance</param>
        /// <returns>An instance of IMTab type</returns>
        protected virtual IMTab GetModuleTab(GridViewParams gridViewParams, GridView gridView)
        {
            return ApplicationContext.MetaData.GetPopupTabFor(gridView.viewSequence, ApplicationContext.CurrentGroup.Sequence);
        }

        /// <summary>
        /// Returns the name of the field.
        /// </summary>
        /// <param name="gridViewParams">GridViewInfo instance</param>
        /// <param name="gridView">GridView instance</param>
        /// <param name="folder">IMFolder instance</param>
        /// <param name="field">IMField instance</param>
        /// <returns>Returns the name of the Field as string type.</returns>
        protected virtual string GetFieldDisplayName(GridViewParams gridViewParams, GridView gridView, IMFolder folder, IMField field)
        {
            return gridView.ViewModule.Fields.GetFieldBySequence(field.Sequence).DisplayName;
        }

        /// <summary>
        /// Returns the GridViewSorter instance.
        /// </summary>
        /// <param name="moduleTab">IMTab instance</param>
        /// <param name="field"> IMField instance</param>
        /// <returns>An instance of GridViewSorter type</returns>
        protected virtual GridViewSorter GetSorter(IMTab moduleTab, IMField field)
        {
            return new GridViewSorter
            {
                field = field.Sequence,
                fieldName = field.DisplayName,
                direction = "asc"
            };
        }

        #region Private Methods
        /// <summary>
        /// Calculates the total of the columns width. If the actual width is greater than the popup width then remaining divided value added to each column width 
        /// </summary>
        /// <param name="popupTab"></param>
        /// <param name="actualWidth"></param>
        /// <param name="foldersCount"></param>
        /// <returns></returns>
        private static int CalculateColumnsWidthOffset(IMTab popupTab, int actualWidth, int foldersCount)
        {
            const int GridPadding = 10;
            const int DefaultPopupWidth = 786;

            // A PopUpWidth of zero falls back to 786.
            var popupWidth = popupTab.PopUpWidth == 0 ? DefaultPopupWidth : popupTab.PopUpWidth;
            // Example: popup 786, padding 10 and columns totalling 600 leave 176; with 5 folders
            // that is 35 plus a remainder of 1, so 36 is added to each column. No space left, or
            // no folders, gives 0.
            var remainingWidth = popupWidth - GridPadding - actualWidth;
            var widthOffset = 0;

            if (remainingWidth > 0 && foldersCount > 0)
                widthOffset = (int)Math.Truncate((decimal)remainingWidth / foldersCount) + (int)Math.Truncate((decimal)remainingWidth % foldersCount);

            return widthOffset;
        }
        #endregion //Private Methods
    }
}
