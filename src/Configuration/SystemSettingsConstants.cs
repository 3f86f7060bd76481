/*
 * System setting keys; each value equals its constant name, so renaming a constant without
 * changing its value keeps the key intact.
 */
namespace TrackIt.Core.BLL.Configuration
{
    public static class SystemSettingsConstants
    {
        public const string TabTitleLength = "TabTitleLength";
        public const string Precision = "Precision";
        public const string FirstDay = "FirstDay";
        public const string DisableNewButton = "DisableNewButton";
        public const string EnableWordWrapping = "EnableWordWrapping";
        public const string DisplayMyProfile = "DisplayMyProfile";
        public const string AutoCloseFormOnStatusClosed = "AutoCloseFormOnStatusClosed";
        public const string AlwaysShowDetailsSection = "AlwaysShowDetailsSection";
        public const string EnableIAForServiceDesk = "EnableIAForServiceDesk";
        public const string EnableIAForSelfService = "EnableIAForSelfService";
        public const string RememberLastUserName = "RememberLastUserName";
        public const string ShowDetailedErrorMsg = "ShowDetailedErrorMsg";
    }
}
