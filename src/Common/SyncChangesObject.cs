using System;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.BLL.Common
{
    /// <summary>
    /// Class for sending sync changes to the service
    /// </summary>
    public class SyncChangesObject
    {
        private readonly SyncAction _actionType;
        private readonly SyncCategory _categoryType;
        private readonly string _paramFormat;
        private readonly int _paramValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncChangesObject"/> class.
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        /// <param name="categoryType">Type of the category.</param>
        /// <param name="paramFormat">The parameter format.</param>
        /// <param name="paramValue">The parameter value.</param>
        public SyncChangesObject(SyncAction actionType, SyncCategory categoryType, string paramFormat, int paramValue = 0)
        {
            _actionType = actionType;
            _categoryType = categoryType;
            _paramFormat = paramFormat;
            _paramValue = paramValue;
        }

        /// <summary>
        /// Action and Category send the enum's numeric value, not its name, so renumbering
        /// SyncAction or SyncCategory members changes what the service receives.
        /// </summary>
        public string Action
        {
            get { return ((Int32)_actionType).ToString(); }
        }

        public string Category
        {
            get { return ((Int32)_categoryType).ToString(); }
        }

        public string Parameter
        {
            // Formatted on every read. A null format throws ArgumentNullException, a format
            // without {0} drops the value, and one using {1} or higher throws FormatException.
            get { return string.Format(_paramFormat, _paramValue); }
        }
    }
}
