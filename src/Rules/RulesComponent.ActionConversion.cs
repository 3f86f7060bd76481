using System;
using NAMDATALib;
using NAMMBLLib;
using NAMMETADATALib;
using TrackIt.Core.DAL.BOM.Rules;

namespace TrackIt.Core.BLL.Rules
{
    public partial class Rules
    {
        /// <summary>
        /// An action of the rule engine as a caller shows it: its module named from the metadata,
        /// its parameters as text by name.
        /// </summary>
        private BusinessRuleAction ConvertAction(IMBLAction action)
        {
            int moduleId = action.Module is IMModule module ? module.Sequence : Convert.ToInt32(action.Module ?? 0);
            BusinessRuleAction result = new BusinessRuleAction
            {
                ActionSeq = action.Action_Seq,
                Method = action.Method,
                ModuleId = moduleId,
                ModuleName = ApplicationContext.MetaData.Modules.GetModuleBySequence(moduleId)?.DisplayName,
                Enabled = action.Enabled,
                NotificationFor = action.NotificationFor?.ToString()
            };

            IMData parameters = (IMData)action.Params;
            for (int i = 0; parameters != null && i < parameters.Count; i++)
            {
                result.Parameters[parameters.get_Name(i)] = Convert.ToString(parameters[parameters.get_Name(i)]);
            }

            return result;
        }
    }
}
