/*
 * Execution statuses, API languages and HTTP verbs for the discovery integration.
 */
using System.ComponentModel;
using TrackIt.Core.Utilities.Common.Attributes;

namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{
    /// <summary>
    /// Each status carries a display colour and label: grey means unconfigured, yellow paused or
    /// waiting, orange in progress, green executed and red failed.
    /// </summary>
    public enum ExecutionStatusValue
    {
        [ColorCode("grey")]
        [Description("Not Configured")]
        _NOT_CONFIGURED_ = 0,
        [ColorCode("yellow")]
        [Description("Assignment Paused")]
        _STATUS_ASSIGNPAUSED_ = 1,
        [ColorCode("yellow")]
        [Description("Unassignment Paused")]
        _STATUS_UNASSIGNEDPAUSED_ = 2,
        /// <summary>
        /// Unlike the other waiting states, this one is orange.
        /// </summary>
        [ColorCode("orange")]
        [Description("Assignment Waiting")]
        _STATUS_ASSIGNWAITING_ = 3,
        [ColorCode("yellow")]
        [Description("Update Waiting")]
        _STATUS_UPDATEWAITING_ = 4,
        [ColorCode("yellow")]
        [Description("Re-assignment Waiting")]
        _STATUS_REASSIGNWAITING_ = 5,
        [ColorCode("yellow")]
        [Description("Unassignment Waiting")]
        _STATUS_UNASSIGNWAITING_ = 6,
        [ColorCode("green")]
        [Description("Executed")]
        _STATUS_EXECUTEDOK_ = 7,
        [ColorCode("orange")]
        [Description("Executing")]
        _STATUS_EXECUTING_ = 8,
        [ColorCode("orange")]
        [Description("Execution Scheduled")]
        _STATUS_EXECUTESCHEDULED_ = 9,
        [ColorCode("orange")]
        [Description("Assignment Sent")]
        _STATUS_ASSIGNSENT_ = 10,
        [ColorCode("red")]
        [Description("Configuration Failed")]
        _STATUS_CONFIGUREFAILURE_ = 11,
        [ColorCode("orange")]
        [Description("Update Sent")]
        _STATUS_UPDATESENT_ = 12,
        /// <summary>
        /// Assigned shows yellow; only Executed is green.
        /// </summary>
        [ColorCode("yellow")]
        [Description("Assigned")]
        _STATUS_ASSIGNOK_ = 13
    }

    /// <summary>
    /// Each Description holds the language's own display name, and English is labelled "American".
    /// </summary>
    public enum Language
    {
        [Description("American")]
        English = 0,
        [Description("Espanol")]
        Spanish = 1,
        [Description("Francais")]
        French = 2,
        [Description("Deutsch")]
        German = 3
    }

    /// <summary>
    /// The verbs SendWebRequest accepts, with GET as its default.
    /// </summary>
    public enum WebRequestType
    {
        GET,
        PUT,
        POST,
        DELETE
    }
}
