/*
 * Sets up and checks agent rollout configurations on a discovery server through web requests sent
 * by the injected discovery client. SetupRolloutConfigurations runs the main path in order. It
 * finds an existing configuration in the named rollout folder, assigns it to the first rollout
 * server listed, attaches the OS-specific device group, and then sets the assignment status to
 * waiting. Each of these steps throws an inventory exception when it fails. The check and lookup
 * methods list the folder's configurations and expect the four configured agent types. The
 * internal helpers near the end each build one REST path and return the raw web response, or null
 * when there is no discovery client. The schedule methods look up an assignment's schedule id and
 * put a fixed daily schedule on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.AgentRollout
{
    /// <summary>
    /// Holds one discovery client and a per-type attribute table, so every method on an instance
    /// talks to the same server and shares the same table entries.
    /// </summary>
    internal class RolloutConfiguration
    {
        
        /// <summary>
        /// Every request helper calls through this with the null-conditional operator, so a null
        /// client makes each helper return null instead of sending anything.
        /// </summary>
        private readonly IDiscoveryBase _discovery;
        /// <summary>
        /// Holds one entry for each of the four rollout types, and its values are sent as the body
        /// of the configuration edit. The entries are shared instances, and the private creation
        /// path writes the server-assigned id into an entry, so that id stays on the table for
        /// later calls on the same object. Only the Windows entry is marked as a silent installer,
        /// and the three non-Windows entries share one install directory.
        /// </summary>
        private readonly Dictionary<AgentRolloutType,RolloutConfigurationAttrs> TrackItRolloutConfiguration = new Dictionary<AgentRolloutType, RolloutConfigurationAttrs>
        {
            [AgentRolloutType.WINDOWS] = new RolloutConfigurationAttrs
            {
                name = "Windows Agent Rollout",
                type = "_DB_ROLLOUTTYPE_INSTALL_",
                os = "_OS_ROLLOUT_ALLWINDOWS_",
                installDirectory = @"${ProgramFiles}\DORVIMEX Software\Client Management\Client",
                silentInstaller = true,
                installerName = "BCM_Agent.exe",
                serviceName = "BCM Client Management Agent",
                notes = "Track-It! Windows Agent Rollout"
            },
            [AgentRolloutType.LINUX_32] = new RolloutConfigurationAttrs
            {
                name = "Linux_32 Agent Rollout",
                type = "_DB_ROLLOUTTYPE_INSTALL_",
                os = "_OS_ROLLOUT_LINUX_",
                installDirectory = "/usr/local/dorvimex-software/client-management/client",
                silentInstaller = false,
                installerName = "BCM_Agent.exe",
                serviceName = "BCMClientManagementAgent",
                notes = "Track-It! Linux_32 Agent Rollout"
            },
            [AgentRolloutType.LINUX_64] = new RolloutConfigurationAttrs
            {
                name = "Linux_64 Agent Rollout",
                type = "_DB_ROLLOUTTYPE_INSTALL_",
                os = "_OS_ROLLOUT_LINUX64_",
                installDirectory = "/usr/local/dorvimex-software/client-management/client",
                silentInstaller = false,
                installerName = "BCM_Agent.exe",
                serviceName = "BCMClientManagementAgent",
                notes = "Track-It! Linux_64 Agent Rollout"

            },
            [AgentRolloutType.MAC] = new RolloutConfigurationAttrs
            {
                name = "Mac Agent Rollout",
                type = "_DB_ROLLOUTTYPE_INSTALL_",
                os = "_OS_ROLLOUT_MACOSX_",
                installDirectory = "/usr/local/dorvimex-software/client-management/client",
                silentInstaller = false,
                installerName = "BCM_Agent.exe",
                serviceName = "BCMClientManagementAgent",
                notes = "Track-It! Mac Agent Rollout"

            }
        };

        /// <summary>
        /// The client is stored without a null check, which leaves the null-returning behaviour of
        /// the helpers as the only outcome when null is passed.
        /// </summary>
        internal RolloutConfiguration(IDiscoveryBase discovery)
        {
            _discovery = discovery;
        }

        /// <summary>
        /// Builds a configuration from scratch for one type. It looks up the table entry, lists the
        /// rollout folders, and finds the rollout folder by name, creating it when no listed folder
        /// matches. It then creates a blank configuration in that folder, edits the blank
        /// configuration with the table attributes, and assigns it to the first rollout server. Any
        /// failed or empty step returns null rather than throwing.
        /// </summary>
        private RolloutServerConfigurationAssignmentAttr CreateRolloutConfiguration(AgentRolloutType rolloutType)
        {
            RolloutConfigurationAttrs rolloutConfig = null;
            // TryGetValue leaves the local null for a type not in the table, and the null check
            // below then sends the method straight to its final null return.
            TrackItRolloutConfiguration.TryGetValue(rolloutType, out rolloutConfig);
            if (rolloutConfig != null)
            {
                // The folder listing is the first network call, so a null or error response here
                // ends the method before anything is created.
                var trackItRolloutFoldersResponse = GetRolloutServerFolders();

                if (null != trackItRolloutFoldersResponse && string.IsNullOrEmpty(trackItRolloutFoldersResponse.ErrorMsg))
                {
                    var trackItRolloutFolders = trackItRolloutFoldersResponse.Result;
                    // When the server reports no folders at all, the rollout folder is created.
                    if (null != trackItRolloutFolders && null != trackItRolloutFolders.Values)
                    {
                        RolloutFolder rolloutFolder = null;
                        // ToList materialises the matches once, so the emptiness test and First
                        // below work on the same list. Names are compared ignoring case under the
                        // current culture.
                        var configFolder = (trackItRolloutFolders.Values).Where(x => x.name.Equals(AgentRollout.GetTrackItRolloutFolderName(), StringComparison.CurrentCultureIgnoreCase)).ToList();

                        // After ToList the list is never null, so in practice the count alone
                        // picks between creating the folder and reusing the first match.
                        if (null == configFolder || (configFolder).Count() == 0)
                        {
                            // The folder is created under the name that the lookup just failed to
                            // find, so a later call will find it instead of creating a second one.
                            var trackItRolloutFolderCreationResponse = CreateRolloutServerFolder(AgentRollout.GetTrackItRolloutFolderName());

                            if (null != trackItRolloutFolderCreationResponse && string.IsNullOrEmpty(trackItRolloutFolderCreationResponse.ErrorMsg))
                            {
                                // The null-conditional on Result leaves the folder null when the
                                // creation response carries no result, and the next check turns
                                // that into a null return.
                                rolloutFolder = trackItRolloutFolderCreationResponse.Result?.Values;
                            }
                        }
                        else
                            rolloutFolder = configFolder.First();
                        if (null == rolloutFolder)
                        {
                            return null;
                        }


                        // This calls the integer overload, which sends a PUT with an empty body to
                        // create a blank configuration in the folder. The attributes are filled in
                        // by the separate edit that follows.
                        var rolloutCreationResp = CreateRolloutConfiguration(rolloutFolder.id);
                        if (null != rolloutCreationResp && string.IsNullOrEmpty(rolloutCreationResp.ErrorMsg) && null != rolloutCreationResp.Result)
                        {
                            // The edit serialises the table entry for this type, and the new
                            // configuration's id comes from the creation response rather than from
                            // the entry.
                            var editRolloutConfigResp = EditRolloutConfiguration(rolloutCreationResp.Result.Values.id, rolloutConfig);
                            if (string.IsNullOrEmpty(editRolloutConfigResp.ErrorMsg))
                            {
                                // The id is copied onto the table entry because the server
                                // assignment reads the configuration id from the object it is
                                // given.
                                rolloutConfig.id = rolloutCreationResp.Result.Values.id;
                                return AssignRolloutConfigurationToRolloutServer(rolloutConfig);
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Set-up runs four steps in a required order: look up the configuration, assign it to a
        /// server, attach the device group, and set the status. The lookup does not create
        /// anything, so the four configurations must already exist in the rollout folder. Any
        /// failed step throws, and the catch block logs the exception and rethrows it.
        /// </summary>
        public RolloutServerConfigurationAssignmentAttr SetupRolloutConfigurations(AgentRolloutType rolloutType)
        {
            Log.Info("Start SetupRolloutConfigurations method of RolloutConfiguration");
            try
            {
                    RolloutServerConfigurationAssignmentAttr rolloutServerConfiguration = null;
                    // A single exception instance with one error code is built before any step
                    // runs and is thrown for every failure. The step that failed can only be told
                    // apart by the log entries.
                    var exc = new InventoryException(InventoryErrorCode.IncorrectBCMConfigurationImport);

                    // Returns null when the folder is missing, when the folder holds fewer than
                    // four configurations, or when no configuration name matches the type.
                    var rolloutConfig = GetRolloutConfigUnderTrackItFolder(rolloutType);
                    if (null == rolloutConfig)
                    {
                        throw exc;
                    }
                    // Creates a new assignment on the first rollout server, and the returned
                    // assignment's id is what the group and status calls below use.
                    rolloutServerConfiguration = AssignRolloutConfigurationToRolloutServer(rolloutConfig);
                    if (null == rolloutServerConfiguration)
                    {
                        throw exc;
                    }

                    // Returns false on a failed group lookup or a failed group assignment, and
                    // either case is turned into the shared exception here.
                    var assignGroupResult = AssignGroupToRollout(rolloutServerConfiguration, rolloutType);
                    if (!assignGroupResult)
                    {
                        throw exc;
                    }

                    // The status object is serialised as the whole request body, so only the
                    // status set here reaches the server.
                    RolloutStatus rolloutStatus = new RolloutStatus();
                    rolloutStatus.SetStatusOfRollout(RolloutStatusType._STATUS_ASSIGNWAITING_);

                    // The status is set on the server assignment id, not on the configuration id.
                    var rolloutStatusResult = SetRolloutStatus(rolloutServerConfiguration.id, rolloutStatus);
                    if (null == rolloutStatusResult || !string.IsNullOrEmpty(rolloutStatusResult.ErrorMsg))
                    {
                        // The null-conditional on the result keeps the message from throwing when
                        // the response itself is null.
                        Log.Error($"Error in changing status of rollout {rolloutServerConfiguration.rolloutName} to status {rolloutStatus.status}:{rolloutStatusResult?.ErrorMsg}");
                        throw exc;
                    }

                    return rolloutServerConfiguration;
          } 
          catch (Exception e)
               {
                    Log.Error(e, "Error occured while setting up rollout configurations.");
                    // A bare throw rethrows the same exception with its stack trace, after it has
                    // been logged.
                    throw;
               }
               finally {
                    // The finally block logs the exit on success and on failure.
                    Log.Info("Exiting SetupRolloutConfigurations method of RolloutConfiguration");
               }
        }

        /// <summary>
        /// Finds this type's assignment on the first rollout server by matching the rollout name,
        /// and returns its parsed schedule id through the out parameter. It also returns a fixed
        /// schedule that starts immediately, never ends and runs daily at 03:00. Only the first
        /// server is searched, and int.Parse throws on a schedule id that is not numeric; nothing
        /// in this method catches that.
        /// </summary>
        public ScheduleAttrs GetRolloutSchedule(AgentRolloutType agentRolloutType,out int scheduleId)
        {
            // The schedule id stays -1 on every path that returns null, so callers must check the
            // return value before using the id.
            scheduleId = -1;
            var AgentRolloutName = AgentRollout.GetRolloutName(agentRolloutType);
            var rolloutServerResp = GetRolloutServers();
            if (null != rolloutServerResp && null != rolloutServerResp.Result)
            {
                var serverResult = rolloutServerResp.Result;
                if (null != serverResult.Values && serverResult.Values.Count > 0)
                {
                    // Other rollout servers in the list are ignored here, while
                    // GetRolloutConfiguration searches all of them.
                    var rolloutServer = serverResult.Values.First();

                    var rolloutServerConfigAssignmentListResp = GetRolloutServerConfigAssignments(rolloutServer.ObjectId);

                    if (string.IsNullOrEmpty(rolloutServerConfigAssignmentListResp.ErrorMsg))
                    {
                        // FirstOrDefault takes the first assignment with a matching name, so
                        // duplicate assignments beyond the first are never looked at.
                        var rolloutServerConfigAssignment = rolloutServerConfigAssignmentListResp.Result.Values.FirstOrDefault(x => x.rolloutName.Equals(AgentRolloutName, StringComparison.CurrentCultureIgnoreCase));
                        if (null != rolloutServerConfigAssignment)
                        {
                            scheduleId = int.Parse(rolloutServerConfigAssignment.scheduleId);
                            // For a rollout whose name is Mac Agent Rollout, the schedule is named
                            // Mac Agent Rollout Schedule.
                            var scheduleName = AgentRolloutName + " Schedule";
                            // The returned object describes the new schedule only, and the out
                            // parameter tells the caller which existing schedule to overwrite.
                            return new ScheduleAttrs
                            {
                                name = scheduleName,
                                validity = new ScheduleValidity { execution = "immediate", termination = "never", terminationRunCount = 0 },
                                frequency = new ScheduleFrequency { type = "schedule", scheduleType = "daily", period = "at", periodAt = "03:00" }
                            };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the rollout folder is listed and holds the four named
        /// configurations. A failed or empty folder listing, or a failed configuration listing,
        /// gives false.
        /// </summary>
        public bool CheckIfRolloutConfigurationsPresent() {
            // Exceptions from the requests or the name comparisons are logged and rethrown, while
            // empty or error responses end in a false result instead.
            try
            {
                Log.Info("Starting CheckIfRolloutConfigurationsPresent method of RolloutConfiguration");


                // The listing asks for at most 100 folders sorted by name, so a rollout folder
                // beyond the first 100 counts as missing.
                var trackItRolloutFoldersResponse = GetRolloutServerFolders();

                if (null != trackItRolloutFoldersResponse && string.IsNullOrEmpty(trackItRolloutFoldersResponse.ErrorMsg))
                {
                    var trackItRolloutFolders = trackItRolloutFoldersResponse.Result;
                    if (null != trackItRolloutFolders && null != trackItRolloutFolders.Values && trackItRolloutFolders.Values.Count > 0)
                    {
                        RolloutFolder rolloutFolder = null;
                        // Folder names are compared ignoring case under the current culture, the
                        // same rule that folder creation and lookup use.
                        var configFolders = (trackItRolloutFolders.Values).Where(x => x.name.Equals(AgentRollout.GetTrackItRolloutFolderName(), StringComparison.CurrentCultureIgnoreCase)).ToList();
                        if (null != configFolders && (configFolders).Count() > 0)
                        {
                            // When several folders match, only the first in name order is checked.
                            rolloutFolder = configFolders.First();
                        }
                        else
                        {
                            return false;
                        }

                        // The configuration listing is likewise limited to 100 entries sorted by
                        // name.
                        var rolloutConfigResponse = GetRolloutsUnderFolder(rolloutFolder.id);
                        if (null != rolloutConfigResponse && string.IsNullOrEmpty(rolloutConfigResponse.ErrorMsg) && null != rolloutConfigResponse.Result)
                        {
                            var trackItConfigurations = rolloutConfigResponse.Result.Values;
                            // Fewer than four configurations in total cannot contain all four
                            // names, so the per-name filter is skipped.
                            if (null == trackItConfigurations || (trackItConfigurations).Count < 4)
                            {
                                return false;
                            }
                            else
                            {
                                // Keeps the configurations whose name equals one of the four
                                // rollout names, ignoring case. Configurations with other names in
                                // the same folder do not affect the result.
                                var trackItConfigs = trackItConfigurations.Where(x => x.name.Equals(AgentRollout.GetLinux_32RolloutName(), StringComparison.CurrentCultureIgnoreCase) || x.name.Equals(AgentRollout.GetWindowsRolloutName(), StringComparison.CurrentCultureIgnoreCase) || x.name.Equals(AgentRollout.GetLinux_64RolloutName(), StringComparison.CurrentCultureIgnoreCase) || x.name.Equals(AgentRollout.GetMACRolloutName(), StringComparison.CurrentCultureIgnoreCase)).ToList();
                                // Exactly four matching entries are required, so a fifth match,
                                // such as a repeated name, also gives false.
                                if ((trackItConfigs).Count != 4)
                                {
                                    return false;
                                }
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error occured while checking if rolloutConfigurations are present");
                throw;
            }
            finally {
                Log.Info("Exiting CheckIfRolloutConfigurationsPresent method of RolloutConfiguration");
            }
        }

        /// <summary>
        /// Read-only lookup of the configuration for one type in the rollout folder, and it never
        /// creates anything. It returns null when the folder is missing, when the folder holds
        /// fewer than four configurations, or when no name matches. The returned object carries the
        /// server's id, which AssignRolloutConfigurationToRolloutServer needs.
        /// </summary>
        public RolloutConfigurationAttrs GetRolloutConfigUnderTrackItFolder(AgentRolloutType agentRolloutType)
        {
               Log.Info("Starting GetRolloutUnderTrackItFolder method of RolloutConfiguration");
               try
               {
                    // The type's rollout name is resolved before the requests are made, and it is
                    // the only value the final filter compares against.
                    var AgentRolloutName = AgentRollout.GetRolloutName(agentRolloutType);

                    var trackItRolloutFoldersResponse = GetRolloutServerFolders();
                    if (null != trackItRolloutFoldersResponse && string.IsNullOrEmpty(trackItRolloutFoldersResponse.ErrorMsg))
                    {
                         var trackItRolloutFolders = trackItRolloutFoldersResponse.Result;
                         if (null != trackItRolloutFolders && null != trackItRolloutFolders.Values && trackItRolloutFolders.Values.Count > 0)
                         {
                              RolloutFolder rolloutFolder = null;
                              // The folder is matched by name ignoring case, and duplicate folders
                              // resolve to the first one in name order.
                              var trackItFolders = trackItRolloutFolders.Values.Where(x => x.name.Equals(AgentRollout.GetTrackItRolloutFolderName(), StringComparison.CurrentCultureIgnoreCase)).ToList();

                              if (null != trackItFolders && (trackItFolders).Count() > 0)
                              {
                                   rolloutFolder = trackItFolders.First();
                              }
                              else {
                                   return null;
                              }

                              var rolloutConfigResponse = GetRolloutsUnderFolder(rolloutFolder.id);
                              if (null != rolloutConfigResponse && string.IsNullOrEmpty(rolloutConfigResponse.ErrorMsg) && null != rolloutConfigResponse.Result)
                              {
                                   var trackItConfigurations = rolloutConfigResponse.Result.Values;
                                   // The folder must hold at least four configurations, even
                                   // though only one of them is returned here.
                                   if (null == trackItConfigurations || (trackItConfigurations).Count < 4)
                                   {
                                        return null;
                                   }
                                   else {

                                        // The first configuration with a matching name is
                                        // returned, or null when none matches.
                                        return (trackItConfigurations).Where(x => x.name.Equals(AgentRolloutName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

                                   }
                              }

                         }
                    }


                    return null;
               }
               catch (Exception e)
               {
                    Log.Error(e, "Error occured while fetching rollout Configuration.");
                    throw;
               }
               finally {
                    Log.Info("Exiting GetRolloutConfigUnderTrackItFolder method of RolloutConfiguration");
               }
        }

        /// <summary>
        /// Gets the schedule id and the fixed daily schedule for the type, then overwrites that
        /// schedule on the server. It returns false when no assignment or schedule is found or when
        /// the server reports an error, and true only after a response with an empty error message.
        /// </summary>
        public bool AssignScheduleToRollout(AgentRolloutType type)
        {
            var scheduleId = -1;
            ScheduleAttrs objScheduleAttrs = GetRolloutSchedule(type, out scheduleId);

            if (null != objScheduleAttrs)
            {
                // The integer and schedule arguments select the internal request overload, not
                // this method.
                var scheduleResp = AssignScheduleToRollout(scheduleId, objScheduleAttrs);
                if (!string.IsNullOrEmpty(scheduleResp.ErrorMsg))
                    return false;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Assigns an existing configuration to the first listed rollout server and returns the new
        /// assignment, or null when there are no servers or the request fails. The configuration's
        /// id must already be set, because it forms part of the request path.
        /// </summary>
        public RolloutServerConfigurationAssignmentAttr AssignRolloutConfigurationToRolloutServer(RolloutConfigurationAttrs rolloutConfiguration)
        {
            var rolloutServerResp = GetRolloutServers();
            if (null != rolloutServerResp && null != rolloutServerResp.Result)
            {
                var serverResult = rolloutServerResp.Result;
                if (null != serverResult.Values && serverResult.Values.Count > 0)
                {
                    // Only the first server in the list receives the assignment.
                    var rolloutServer = serverResult.Values.First();



                    // A PUT with an empty body to the server and configuration path creates the
                    // assignment.
                    var rolloutAssignmentResp = AssignRolloutConfigToServer(rolloutServer.ObjectId, rolloutConfiguration.id);
                    if (string.IsNullOrEmpty(rolloutAssignmentResp.ErrorMsg))
                    {
                        var rolloutAssignment = rolloutAssignmentResp.Result.Values;
                        if (null != rolloutAssignment)
                        {
                            return rolloutAssignment;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the auto-install device group for the agent's OS through a device group helper
        /// built on the same client, and attaches it to the assignment. It returns false when the
        /// group lookup fails or the attachment fails. A successful lookup that yields no group
        /// skips the attachment and still returns true.
        /// </summary>
        public bool AssignGroupToRollout(RolloutServerConfigurationAssignmentAttr rollout, AgentRolloutType agentRolloutType)
        { 
               Log.Info("Starting AssignGroupToRollout method of RolloutConfiguration");
               try
               {

                    DeviceGroup objDeviceGroup = new DeviceGroup(_discovery);
                    var groupResponse = objDeviceGroup.GetOSSpecificAutoInstallRolloutGroup(agentRolloutType);
                    if (null != groupResponse && string.IsNullOrEmpty(groupResponse.ErrorMsg))
                    {
                         var rolloutGroup = groupResponse.Result;
                         if (null != rolloutGroup)
                         {
                              // The assignment id passed here comes from the server assignment,
                              // not from the configuration.
                              var assugnmentToGroupResult = AssignRolloutServerConfigGroup(rollout.id, rolloutGroup.id);

                              // A null response is treated the same as an error response.
                              if (null == assugnmentToGroupResult || !string.IsNullOrEmpty(assugnmentToGroupResult.ErrorMsg))
                              {
                                   return false;
                              }
                         }
                    }
                    else {
                         return false;
                    }
                    return true;
               }
               catch (Exception e)
               {
                    Log.Error(e, "Error while assigning group to rollout.");
                    throw;
               }
               finally
               {
                    Log.Info("Exiting AssignGroupToRollout method of RolloutConfiguration");
               }
        }

        /// <summary>
        /// Returns false without a response, on an error response or when the assignment has no
        /// groups. Otherwise the group name is compared case-insensitively.
        /// </summary>
        public bool CheckIfGroupAssignedToRollout(int rolloutAssignId, string rolloutGroupName = "")
        {
           // The default group name is the empty string, so a call that omits it matches only
           // groups whose name is empty.
           var groupsResult = GetDeviceGroupsAssignedToRollout(rolloutAssignId);
           if (null == groupsResult || !string.IsNullOrEmpty(groupsResult.ErrorMsg))
                return false;

            var groups = groupsResult.Result.Values;
            if (null == groups || groups.Count == 0)
                return false;


            // Returns true when any assigned group has the requested name, with case ignored under
            // the current culture.
            return groups.Any(x => x.groupName.Equals(rolloutGroupName, StringComparison.CurrentCultureIgnoreCase));
        }

        #region Helper Functions
        /// <summary>
        /// Unlike the other lookups, this searches every listed rollout server in order and returns
        /// the first assignment whose rollout name matches the type, ignoring case. It returns null
        /// when no server or no assignment matches. A request that throws is logged and rethrown.
        /// </summary>
        internal RolloutServerConfigurationAssignmentAttr GetRolloutConfiguration(AgentRolloutType rolloutType)
        {
               Log.Info("Starting GetRolloutConfiguration method of RolloutConfiguration");
               try
               {
                    var agentRolloutName = AgentRollout.GetRolloutName(rolloutType);
                    var rolloutServerResp = GetRolloutServers();
                    if (null != rolloutServerResp && null != rolloutServerResp.Result)
                    {
                         var serverResult = rolloutServerResp.Result;
                         if (null != serverResult.Values && serverResult.Values.Count > 0)
                         {
                              foreach (var rolloutServer in serverResult.Values)
                              {
                                   // One assignment request is sent per server until a match is
                                   // found, so the number of requests grows with the number of
                                   // servers.
                                   var rolloutServerConfigAssignmentListResp = GetRolloutServerConfigAssignments(rolloutServer.ObjectId);

                                   if (null != rolloutServerConfigAssignmentListResp && null != rolloutServerConfigAssignmentListResp.Result)
                                   {
                                        var rolloutServerConfigAssignmentList = rolloutServerConfigAssignmentListResp.Result;
                                        if (null != rolloutServerConfigAssignmentList.Values && rolloutServerConfigAssignmentList.Values.Count > 0)
                                        {
                                             foreach (var rollout in rolloutServerConfigAssignmentList.Values)
                                             {
                                                  if (rollout.rolloutName.Equals(agentRolloutName, StringComparison.CurrentCultureIgnoreCase))
                                                       return rollout;
                                             }
                                        }
                                   }
                              }
                         }
                    }
                    return null;
               }
               catch (Exception e)
               {
                    Log.Error(e, "Error occured when fetching rollout configuration.");
                    throw;
               }
               finally
               {
                    Log.Info("Exiting GetRolloutConfiguration method of RolloutConfiguration");
               }
        }

        /// <param name="offset">NOT MANDATORY</param>
        /// <param name="count">NOT MANDATORY, BY DEFAULT 100</param>
        internal WebResponse<Result<List<RolloutServerInfo>>> GetRolloutServers(int offset = 0, int count = 100)
        {
            // Lists the devices that have the riscanner role, paged by offset and count, with an
            // empty body for the GET.
            return _discovery?.SendWebRequest<Result<List<RolloutServerInfo>>>(
                $"devices?source=role&query=riscanner&offset={offset}&count={count}", WebRequestType.GET, ""
            );
        }

        /// <param name="deviceId">Device ID of the rollout server</param>
        internal WebResponse<Result<List<RolloutServerConfigurationAssignmentAttr>>> GetRolloutServerConfigAssignments(int deviceId)
        {
            // The contract resolver is given this endpoint's payload key, assignments, together
            // with total and errorCode, for reading the wrapped list.
            return _discovery?.SendWebRequest<Result<List<RolloutServerConfigurationAssignmentAttr>>>(
                $"rollout/server/{deviceId}/assignments",
                WebRequestType.GET,
                "",
                new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("assignments", "total", "errorCode") }
            );
        }

        /// <param name="assignmentId">Assignment ID</param>
        internal WebResponse<Result<RolloutServerConfigurationAssignmentAttr>> GetRolloutServerConfigAssignment(int assignmentId)
        {
            // Fetches a single assignment by id, using the default deserialisation with no custom
            // resolver.
            return _discovery?.SendWebRequest<Result<RolloutServerConfigurationAssignmentAttr>>(
                $"rollout/server/assignment/{assignmentId}", WebRequestType.GET, ""
            );
        }

        /// <param name="assignmentId">Assignment ID</param>
        /// <param name="accountCredentialId">Account Credential ID</param>
        internal WebResponse<AccountCredentialDetails> SetRolloutServerConfigAccountCredentials(int assignmentId, int accountCredentialId)
        {
            // Attaches an account credential to the assignment with a PUT on the combined path and
            // an empty body.
            return _discovery?.SendWebRequest<AccountCredentialDetails>(
                $"rollout/server/assignment/{assignmentId}/account/{accountCredentialId}", 
                WebRequestType.PUT, 
                ""
            );
        }

        /// <param name="assignmentId">Assignment ID</param>
        /// <param name="accountCredentialId">Account Credential ID</param>
        internal WebResponse<Result<OperationResult>> DeleteRolloutServerConfigAccountCredentials(int assignmentId, int accountCredentialId)
        {
            // Sends the same path as the PUT, but with DELETE, to detach the credential.
            return _discovery?.SendWebRequest<Result<OperationResult>>(
                $"rollout/server/assignment/{assignmentId}/account/{accountCredentialId}",
                WebRequestType.DELETE,
                ""
            );
        }

        /// <param name="assignmentId">Assignment ID</param>
        internal WebResponse<Result<RolloutCredentialsArr>> GetRolloutServerConfigAccountCredentials(int assignmentId)
        {
            // Lists the credentials attached to an assignment.
            return _discovery?.SendWebRequest<Result<RolloutCredentialsArr>>(
                $"rollout/server/assignment/{assignmentId}/accounts",
                WebRequestType.GET,
                ""
            );
        }

        /// <param name="folderId">Folder ID</param>
        internal WebResponse<Result<RolloutConfigurationAttrs>> CreateRolloutConfiguration(int folderId)
        {
            // Creates an empty configuration in the folder, and the rollout payload key is read
            // back as the new configuration with its id. The edit helper fills in the attributes
            // afterwards.
            return _discovery?.SendWebRequest<Result<RolloutConfigurationAttrs>>(
                $"rollout/folder/{folderId}/configuration",
                WebRequestType.PUT,
                "",
                new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("rollout", "total", "errorCode") }
            );
        }

        /// <param name="rolloutConfiguration">Class RolloutConfigurationAttrs</param>
        /// <param name="configurationId">Rollout Configuration ID</param>
        internal WebResponse<Result<OperationResult>> EditRolloutConfiguration(int configurationId, RolloutConfigurationAttrs rolloutConfiguration)
        {
            // The configurationId property is left out and null properties are dropped, so only
            // the attributes set on the object are sent in the edit.
            var settings = new JsonSerializerSettings {
                ContractResolver = new DynamicIgnoreProperty("configurationId"),
                NullValueHandling = NullValueHandling.Ignore
            };

            return _discovery?.SendWebRequest<Result<OperationResult>>(
                $"rollout/configuration/{configurationId}",
                WebRequestType.PUT,
                JsonConvert.SerializeObject(rolloutConfiguration, settings)
            );
        }

        /// <summary>
        /// Lists the rollout subfolders without hierarchy, sorted by name ascending, with at most
        /// 100 per request.
        /// </summary>
        internal WebResponse<Result<List<RolloutFolder>>> GetRolloutServerFolders()
        {
            return _discovery?.SendWebRequest<Result<List<RolloutFolder>>>(
                $"rollout/subfolders?brief=false&sort=name&asc=true&hierarchy=false&count=100",
                WebRequestType.GET,
                "",
                new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("folders", "total", "errorCode") }
            );
        }

        internal WebResponse<Result<RolloutFolder>> CreateRolloutServerFolder(string folderName)
        {
            // The new folder's id and any null properties are left out, so the body carries only
            // the folder name.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new DynamicIgnoreProperty("id"),
                NullValueHandling = NullValueHandling.Ignore
            };
            // The response is read under the folder payload key, and its Values holds the created
            // folder that CreateRolloutConfiguration reuses.
            return _discovery?.SendWebRequest<Result<RolloutFolder>>(
                $"rollout/subfolder",
                WebRequestType.PUT,
                JsonConvert.SerializeObject(new RolloutFolder { name = folderName }, settings),
                new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("folder", "total", "errorCode") }
            );
        }

        /// <param name="deviceId">Device ID of Rollout Server</param>
        /// <param name="rolloutConfigurationId">Rollout Configuration ID</param>
        internal WebResponse<Result<RolloutServerConfigurationAssignmentAttr>> AssignRolloutConfigToServer(int deviceId, int rolloutConfigurationId)
        {
            // Sends a PUT with an empty body to create the server assignment, and reads the
            // assignment payload key back as the result.
            return _discovery?.SendWebRequest<Result<RolloutServerConfigurationAssignmentAttr>>(
                $"rollout/server/{deviceId}/configuration/{rolloutConfigurationId}",
                WebRequestType.PUT,
                "",
                new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("assignment", "total", "errorCode") }
            );
        }

        /// <param name="folderId">Folder ID</param>
        internal WebResponse<Result<List<RolloutConfigurationAttrs>>> GetRolloutsUnderFolder(int folderId)
        {
            // Lists at most 100 configurations in the folder, sorted by name. The check and lookup
            // methods that rely on the four names use this listing.
            return _discovery?.SendWebRequest<Result<List<RolloutConfigurationAttrs>>>(
                $"rollout/folder/{folderId}/configurations?brief=false&sort=name&asc=true&count=100",
                WebRequestType.GET,
                "",
                new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("rollouts", "total", "errorCode") }
            );
        }

        /// <param name="assignmentId">Assignment ID</param>
        internal WebResponse<Result<List<RolloutServerConfigGroups>>> GetDeviceGroupsAssignedToRollout(int assignmentId)
        {
            // Lists the device groups attached to an assignment under the groups payload key.
            return _discovery?.SendWebRequest<Result<List<RolloutServerConfigGroups>>>(
                $"rollout/server/assignment/{assignmentId}/groups",
                WebRequestType.GET,
                "",
                new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("groups", "total", "errorCode") }
            );
        }

        /// <param name="assignmentId">Assignment ID</param>
        /// <param name="groupId">Device Group ID</param>
        internal WebResponse<Result<OperationResult>> AssignRolloutServerConfigGroup(int assignmentId, int groupId)
        {
            // The automatic=true query flag is sent with every group assignment made through this
            // helper.
            return _discovery?.SendWebRequest<Result<OperationResult>>(
                $"rollout/server/assignment/{assignmentId}/group/{groupId}?automatic=true",
                WebRequestType.PUT,
                ""
            );
        }

        /// <param name="assignmentId">Assignment ID</param>
        /// <param name="groupId">Device Group ID</param>
        internal WebResponse<Result<OperationResult>> RemoveRolloutServerConfigGroup(int assignmentId, int groupId)
        {
            // Detaches a group from an assignment with DELETE on the same path, without the
            // automatic flag.
            return _discovery?.SendWebRequest<Result<OperationResult>>(
                $"rollout/server/assignment/{assignmentId}/group/{groupId}",
                WebRequestType.DELETE,
                ""
            );
        }


        /// <param name="assignmentId">Assignment ID</param>
        /// <param name="status">status JSON Ex:{"status":"_STATUS_ASSIGNWAITING_"}</param>
        internal WebResponse<Result<OperationResult>> SetRolloutStatus(int assignmentId, RolloutStatus status)
        {
            // Serialises the status object as the whole body, and the path uses the server
            // assignment id.
            return _discovery?.SendWebRequest<Result<OperationResult>>(
                $"rollout/server/assignment/{assignmentId}/status",
                WebRequestType.PUT,
                JsonConvert.SerializeObject(status)
            );
        }

               #region Rollout schedule related functions

               /*
     * AGENT VERSION ROLLOUT SCHEDULE RELATED FUNCTIONS
     */

               internal WebResponse<OutputResult> AssignScheduleToRollout(int scheduleId, ScheduleAttrs objScheduleAttrs)
               {
                    // Checks the client explicitly instead of using the null-conditional call,
                    // with the same null result when there is no client.
                    if (null != _discovery)
                         return _discovery.SendWebRequest<OutputResult>($"schedule/{scheduleId}", WebRequestType.PUT, JsonConvert.SerializeObject(objScheduleAttrs));
                    else
                    {
                         return null;
                    }
               }
               #endregion
               #endregion
          }
     }
