/*
 * Sync categories and the format strings that build sync parameters.
 */
namespace TrackIt.Core.BLL.Common
{
    /// <summary>
    /// Values are explicit and not contiguous, so look codes up by name rather than by order.
    /// </summary>
    public enum SyncCategory
    {
        Unknown = 0,
        User = 1,
        Group = 2,
        Form = 3,
        Navigator = 4,
        PopupTab = 5,
        SysProps = 10,
        RecrodLock = 16,
        ColLabWSpace = 2000,
        Fields = 17,
        Roles = 15,
        CategoryApplicationObj = 320,
        Mbl = 100
    }

    /// <summary>
    /// Fill placeholders with string.Format: SystemPropertySequence with 42 gives "syspropseq=42",
    /// and TablColSeq with 3 and 7 gives "tblseq=3;colseq=7".
    /// </summary>
    public static class SyncParamFormat
    {
        public const string SystemPropertySequence = "syspropseq={0}";
        public const string LanguageSysMessagePropSeq = "ssd=ResManager-{0}-1";
        public const string LanguageSysTitlePropSeq = "ssd=ResManager-{0}-2";
        public const string LanguageSysLabelPropSeq = "ssd=ResManager-{0}-3";
        public const string PopupTabSeq = "popuptabseq={0}";
        public const string RuleSequence = "ruleseq={0}";

        /// <summary>
        /// Supports for Table Column Label/ Workspace labels sync
        /// </summary>
        public const string TablColSeq = "tblseq={0};colseq={1}";
    }
}
