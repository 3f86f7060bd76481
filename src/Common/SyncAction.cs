/*
 * Sync operations; Add through AssignPermission count up from 1, and RuleCreate, RuleUpdate and
 * RuleDelete are 100 to 102.
 */
namespace TrackIt.Core.BLL.Common
{
    public enum SyncAction
    {
        Unknown = 0,
        Add,
        Update,
        Delete,
        AssignPermission,
        ChangeAGA = 5,
        RuleCreate = 100,
        RuleUpdate,
        RuleDelete
    }
}
