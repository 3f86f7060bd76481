using System;
using System.Collections.Generic;
using System.Linq;

namespace NAMMETADATALib
{
    public partial interface IMMetadata
    {
        /// <summary>
        /// Forms, their tabs and the popup tabs, with the folders (columns) of each tab.
        /// </summary>
        IMUserInterfaces UserInterfaces { get; }

        /// <summary>
        /// The popup tab that lists the module for the group: the group's own, else the one for
        /// every group (group 0); null when there is none.
        /// </summary>
        IMTab GetPopupTabFor(int moduleSequence, int groupSequence);
    }

    public partial interface IMGroup
    {
        /// <summary>
        /// Whether the group sees the field.
        /// </summary>
        bool get_FieldInView(IMField field);
    }

    public partial interface IMUserInterfaces
    {
        IMForms Forms { get; }
    }

    public partial interface IMForms
    {
        /// <summary>
        /// The form, or null for an unknown sequence.
        /// </summary>
        IMForm GetFormBySequence(int sequence);
    }

    public partial interface IMForm
    {
        int Sequence { get; }
        IMTabs Tabs { get; }
    }

    public partial interface IMTabs
    {
        int Count { get; }
        IMTab GetTabByIndex(int index);
    }

    /// <summary>
    /// A tab of a form, or a popup tab: a list of the module's records, its folders the columns.
    /// </summary>
    public partial interface IMTab
    {
        int Sequence { get; }
        string DisplayName { get; }

        /// <summary>
        /// The module whose records the tab lists.
        /// </summary>
        IMModule Module { get; }
        IMFolders Folders { get; }

        /// <summary>
        /// Rows a page shows; 0 for the default.
        /// </summary>
        int NumRowsToDisplay { get; }

        /// <summary>
        /// The popup's width; 0 for the default.
        /// </summary>
        int PopUpWidth { get; }

        /// <summary>
        /// 0 when the list is sorted descending by its first folder, else ascending.
        /// </summary>
        int IsAscending { get; }
    }

    public partial interface IMFolders
    {
        int Count { get; }
        IMFolder GetFolderByIndex(int index);
    }

    /// <summary>
    /// A column of a tab: a field of the tab's module.
    /// </summary>
    public partial interface IMFolder
    {
        IMField Field { get; }
        int Width { get; }
        string DisplayName { get; }
    }

    /// <summary>
    /// User interfaces read from NAMSYSFORMS (SEQUENCE, NAME, MODULESEQ), NAMSYSTABS (SEQUENCE,
    /// MODULESEQ, FORMSEQ: the form's tabs; a popup tab has none and is for GROUPSEQ, DISPLAYNAME,
    /// NUMROWS, POPUPWIDTH, ISASCENDING) and NAMSYSFOLDERS (TABSEQ, SEQUENCE, FIELDSEQ,
    /// DISPLAYNAME, WIDTH), on first use; field visibility from NAMSYSHIDDENFIELDS (GROUPSEQ,
    /// MODULESEQ, FIELDSEQ), the fields a group does not see.
    /// </summary>
    public partial class MMetadataClass
    {
        private MUserInterfaces userInterfaces;

        public IMUserInterfaces UserInterfaces => this.userInterfaces ?? (this.userInterfaces = this.LoadUserInterfaces());

        public IMTab GetPopupTabFor(int moduleSequence, int groupSequence)
        {
            var popupTabs = ((MUserInterfaces)this.UserInterfaces).PopupTabList.Where(t => t.Module?.Sequence == moduleSequence).ToList();
            return popupTabs.FirstOrDefault(t => t.GroupSequence == groupSequence) ?? popupTabs.FirstOrDefault(t => t.GroupSequence == 0);
        }

        private MUserInterfaces LoadUserInterfaces()
        {
            var loaded = new MUserInterfaces { Metadata = this };
            var forms = new Dictionary<int, MForm>();
            var tabs = new Dictionary<int, MTab>();
            this.Query("SELECT SEQUENCE, MODULESEQ FROM NAMSYSFORMS ORDER BY SEQUENCE", row =>
            {
                var form = new MForm(Number(row, 0)) { Module = this.Modules.GetModuleBySequence(Number(row, 1)) };
                forms[form.Sequence] = form;
                loaded.FormList.Add(form);
            });
            this.Query("SELECT SEQUENCE, MODULESEQ, FORMSEQ, GROUPSEQ, DISPLAYNAME, NUMROWS, POPUPWIDTH, ISASCENDING, LAUNCHFORMSEQ FROM NAMSYSTABS ORDER BY SEQUENCE", row =>
            {
                var tab = new MTab(Number(row, 0), this.Modules.GetModuleBySequence(Number(row, 1)), Number(row, 3), Text(row, 4), Number(row, 5), Number(row, 6), Number(row, 7));
                tab.LaunchForm = forms.TryGetValue(Number(row, 8), out var launchForm) ? launchForm : null;
                tabs[tab.Sequence] = tab;
                if (row.IsDBNull(2))
                    loaded.PopupTabList.Add(tab);
                else if (forms.TryGetValue(Number(row, 2), out var form))
                    form.TabList.Add(tab);
            });
            this.Query("SELECT TABSEQ, FIELDSEQ, DISPLAYNAME, WIDTH FROM NAMSYSFOLDERS ORDER BY TABSEQ, SEQUENCE", row =>
            {
                if (tabs.TryGetValue(Number(row, 0), out var tab))
                    tab.FolderList.Add(new MFolder(tab.Module?.Fields.GetFieldBySequence(Number(row, 1)), Text(row, 2), Number(row, 3)));
            });
            return loaded;
        }

        private void LoadHiddenFields(MGroups groups)
        {
            this.Query("SELECT GROUPSEQ, MODULESEQ, FIELDSEQ FROM NAMSYSHIDDENFIELDS", row =>
                ((MGroup)groups.GetGroupBySequence(Number(row, 0)))?.HiddenFields.Add(Tuple.Create(Number(row, 1), Number(row, 2))));
        }
    }

    public partial class MGroup
    {
        /// <summary>
        /// Module and field sequences of the fields the group does not see.
        /// </summary>
        internal readonly HashSet<Tuple<int, int>> HiddenFields = new HashSet<Tuple<int, int>>();

        public bool get_FieldInView(IMField field) => !this.HiddenFields.Contains(Tuple.Create(field.Module.Sequence, field.Sequence));
    }

    public partial class MUserInterfaces : IMUserInterfaces
    {
        internal readonly MForms FormList = new MForms();
        internal readonly List<MTab> PopupTabList = new List<MTab>();

        public IMForms Forms => this.FormList;
    }

    public partial class MForms : List<IMForm>, IMForms
    {
        public IMForm GetFormBySequence(int sequence) => this.FirstOrDefault(f => f.Sequence == sequence);
    }

    public partial class MForm : IMForm
    {
        internal readonly MTabs TabList = new MTabs();

        public MForm(int sequence)
        {
            this.Sequence = sequence;
        }

        public int Sequence { get; }
        public IMTabs Tabs => this.TabList;
    }

    public partial class MTabs : List<IMTab>, IMTabs
    {
        public IMTab GetTabByIndex(int index) => this[index];
    }

    public partial class MTab : IMTab
    {
        internal readonly MFolders FolderList = new MFolders();

        public MTab(int sequence, IMModule module, int groupSequence, string displayName, int numRowsToDisplay, int popUpWidth, int isAscending)
        {
            this.Sequence = sequence;
            this.Module = module;
            this.GroupSequence = groupSequence;
            this.DisplayName = displayName;
            this.NumRowsToDisplay = numRowsToDisplay;
            this.PopUpWidth = popUpWidth;
            this.IsAscending = isAscending;
        }

        public int Sequence { get; }
        public IMModule Module { get; }

        /// <summary>
        /// For a popup tab, the group it is for; 0 for every group.
        /// </summary>
        public int GroupSequence { get; }
        public string DisplayName { get; }
        public IMFolders Folders => this.FolderList;
        public int NumRowsToDisplay { get; }
        public int PopUpWidth { get; }
        public int IsAscending { get; }
    }

    public partial class MFolders : List<IMFolder>, IMFolders
    {
        public IMFolder GetFolderByIndex(int index) => this[index];
    }

    public partial class MFolder : IMFolder
    {
        public MFolder(IMField field, string displayName, int width)
        {
            this.Field = field;
            this.DisplayName = displayName;
            this.Width = width;
        }

        public IMField Field { get; }
        public string DisplayName { get; }
        public int Width { get; }
    }
}
