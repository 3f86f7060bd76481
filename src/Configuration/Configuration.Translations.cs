using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Web;
using MGCResManager;
using NAMMETADATALib;
using TrackIt.Core.BLL.Common;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Executables.ServiceManagement.Core;
using TrackIt.Executables.ServiceManagement.Contracts;
using DataObject = TrackIt.Core.DAL.BOM.DataObject;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.Reporting;
using TrackIt.Core.BLL.Reporting;
using TrackIt.Core.Utilities;
using TrackIt.Core.DAL.BOM.Configuration;
using TrackIt.Core.DAL.BOM;
using DevExpress.XtraReports.UI;
using DevExpress.Data.Filtering;
using Newtonsoft.Json;

namespace TrackIt.Core.BLL.Configuration
{
    /// <summary>
    /// Business object for the application's configuration.
    /// </summary>
    public partial class Configuration : Component
    { 
        /// <summary>
        /// Persist the translations.
        /// </summary>
        /// <param name="translationmessages">The list of messages to be persisted in DB as well as populated in Resource Manager.</param>
        /// <param name="langId">The language id for which messages were converted.</param>
        /// <param name="messageType">The resource type as a number; UI messages when not given.</param>
        /// <exception cref="NotSupportedException">Resource type not supported.</exception>
        public void PersistTranslationMessages(List<TranslationsConfiguration> translationmessages,string langId, string messageType = null)
        {
            // A null or empty messageType falls back to UI messages. A non-numeric value throws
            // here, before anything is saved.
            int resourceType = !string.IsNullOrEmpty(messageType)? Int32.Parse(messageType) : (int)MGCResManager.enumResourceType.enumUIMessage;
            // A non-numeric langId throws here too; a null langId converts to 0.
            int languageId = Convert.ToInt32(langId);
            //  Sync the in-memory Resource Manager
            string objKey;
            // Each supported resource type has its own cache key suffix.
            switch (resourceType)
            {
                case (int)MGCResManager.enumResourceType.enumUIMessage:
                    {
                        objKey = "ssd=ResManager-{0}-1";
                        break;
                    }
                case (int)MGCResManager.enumResourceType.enumErrorMessage:
                    {
                        objKey = "ssd=ResManager-{0}-2";
                        break;
                    }
                case (int)MGCResManager.enumResourceType.enumTransactionName:
                    {
                        objKey = "ssd=ResManager-{0}-3";
                        break;
                    }
                default:
                    throw new NotSupportedException();
            }
            // Rows are written once the type and language are known, so an unsupported type
            // saves nothing. An empty list saves nothing but still sends the reload.
            foreach (TranslationsConfiguration tc in translationmessages)
            {
                // Persist message
                  DataAccess.PersistObject<TranslationsConfiguration>(tc);
            }
            // The key is passed with its {0} placeholder unfilled, and the language id travels
            // separately.
            SyncChanges(new SyncChangesObject(SyncAction.Update, SyncCategory.CategoryApplicationObj, objKey, languageId));
        }
    }
}
