/*
 * Base class for the business components: it keeps the application context and builds a
 * data-access object from it in the constructor, which Dispose later releases. The string
 * constants are format templates that subclasses fill in and join into filter, order and paging
 * text for that data-access object. The instance helpers pass metadata sync, refresh, localized
 * text and system-property requests on to the context. The static helpers map a BOMObject type or
 * instance to its metadata module by sequence number and read field definitions from that module.
 */
using MGCResManager;
using NAMMETADATALib;
using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL
{
    public partial class Component:IDisposable
    {
        public const string MatchBySequenceFilterFormat = "[SEQUENCE] = {0}";
        /// <summary>
        /// The value goes in after the quoted column name exactly as given, so text values must
        /// already carry their quotes; for example, string.Format(MatchFilterFormat, "Rating", 5)
        /// gives "Rating" = 5. MatchByTextFilterFormat produces the same text.
        /// </summary>
        public const string MatchFilterFormat = "\"{0}\" = {1}";
        public const string GreaterEqualFilterFormat = "\"{0}\" >= {1}";
        public const string MatchByTextFilterFormat = "\"{0}\" = {1}";
        public const string NotMatchByTextFilterFormat = "\"{0}\" != {1}";
        public const string MatchPartialFilterFormat = "\"{0}\" LIKE {1}";
        public const string IsNullFilterFormat = "\"{0}\" is null";
        public const string AndFilter = " AND ";
        public const string OrFilter = " OR ";
        public const string AndFilterFormat = "{0} AND {1}";
        /// <summary>
        /// The parentheses keep the OR pair together when it is joined to other conditions with
        /// AND.
        /// </summary>
        public const string ORFilterFormat = "( {0} OR {1} )";
        public const string InFilterFormat = "\"{0}\" IN ({1})";
        public const string NotInFilterFormat = "\"{0}\" NOT IN ({1})";
        public const string FilterBlockFormat = "({0})";
        public const string OrderByFormat = " ORDER BY \"{0}\"";
        public const string OrderByFormatDescending = " ORDER BY \"{0}\" desc ";
        public const string OrderBy = "ORDER BY";
        public const string Ascending = "ASC";
        public const string Descending = "DESC";
        /// <summary>
        /// Paging template: {0} is the source, {1} the column list, {2} a complete ORDER BY clause
        /// used both inside OVER() and on the outer result, {3} the WHERE condition, {4} the number
        /// of rows to skip and {5} the page size. Skipping 20 with a page size of 10 returns the
        /// rows numbered 21 to 30.
        /// </summary>
        public const string queryFormat = "\r\n                SELECT TOP {5} {1} FROM \r\n                (\r\n                    SELECT \r\n                        {1}, \r\n                        ROW_NUMBER() OVER ({2}) RowNumber\r\n                    FROM {0}\r\n                    WHERE {3}\r\n                ) records\r\n                WHERE RowNumber > {4}\r\n                {2}";
        protected Component(ApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
            DataAccess = new TrackIt.Core.DAL.DataAccess.DataAccess(ApplicationContext);
        }
        public virtual void Dispose()
        {
            // Skips the release when no data-access object was ever assigned.
            if (DataAccess != null)
            {
                DataAccess.Dispose();
            }
        }
        protected ApplicationContext ApplicationContext { get; set; }
        #region Data Processor Methods

        protected void SyncChanges(SyncChangesObject syncChangesObject)
        {
            ApplicationContext.MetaData.SyncChanges(syncChangesObject.Action, syncChangesObject.Category, syncChangesObject.Parameter);
        }
        /// <summary>
        /// Applies the entries in array order through the single-object overload.
        /// </summary>
        protected void SyncChanges(SyncChangesObject[] syncChangesObject)
        {
            foreach (SyncChangesObject p in syncChangesObject)
                SyncChanges(p);
        }
        protected void RefreshChanges(SyncChangesObject syncChangesObject)
        {
            ApplicationContext.MetaData.Refresh(syncChangesObject.Action, syncChangesObject.Category, syncChangesObject.Parameter);
        }
        protected string LocalizedText(int id, MsgDataType dataType = MsgDataType.SQLText)
        {
            return ApplicationContext.ResourceManager.GetLocalizedString(id, dataType);
        }
        protected string GetSysProp(string nameProp)
        {
            // Gives an empty string instead of reading SysProp when the context has no metadata
            // loaded.
            if (ApplicationContext.MetaData == null) return "";
            return ApplicationContext.MetaData.SysProp[nameProp];
        }

        #endregion

        #region Dynamic Metadata Methods

        public static IMModule GetModule<T>(IMMetadata metadata) where T : BOMObject
        {
            int sequence = TrackIt.Core.DAL.DataAccess.DataAccess.GetModuleSequence<T>();

            // A sequence of 0 means the type maps to no module, so the lookup is skipped and null
            // is returned.
            return sequence != 0 ? metadata.Modules.GetModuleBySequence(sequence) : null;
        }
        public static IMModule GetModule(BOMObject bomobject, IMMetadata metadata)
        {
            int sequence = TrackIt.Core.DAL.DataAccess.DataAccess.GetModuleSequence(bomobject);

            return sequence != 0 ? metadata.Modules.GetModuleBySequence(sequence) : null;
        }
        public IMField GetModuleField<T>(int sequence) where T : BOMObject
        {
            return GetModuleField<T>(ApplicationContext.MetaData, sequence);
        }
        public static IMField GetModuleField<T>(IMMetadata metadata, int sequence) where T : BOMObject
        {
            return GetModule<T>(metadata).Fields.GetFieldBySequence(sequence);
        }
        public static List<IMField> GetFields<T>(IMMetadata metadata) where T : BOMObject
        {
            return GetModule<T>(metadata).Fields.ToList();
        }
        /// <summary>
        /// Unlike GetFields&lt;T&gt;, an unknown module sequence yields an empty list rather than
        /// going through a null module.
        /// </summary>
        public static List<IMField> GetFields(IMMetadata metadata, int moduleSequence)
        {
            List<IMField> fields = new List<IMField>();

            IMModule module = metadata.Modules.GetModuleBySequence(moduleSequence);
            if (module != null)
                fields = module.Fields.ToList();

            return fields;
        }
        public IMField GetField(int moduleSequence, int sequence)
        {
            return ApplicationContext.MetaData.Modules.GetModuleBySequence(moduleSequence).Fields.GetFieldBySequence(sequence);
        }
        public static int GetModuleSequence<T>() where T : BOMObject
        {
            // Reads T's public static ModuleSequence property by reflection. Null is passed as the
            // instance because the property is static, and the boxed result is cast to int.
            return (int)typeof(T).GetProperty("ModuleSequence", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty).GetValue(null);
        }

        #endregion
    }
}
