using System;

namespace TrackIt.Core.DAL.BOM.HelpDesk
{
    /// <summary>
    /// An incident, the help desk's ticket (module 24).
    /// </summary>
    [Serializable]
    public class Incident : BOMObject
    {
        public const int IdField = 1;
        public const int StateField = 9;
        public const int CreatedDateField = 12;
        public const int ClosedDateField = 18;
        public const int SummaryField = 22;
        public const int StatusField = 96;
        public const int RequestorNameField = 149;

        /// <summary>
        /// The change the incident is the ticket of.
        /// </summary>
        public const int LinkIdField = 150;

        public static int ModuleSequence => 24;

        [ModuleField(StateField)]
        public string State { get; set; }

        [ModuleField(CreatedDateField)]
        public DateTime? CreatedDate { get; set; }

        [ModuleField(ClosedDateField)]
        public DateTime? ClosedDate { get; set; }

        [ModuleField(SummaryField)]
        public string Summary { get; set; }

        [ModuleField(StatusField)]
        public string Status { get; set; }

        [ModuleField(RequestorNameField)]
        public string RequestorName { get; set; }

        [ModuleField(LinkIdField)]
        public int ChangeId { get; set; }
    }

    /// <summary>
    /// The states of incidents and assignments; the text of each is the code stored in the state field.
    /// </summary>
    [Serializable]
    public sealed class IncidentState
    {
        public static readonly IncidentState OpenState = new IncidentState("O");
        public static readonly IncidentState ClosedState = new IncidentState("C");

        private readonly string code;

        private IncidentState(string code)
        {
            this.code = code;
        }

        public override string ToString() => this.code;
    }

    /// <summary>
    /// An incident's summary line as a customer's incident list shows it.
    /// </summary>
    [Serializable]
    public class IncidentInfo
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Status { get; set; }
        public string State { get; set; }
        public string Summary { get; set; }
        public string RequestorName { get; set; }

        /// <summary>
        /// When the incident was closed; null while it is open.
        /// </summary>
        public DateTime? ClosedOn { get; set; }
    }
}
