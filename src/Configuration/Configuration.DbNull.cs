using System;
using System.ComponentModel;
using TrackIt.Core.DAL;
using TrackIt.Core.DAL.BOM.Administration;
using TrackIt.Core.DAL.BOM.Configuration;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.BLL.Configuration
{
    /// <summary>
    /// Class used to read, write and serialize Admin configurations
    /// </summary>
    public partial class Configuration : Component
    {
        #region private methods
        #region private boolean methods - querying methods

        /// <summary>
        /// Determines whether [is db null or missing] [the specified p v item].
        /// </summary>
        /// <param name="pVItem">The p v item.</param>
        /// <returns>
        ///   <c>true</c> if [is db null or missing] [the specified p v item]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDbNullOrMissing(object pVItem)
        {
            // Null is checked first so Equals is never called on a null reference. Only null,
            // Type.Missing and DBNull.Value count as missing.
            return (pVItem == null || pVItem.Equals(Type.Missing) || pVItem.Equals(System.DBNull.Value));
        }

        #endregion Private boolean methods

        #endregion
    }
}
