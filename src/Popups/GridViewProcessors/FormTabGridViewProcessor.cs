/*
 * Specialises the tab grid setup for a tab inside a form. The tab is found by FormSequence and
 * FormTabSequence instead of by the popup lookup, column headers come from the folder's display
 * name, and the first column's sort direction follows the tab's IsAscending flag.
 */
using NAMMETADATALib;
using TrackIt.Core.DAL.BOM.Popups;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL.Popups.GridViewProcessors
{
    public class FormTabGridViewProcessor : TabGridViewProcessor
    {
        public FormTabGridViewProcessor(ApplicationContext applicationContext) : base(applicationContext)
        {
        }

        protected override IMTab GetModuleTab(GridViewParams gridViewParams, GridView gridView)
        {
            var formTabs = ApplicationContext.MetaData.UserInterfaces.Forms.GetFormBySequence(gridViewParams.FormSequence).Tabs;

            // Returns null, so the base class adds no columns, when no tab matches or when the
            // feature manager excludes the tab's module.
            for (var i = 0; i <= formTabs.Count - 1; i++)
            {
                var moduleTab = formTabs.GetTabByIndex(i);
                if (moduleTab.Sequence == gridViewParams.FormTabSequence)
                {
                    if (ApplicationContext.FeatureManager.isModuleExcluded(moduleTab.Module.Sequence))
                        return null;
                    return moduleTab;
                }
            }
            return null;
        }

        protected override string GetFieldDisplayName(GridViewParams gridViewParams, GridView gridView, IMFolder folder, IMField field)
        {
            return folder.DisplayName;
        }

        protected override GridViewSorter GetSorter(IMTab moduleTab, IMField field)
        {
            // IsAscending 0 gives "desc"; any other value gives "asc".
            return new GridViewSorter
            {
                field = field.Sequence,
                fieldName = field.DisplayName,
                direction = moduleTab.IsAscending == 0 ? "desc" : "asc"
            };
        }
    }
}
