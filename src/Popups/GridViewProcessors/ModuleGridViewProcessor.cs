/*
 * Fills in a module grid view whose columns are already listed. It localizes a numeric display
 * name, gives every column the same computed width and the field's display name as its header,
 * adds a matching field entry for each column, and makes sure a sort field and its name are set.
 * Field details come from the view module's field collection, looked up by each column's field
 * sequence.
 */
using TrackIt.Core.DAL.BOM.Popups;
using TrackIt.Core.DAL.DataAccess;
using System;
using System.Linq;

namespace TrackIt.Core.BLL.Popups.GridViewProcessors
{
    public class ModuleGridViewProcessor : IGridViewProcessor
    {
        #region Constants
        /** Default column width to be used while fetching the values from SQL. */
        private const int DefaultColumnWidth = 759;
        #endregion //Constants

        #region Private Variable
        private readonly ApplicationContext _applicationContext;
        #endregion //Private Variable

        #region Constructor
        public ModuleGridViewProcessor(ApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }
        #endregion //Constructor

        #region Method
        public void Process(GridViewParams gridViewParams, GridView gridView)
        {
            var viewModule = gridView.ViewModule;

            // An int display name is a resource id and is replaced with its localized string.
            if (gridView.viewDisplayName is int)
            {
                gridView.viewDisplayName = _applicationContext.ResourceManager.GetLocalizedString((int)gridView.viewDisplayName, MGCResManager.MsgDataType.RESID);
            }

            if (gridView.layout.columns.Count > 0)
            {
                /**
                 * Below code using to set the width for first column.
                 */
                var width = gridView.layout.columns.First().width;

                /** Set the column width to default if first xolumn width is not available. */
                if (width == 0)
                {
                    width = DefaultColumnWidth;
                }
                
                /** Calculate the column width. */
                var upperBound = gridView.layout.columns.ToArray().GetUpperBound(0);
                // GetUpperBound(0) is the column count minus one. With three columns and a first
                // width of 300, 300/2 = 150, plus 1 gives 151 for every column; a single column
                // keeps its width. Math.Round rounds halves to even, so 301/2 = 150.5 becomes 150.
                if(upperBound > 0)
                {
                    width = (int)(Math.Round(Convert.ToDouble(width) / upperBound) + 1);    
                }

                var position = 0;
                foreach (var gridViewColumn in gridView.layout.columns)
                {
                    var field = viewModule.Fields.GetFieldBySequence(gridViewColumn.field);

                    // With no sorter, the first column's field becomes an ascending sort; later
                    // columns then take the else branch, which only fills in the name when the
                    // sorter's field matches.
                    if(gridView.layout.sorter == null)
                    {
                        if(position++ == 0)
                        {
                            gridView.layout.sorter = new GridViewSorter
                            {
                                field = field.Sequence,
                                fieldName = field.DisplayName,
                                direction = "asc"
                            };
                        }
                    }
                    else
                    {
                        if(gridView.layout.sorter.field == field.Sequence)
                        {
                            gridView.layout.sorter.fieldName = field.DisplayName;
                        }
                    }

                    gridViewColumn.header = field.DisplayName;
                    gridViewColumn.width = width;

                    var gridViewField = new GridViewField
                    {
                        sequence = field.Sequence,
                        dbType = field.DBType,
                        deType = field.DEType
                    };

                    // For view modules -3 and -48 these named fields are sent with a fixed
                    // sequence instead of their own, while the column keeps the real field.
                    if(viewModule.Sequence == -3 && field.DisplayName == "FORMSEQ")
                    {
                        gridViewField.sequence = 4;
                    }
                    if (viewModule.Sequence == -48 && field.DisplayName == "FORMSEQ")
                    {
                        gridViewField.sequence = 4;
                    }
                    if (viewModule.Sequence == -3 && field.DisplayName == "CLIENTFORMSEQ")
                    {
                        gridViewField.sequence = 7;
                    }

                    gridView.layout.fields.Add(gridViewField);
                }
            }

            // Covers a sorter given without a name whose field had no column, including a grid
            // with no columns at all.
            if(gridView.layout.sorter != null && string.IsNullOrEmpty(gridView.layout.sorter.fieldName))
            {
                var gridViewSortField = viewModule.Fields.GetFieldBySequence(gridView.layout.sorter.field);
                gridView.layout.sorter.fieldName = gridViewSortField.DisplayName;
            }
        }
        #endregion //Method
    }
}
