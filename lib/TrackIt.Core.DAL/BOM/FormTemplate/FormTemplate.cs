using System;
using System.Collections.Generic;
using SDE.Data;

namespace TrackIt.Core.DAL.BOM.FormTemplate
{
    public enum FormTemplateField
    {
        Name = 2,
        ModuleSequence = 3,
        IsDisabled = 4,
        AllGroup = 7
    }

    /// <summary>
    /// A template a module's form starts from: a record of the templates module (244, the help
    /// desk's incident templates) with the groups that may use it (TEMPLATEACCESS) unless it is
    /// for all groups.
    /// </summary>
    [Serializable]
    public class FormTemplate : BOMObject
    {
        public static int ModuleSequence => 244;

        [ModuleField((int)FormTemplateField.Name)]
        public string Name { get; set; }

        [ModuleField((int)FormTemplateField.ModuleSequence)]
        public int Module { get; set; }

        [ModuleField((int)FormTemplateField.IsDisabled)]
        public bool MarkForDeletion { get; set; }

        [ModuleField(5)]
        public bool PublicDisplay { get; set; }

        [ModuleField(6)]
        public string Summary { get; set; }

        /// <summary>
        /// 1 when every group may use the template.
        /// </summary>
        [ModuleField((int)FormTemplateField.AllGroup)]
        public int AllGroup { get; set; }

        /// <summary>
        /// The groups that may use the template when it is not for all groups; null to keep those
        /// of the template it was saved from.
        /// </summary>
        public List<int> Groups { get; set; }

        /// <summary>
        /// Rewrites the groups that may use the template: this template's groups, or, when it names
        /// none, those of the template selected when it was saved. Closes the manager.
        /// </summary>
        public void UpdateTemplateAccess(DBManager dbManager, int templateId, int selectedTempId)
        {
            using (dbManager)
            {
                if (this.Groups == null && selectedTempId == templateId)
                    return;

                var groups = this.Groups ?? new List<int>();
                if (this.Groups == null)
                {
                    using (var reader = dbManager.ExecuteReader("SELECT GROUPSEQ FROM TEMPLATEACCESS WHERE TEMPLATESEQ = ?TEMPLATESEQ",
                        new Dictionary<string, object> { { "TEMPLATESEQ", selectedTempId } }))
                    {
                        while (reader.Read())
                            groups.Add(Convert.ToInt32(reader.GetValue(0)));
                    }
                }

                dbManager.ExecuteNonQuery("DELETE FROM TEMPLATEACCESS WHERE TEMPLATESEQ = ?TEMPLATESEQ", new Dictionary<string, object> { { "TEMPLATESEQ", templateId } });
                foreach (var group in groups)
                    dbManager.ExecuteNonQuery("INSERT INTO TEMPLATEACCESS (TEMPLATESEQ, GROUPSEQ) VALUES (?TEMPLATESEQ, ?GROUPSEQ)",
                        new Dictionary<string, object> { { "TEMPLATESEQ", templateId }, { "GROUPSEQ", group } });
            }
        }
    }
}
