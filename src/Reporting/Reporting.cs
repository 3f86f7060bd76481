#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraReports.UI;
using NAMMETADATALib;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.Configuration;
using TrackIt.Core.DAL.BOM.Reporting;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;
using NAMDATALib;
using TrackIt.Core.Utilities.Common.Logging;

#endregion

namespace TrackIt.Core.BLL.Reporting
{
    /// <summary>
    /// Business component for reports. Report categories and data sources are read from the
    /// reporting XML configuration on first use and reused for the life of this instance.
    /// </summary>
    public class Reporting : Component
    {
        private DataSourcesConfiguration _dataSourcesConfiguration;
        private CategoriesConfiguration _categoriesConfiguration;

        /// <summary>
        /// Ids listed here are never returned by GetReportCategories, whatever the user's rights.
        /// </summary>
        private readonly int[] _excludedCategoriesList = new[]
        {
            Report.ReportCategories.PurchaseItemReport //exclude Purchase Item category
        };

        public Reporting(ApplicationContext applicationContext) : base(applicationContext)
        {
        }

        public Report GetReport(int sequence, DataAccess.RetrieveContext context = null)
        {
            return DataAccess.RetrieveObject<Report>(sequence, context);
        }

        /// <summary>
        ///     Persist specified Report object.
        /// </summary>
        /// <param name="report">The Report object to persist.</param>
        /// <param name="vParams">Parameters</param>
        /// <param name="vOptions">
        ///     A list Pairs (Key, Value). Example of possible values: Chart="Y",
        ///     Parent="Y"...
        /// </param>
        /// <returns>The persisted Report object.</returns>
        public Report PersistReport(Report report, MData vParams = null, MData vOptions = null)
        {
            return DataAccess.PersistObject(report, vParams, vOptions);
        }

        public void DeleteReports(IList<int> ids, MData vParams = null, MData vOptions = null)
        {
            DataAccess.DeleteObjects<Report>(ids, vParams, vOptions);
        }


        /// <summary>
        /// Only chart reports of the given module match. With no sequence, the one flagged for all
        /// modules is picked; otherwise the row with that number.
        /// </summary>
        public Report GetPreviewReport(int module, int? reportSeq)
        {
            var moduleField     = GetModuleField<Report>(Report.Fields.Module);
            var chartField      = GetModuleField<Report>(Report.Fields.ChartReport);
            var allModulesField = GetModuleField<Report>(Report.Fields.AllModules);
            var idField         = GetModuleField<Report>(Report.Fields.RowNumber);

            var conditions = string.Format(AndFilterFormat,
                                           string.Format("\"{0}\" = {1}", chartField.name, 1),
                                           string.Format("\"{0}\" = {1}", moduleField.name, module));

            // Null and 0 both mean that no specific report was asked for.
            if (reportSeq == null || 0 == reportSeq)
            {
                conditions = string.Format(AndFilterFormat, conditions,
                                           string.Format("\"{0}\" = {1}", allModulesField.name, 1));
            }
            else
            {
                conditions = string.Format(AndFilterFormat, conditions,
                                           string.Format("\"{0}\" = {1}", idField.name, reportSeq));
            }

            // The DataView field is not loaded, so the returned preview report comes back without
            // it.
            var context = new DataAccess.RetrieveContext {ExcludeFields = new[] {Report.Fields.DataView}};
            return DataAccess.RetrieveObject<Report>(conditions, context);
        }
        /// <summary>
        ///     Copy the specified report to a new object.
        /// </summary>
        /// <param name="id">The Report unique id.</param>
        /// <param name="newTitle">The new Title for the copied object.</param>
        /// <returns>The newly created (and persisted) Report object.</returns>
        public Report CopyReport(int id, string newTitle)
        {
            var report = GetReport(id);
            // Outside the purchase item category, the copy is saved twice: first with a blank
            // layout built from the source report, then with the copied layout. The first save's
            // result replaces newReport, so the second save writes to that object rather than to
            // the clone.
            var newReport = report.Clone();

            using (var reportStorageHelper = new ReportStorageHelper(ApplicationContext))
            {
                // The layout is taken before the blank-layout save, so the copied layout is the
                // one written last.
                var newLayout = newReport.Layout;
                newReport.Title = newTitle;
                if (report.Category != Report.ReportCategories.PurchaseItemReport)
                {
                    newReport = reportStorageHelper.SaveReport(newReport, reportStorageHelper.GetBlankReportLayout(report));
                }
                return reportStorageHelper.SaveReport(newReport, newLayout);
            }
        }

        /// <summary>
        ///     Get all reports in the same Category.
        /// </summary>
        /// <param name="categoryId">The Category id.</param>
        /// <param name="context"></param>
        /// <returns>A list of report.</returns>
        public IList<Report> GetReports(int categoryId, DataAccess.RetrieveContext context = null)
        {
            var categoryField = GetModuleField<Report>(Report.Fields.Category);
            var titleField = GetModuleField<Report>(Report.Fields.Title);

            // Category match, ordered by title descending.
            var conditions = string.Format("\"{0}\" = {1}", categoryField.name, categoryId)
                + string.Format(OrderByFormatDescending, titleField.name);

            return DataAccess.RetrieveObjects<Report>(conditions, context);
        }

        /// <summary>
        ///     Get all reports in the same Category.
        /// </summary>
        /// <param name="modules">The List of Module Ids</param>
        /// <param name="context"></param>
        /// <returns>A list of report.</returns>
        public IList<Report> GetReports(IList<int> modules, DataAccess.RetrieveContext context = null)
        {
            var moduleField = GetModuleField<Report>(Report.Fields.Module);
            var titleField = GetModuleField<Report>(Report.Fields.Title);

            // Ids are joined with " ,", e.g. [3, 7] gives "3 ,7". An empty list gives an empty IN
            // list.
            var conditions = string.Format(InFilterFormat, moduleField.name, String.Join( " ,", modules));
            conditions += string.Format(OrderByFormatDescending, titleField.name);

            return DataAccess.RetrieveObjects<Report>(conditions, context);
        }

      /// <summary>
      ///     Get all reports in the same Category.
      /// </summary>
      /// <param name="module">The Module Id</param>
      /// <param name="categoryId">The Category id</param>
      /// <param name="context"></param>
      /// <returns>A list of report.</returns>
      public IList<Report> GetPrintPreviewReports(int module, int categoryId, DataAccess.RetrieveContext context = null)
        {
            var moduleField = GetModuleField<Report>(Report.Fields.Module);
            var categoryField = GetModuleField<Report>(Report.Fields.Category);

            // The single module goes through the IN format, e.g. module 4 gives an IN list of "4".
            var conditions = string.Format(AndFilterFormat, string.Format(InFilterFormat, moduleField.name, module), string.Format("\"{0}\" = {1}", categoryField.name, categoryId));
            conditions += string.Format(OrderByFormatDescending, categoryField.name);

            return DataAccess.RetrieveObjects<Report>(conditions, context);
        }

        /// <summary>
        ///     Find the report with the specified title.
        /// </summary>
        /// <param name="title">The Report title.</param>
        /// <param name="context"></param>
        /// <returns>A report.</returns>
        public Report FindReportByTitle(string title, DataAccess.RetrieveContext context=null)
        {
            var titleField = GetModuleField<Report>(Report.Fields.Title);
            // The title goes into the condition only after StringHelper.GetSafeString, and no
            // quotes are added here.
            var conditions = string.Format("\"{0}\" = {1}", titleField.name, StringHelper.GetSafeString(title));
            return DataAccess.RetrieveObject<Report>(conditions, context);
        }

        /// <summary>
        ///     Get all the report categories.
        /// </summary>
        /// <param name="user">Logged in user</param>
        /// <param name="group">User group</param>
        /// <returns>A list of report category.</returns>
        public IList<ReportCategory> GetReportCategories(IMUser user, IMGroup group)
        {
            // A category is returned only when it is not excluded, does not need system admin (or
            // the user is SA), and has at least one authorised module.
            var cats = new List<ReportCategory>();

            List<int> excludedCategories = _excludedCategoriesList.ToList();

            Categories.ToList().ForEach(category =>
            {
                if (!excludedCategories.Contains(category.Id))
                {
                    if (!category.IsSystemAdminRequired || user.IsSA)
                    {
                         var authorised = category.Modules.Where(module => IsAutorized(module, user, group)).ToList();
                         if (authorised.Count > 0)
                         {
                             // The category is cloned so that narrowing Modules leaves the
                             // configured category untouched.
                             var cat = category.Clone();
                             cat.Modules = authorised;
                             cats.Add(cat);
                         }
                    }
                }
            });

            return cats;
        }

        /// <summary>
        ///     Get a report category
        /// </summary>
        /// <param name="id">category Id</param>
        /// <returns>The Report category</returns>
        public ReportCategory GetReportCategory(int id)
        {
            // Returns null for an unknown id. The filter is set on a clone, so the category held
            // by Categories keeps all its modules. Excluded and SA-only categories are not
            // filtered out here.
            var cat = Categories.FirstOrDefault(category => category.Id == id)?.Clone();

            if (cat != null)
                cat.Modules = cat.Modules.Where(module => IsAutorized(module, ApplicationContext.CurrentUser, ApplicationContext.CurrentGroup)).ToList();
            return cat;
        }

        /// <summary>
        ///     Get all the report data sources that the user is allowed to.
        /// </summary>
        /// <returns>A list of ReportDataSource.</returns>
        public IList<ReportDataSource> GetReportDataSources()
        {
            // A data source is kept when any of its modules appears in some category the current
            // user may see.
            var cats = GetReportCategories(ApplicationContext.CurrentUser, ApplicationContext.CurrentGroup);

            return DataSources.Where(source => source.Modules.Any(module => cats.FirstOrDefault(cat => cat.Modules.Contains(module)) != null)).
                ToList();
        }

        /// <summary>
        ///     Get all the report data sources of a category that the user is allowed to.
        /// </summary>
        /// <param name="catId">Category Id</param>
        /// <returns>A list of ReportDataSource.</returns>
        public IList<ReportDataSource> GetReportDataSources(int catId)
        {
            // An unknown or unauthorised catId leaves this list empty, so no data sources are
            // returned.
            var cat = GetReportCategories(ApplicationContext.CurrentUser, ApplicationContext.CurrentGroup).Where(c => (c.Id == catId)).ToList();

            return DataSources.Where(source => source.Modules.Any(module => cat.FirstOrDefault(c => c.Modules.Contains(module)) != null)).
                ToList();
        }

        /// <summary>
        /// Returns false when the feature manager excludes the module or the metadata has no such
        /// module. Only a found, non-excluded module is checked against CanFetch for the group.
        /// </summary>
        private bool IsAutorized(int moduleSequence, IMUser user, IMGroup group)
        {
            if (!ApplicationContext.FeatureManager.isModuleExcluded(moduleSequence))
            {
                var module = ApplicationContext.MetaData.Modules.GetModuleBySequence(moduleSequence);

                if (module != null)
                {
                    return user.CanFetch[group, module];
                }
                return false;
            }

            return false;
        }

        #region Private Properties

        private IEnumerable<ReportDataSource> DataSources
        {
            get
            {
                if (_dataSourcesConfiguration == null)
                {
                    _dataSourcesConfiguration = XmlConfigurationProvider.GetInstance<ReportingConfigurationProvider>().DataSourcesConfiguration;
                }
                return _dataSourcesConfiguration.DataSources;
            }
        }

        private IEnumerable<ReportCategory> Categories
        {
            get
            {
                if (_categoriesConfiguration == null)
                {
                    _categoriesConfiguration = XmlConfigurationProvider.GetInstance<ReportingConfigurationProvider>().CategoriesConfiguration;
                }
                return _categoriesConfiguration.Categories;
            }
        }

        #endregion Private Properties
    }
}
