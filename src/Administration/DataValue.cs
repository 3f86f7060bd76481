namespace TrackIt.Core.BLL.Administration
{
    /// <summary>
    ///     Holds values of a single data item.
    /// </summary>
    internal sealed class DataValue
    {
        /// <summary>
        ///     Column name.
        /// </summary>
        public string ColumnName;

        /// <summary>
        ///     External field name.
        /// </summary>
        public string ExternalName;

        /// <summary>
        ///     Field sequence.
        /// </summary>
        public string FieldSeq;

        /// <summary>
        ///     Node text.
        /// </summary>
        public string NodeText;

        /// <summary>
        ///     Object class.
        /// </summary>
        public string ObjectClass;

        /// <summary>
        ///     Item path.
        /// </summary>
        public string ItemPath;

        /// <summary>
        ///     Item name.
        /// </summary>
        public string ItemName;

        /// <summary>
        ///     License allocation type.
        /// </summary>
        public string LicenseAllocationType;

        /// <summary>
        ///     Full path.
        /// </summary>
        public string FullPath;
    }
}
