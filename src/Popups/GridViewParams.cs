/*
 * Holds the sequence numbers, source type, filter text and inactive flag that describe a grid view
 * request, and resolves the module for ModuleSequence through the application context's metadata
 * when Module is first read.
 */
using NAMMETADATALib;
using System;
using TrackIt.Core.DAL.BOM.Popups;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL.Popups
{
    public class GridViewParams
    {
        private IMModule _module;
        /// <summary>
        /// Supplies the metadata used by Module; the constructor stores it and sets nothing else,
        /// so every sequence starts at zero.
        /// </summary>
        private readonly ApplicationContext _applicationContext;
        public GridViewParams(ApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }
            
        public int ModuleSequence { get; set; }
        public int FieldSequence { get; set; }
        public int FormSequence { get; set; }
        public int FormTabSequence { get; set; }
        public GridViewSourceType? SourceType { get; set; }
        public string WhereClause { get; set; }
        public bool ShowInActive { get; set;}

        /// <summary>
        /// Resolved from ModuleSequence on first read and cached; later changes to ModuleSequence
        /// do not reset it. Throws when the lookup yields null.
        /// </summary>
        public IMModule Module
        {
            get
            {
                // A failed lookup leaves _module null, so each later read repeats the lookup and
                // throws again until one succeeds.
                if (_module == null)
                {
                    _module = _applicationContext.MetaData.Modules.GetModuleBySequence(ModuleSequence);
                    if (_module == null)
                    {
                        throw new Exception(string.Format("No Module found. (id: {0}", ModuleSequence));
                    }
                }

                return _module;
            }
        }
    }
}
