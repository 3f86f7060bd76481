/*
 * Looks up a default form for a module and group in application metadata, lists groups fetched as
 * rows of the module with sequence 13, and starts or stops a service. GetDefaultForm first uses
 * the launch form of the popup tab for that module and group. If there is none, it scans the form
 * collection for the first form of the module. All three methods read their data and connections
 * from ApplicationContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NAMDATALib;
using NAMLOGICLib;
using NAMMETADATALib;
using TrackIt.Core.DAL.BOM.Administration;

namespace TrackIt.Core.BLL.Configuration
{
    public partial class Configuration : Component
    {
        #region Functions
        public string GetDefaultForm(int groupSeq, int moduleSeq)
        {
            // Stays empty when neither the tab nor any form gives a sequence, so callers must
            // treat an empty string as no form found.
            string defaultFormSeq = string.Empty;

            //Get the default form for this Module/Group.
            IMModule module = (ApplicationContext.MetaData.Modules as IMModules).GetModuleBySequence(moduleSeq) as IMModule;
            IMGroup group = (ApplicationContext.MetaData.Groups as IMGroups).GetGroupBySequence(groupSeq) as IMGroup;
            IMUserInterfaces uim = ApplicationContext.MetaData.UserInterfaces as IMUserInterfaces;
            // The tab is used without a null check, so a module and group with no popup tab throws
            // here.
            IMTab tab = (uim.PopupTabs as IMPopupTabs).GetPopupTabFor(module, group) as IMTab;
            if (tab.LaunchForm != null)
                defaultFormSeq = (tab.LaunchForm as IMForm).Sequence.ToString();

            //if no default form defined, use the first form of the module
            if (String.IsNullOrEmpty(defaultFormSeq))
            {
                IMForm defaultForm = null;
                IMForms forms = (ApplicationContext.MetaData.UserInterfaces as IMUserInterfaces).Forms as IMForms;
                for (Int32 f = 0; f < forms.Count; f++)
                {
                    IMForm form = forms.GetFormByIndex(f) as IMForm;
                    // For module sequence 24, the form with sequence 6 is passed over, so the next
                    // form of that module is chosen instead.
                    if (moduleSeq == 24 && form.Sequence == 6)
                        continue;
                    if ((form.Module as IMModule).Sequence == moduleSeq)
                    {
                        defaultForm = form;
                        break;
                    }
                }
                if (defaultForm != null)
                    defaultFormSeq = defaultForm.Sequence.ToString();
            }

            //Return the default form.
            return defaultFormSeq;
        }

        public System.Collections.IList GetGroups()
        {
            var groups = new List<Groups>();

            NAMDATALib.IMData mdsGroups = new NAMDATALib.MData();
            IMLogicDriver _servLogic = new NAMLOGICLib.MLogicDriverClass();
            IMModule mMod = (ApplicationContext.MetaData.Modules as IMModules).GetModuleBySequence(13) as IMModule;
            // Fills mdsGroups with the rows of the module with sequence 13; the remaining
            // arguments are passed as null.
            _servLogic.Fetch(ApplicationContext.MerlinConnection, mdsGroups, mMod, null, null, null, null);

            for (int i = 0; i < int.Parse(mdsGroups.Count.ToString()); i++)
            {
                NAMDATALib.IMData mds = mdsGroups[i] as IMData;

                // Only rows whose column 9 is 0 are kept; column 1 gives Seq and column 4 the
                // group name.
                if (mds[9] == 0)
                {
                    groups.Add(new Groups() { Seq = mds[1], Group = mds[4] });
                }
            }
            // Returned as a list ordered by group name.
            return groups.OrderBy(x => x.Group).ToList();
        }

        public int ToggleService(int type, bool state)
        {
            using (var serviceController = new Administration.Services(ApplicationContext))
            {
                Administration.ServiceInfo si;
                if (state)
                {
                    // Both branches pass 60 as the second argument, and the resulting ServiceState
                    // is returned to the caller as an int.
                    si = serviceController.StartService((Administration.ServiceType)type, 60);
                }
                else
                {
                    si = serviceController.StopService((Administration.ServiceType)type, 60);
                }
                return (int)si.ServiceState;
            }
        }
        #endregion
    }
}
