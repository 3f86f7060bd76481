namespace NAMMETADATALib
{
    public partial interface IMUserInterfaces
    {
        /// <summary>
        /// The popup tabs (IMPopupTabs).
        /// </summary>
        object PopupTabs { get; }
    }

    public partial interface IMPopupTabs
    {
        /// <summary>
        /// The popup tab that lists the module for the group (see IMMetadata.GetPopupTabFor).
        /// </summary>
        object GetPopupTabFor(IMModule module, IMGroup group);
    }

    public partial interface IMForms
    {
        int Count { get; }
        object GetFormByIndex(int index);
    }

    public partial interface IMForm
    {
        /// <summary>
        /// The module whose records the form shows.
        /// </summary>
        object Module { get; }
    }

    public partial interface IMTab
    {
        /// <summary>
        /// The form a popup tab opens its records in (NAMSYSTABS.LAUNCHFORMSEQ); null for none.
        /// </summary>
        object LaunchForm { get; }
    }

    public partial class MUserInterfaces : IMPopupTabs
    {
        internal MMetadataClass Metadata;

        public object PopupTabs => this;

        public object GetPopupTabFor(IMModule module, IMGroup group) => this.Metadata.GetPopupTabFor(module.Sequence, group.Sequence);
    }

    public partial class MForms
    {
        public object GetFormByIndex(int index) => this[index];
    }

    public partial class MForm
    {
        public object Module { get; internal set; }
    }

    public partial class MTab
    {
        public object LaunchForm { get; internal set; }
    }
}
