// Stand-in for the outside client-management server's REST API: the endpoints the library calls
// (operators, devices, device groups, rollout accounts, folders, configurations and assignments,
// schedules, discovery scans, configurations and target lists, CMDB views, licences, enums,
// translations and error texts), each answering from BcmState and changing it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TrackIt.Stubs.Bcm
{
    /// <summary>
    /// The endpoints of the client-management stand-in.
    /// </summary>
    public partial class BcmServer
    {
        /// <summary>
        /// The CMDB views the server knows.
        /// </summary>
        private static readonly string[] CmdbViews =
        {
            "Atrium_CMDB_ComputerSystem", "Atrium_CMDB_NetworkInterface", "Atrium_CMDB_OperatingSystem",
            "Atrium_CMDB_Processor", "V_CMDB_Device"
        };

        private List<Route> routes;

        private delegate JToken Handler(BcmRequest request, Match match);

        private JToken Dispatch(BcmRequest request)
        {
            if (this.routes == null)
            {
                this.routes = this.BuildRoutes();
            }
            foreach (KeyValuePair<string, int> fault in this.State.Faults)
            {
                if (Regex.IsMatch(request.Method + " " + request.Path, fault.Key))
                {
                    throw new BcmFaultException(fault.Value);
                }
            }
            foreach (Route route in this.routes)
            {
                if (route.Method != request.Method)
                {
                    continue;
                }
                Match match = route.Pattern.Match(request.Path);
                if (match.Success)
                {
                    return route.Handler(request, match);
                }
            }
            throw new BcmMissingException();
        }

        private List<Route> BuildRoutes()
        {
            return new List<Route>
            {
                // Connection check, error texts, translations, enums, licences.
                new Route("GET", "objects", this.GetObjects),
                new Route("GET", @"i18n/error/(-?\d+)", this.GetErrorText),
                new Route("POST", "i18n/keywords", this.GetKeywords),
                new Route("GET", "enum/group", this.GetEnumGroup),
                new Route("GET", "licenses", this.GetLicenses),

                // Operators (object class 102).
                new Route("GET", @"object/(\d+)/insts", this.GetObjectInstances),
                new Route("GET", @"object/(\d+)/inst/(\d+)/attrs", this.GetObjectInstanceAttributes),

                // Rollout accounts.
                new Route("GET", "account", this.GetAccounts),
                new Route("PUT", "account", this.AddAccount),
                new Route("DELETE", @"account/(\d+)", this.DeleteAccount),
                new Route("PUT", @"account/(\d+)/attrs", this.EditAccount),

                // Devices.
                new Route("GET", "devices", this.GetDevices),
                new Route("PUT", "device", this.AddDevice),
                new Route("GET", @"device/(\d+)", this.GetDevice),
                new Route("PUT", @"device/(\d+)", this.UpdateDevice),
                new Route("PUT", @"device/(\d+)/session", this.OpenSession),
                new Route("GET", @"device/(\d+)/discovery/details", this.GetDiscoveryDetails),
                new Route("GET", @"device/(\d+)/financial", this.GetFinancial),
                new Route("PUT", @"device/(\d+)/financial", this.UpdateFinancial),
                new Route("POST", @"device/(\d+)/audit", this.AuditDevice),
                new Route("GET", @"device/(\d+)/inventory/hardware/summary", this.GetHardwareSummary),
                new Route("GET", @"device/(\d+)/inventory/security/summary", this.GetSecuritySummary),
                new Route("GET", @"device/(\d+)/object/123/insts", this.GetSoftware),
                new Route("GET", "getconnectiontoken", this.GetConnectionToken),
                new Route("POST", "cmdb/import", this.ImportCmdb),

                // Device groups.
                new Route("GET", "group/subgroups", this.GetRootGroups),
                new Route("GET", @"group/subgroup/(\d+)/subgroups", this.GetSubGroups),
                new Route("PUT", @"group/subgroup/(\d+)/device/(\d+)", this.AddGroupMember),
                new Route("DELETE", @"group/subgroup/(\d+)/device/(\d+)", this.RemoveGroupMember),

                // Rollout folders, configurations and assignments.
                new Route("GET", "rollout/subfolders", this.GetRolloutFolders),
                new Route("PUT", "rollout/subfolder", this.AddRolloutFolder),
                new Route("PUT", @"rollout/folder/(\d+)/configuration", this.AddRolloutConfiguration),
                new Route("GET", @"rollout/folder/(\d+)/configurations", this.GetRolloutConfigurations),
                new Route("PUT", @"rollout/configuration/(\d+)", this.EditRolloutConfiguration),
                new Route("PUT", @"rollout/server/(\d+)/configuration/(\d+)", this.AssignRolloutConfiguration),
                new Route("GET", @"rollout/server/(\d+)/assignments", this.GetRolloutAssignments),
                new Route("GET", @"rollout/server/assignment/(\d+)", this.GetRolloutAssignment),
                new Route("PUT", @"rollout/server/assignment/(\d+)/account/(\d+)", this.LinkRolloutAccount),
                new Route("DELETE", @"rollout/server/assignment/(\d+)/account/(\d+)", this.UnlinkRolloutAccount),
                new Route("GET", @"rollout/server/assignment/(\d+)/accounts", this.GetRolloutAccounts),
                new Route("GET", @"rollout/server/assignment/(\d+)/groups", this.GetRolloutGroups),
                new Route("PUT", @"rollout/server/assignment/(\d+)/group/(\d+)", this.AddRolloutGroup),
                new Route("DELETE", @"rollout/server/assignment/(\d+)/group/(\d+)", this.RemoveRolloutGroup),
                new Route("PUT", @"rollout/server/assignment/(\d+)/status", this.SetRolloutStatus),

                // Schedules.
                new Route("GET", @"schedule/(\d+)", this.GetSchedule),
                new Route("PUT", @"schedule/(\d+)", this.SaveSchedule),

                // Discovery scans, configurations and target lists.
                new Route("GET", @"discovery/device/(\d+)/scans", this.GetScans),
                new Route("PUT", @"discovery/device/(\d+)/scan", this.AddScan),
                new Route("GET", @"discovery/scan/(\d+)/assignment", this.GetScanAssignment),
                new Route("POST", @"discovery/scan/assignment/(\d+)", this.SetScanStatus),
                new Route("GET", @"discovery/scan/(\d+)/configuration", this.GetScanConfiguration),
                new Route("PUT", "discovery/scan/configuration", this.AddScanConfiguration),
                new Route("PUT", @"discovery/scan/(\d+)/configuration/(\d+)", this.AssignScanConfiguration),
                new Route("GET", @"discovery/scan/configuration/(\d+)/protocols", this.GetProtocols),
                new Route("PUT", @"discovery/scan/configuration/(\d+)/protocol/(\d+)", this.SaveProtocol),
                new Route("PUT", "discovery/target/list", this.AddTargetList),
                new Route("GET", @"discovery/scan/(\d+)/target/lists", this.GetScanTargetLists),
                new Route("PUT", @"discovery/scan/(\d+)/target/list/(\d+)", this.AssignTargetList),
                new Route("GET", @"discovery/target/list/(\d+)/members", this.GetTargetMembers),
                new Route("PUT", @"discovery/target/list/(\d+)/members", this.SaveTargetMembers),
                new Route("DELETE", @"discovery/target/list/(\d+)/members/(\d+)", this.DeleteTargetMember),
            };
        }

        #region General

        private JToken GetObjects(BcmRequest request, Match match)
        {
            // The object classes this server holds instances of.
            var objects = new JArray
            {
                new JObject { ["id"] = 102, ["name"] = "Administrator", ["total"] = this.State.Operators.Count },
                new JObject { ["id"] = 123, ["name"] = "Software", ["total"] = this.State.Devices.Sum(d => d.Software.Count) }
            };
            return new JObject { ["objects"] = objects, ["total"] = objects.Count };
        }

        private JToken GetErrorText(BcmRequest request, Match match)
        {
            int code = int.Parse(match.Groups[1].Value);
            request.Query.TryGetValue("language", out var language);
            string text;
            if (!this.State.ErrorTexts.TryGetValue(language + "|" + code, out text)
                && !this.State.ErrorTexts.TryGetValue(code.ToString(), out text))
            {
                text = "Error " + code + ".";
            }
            return new JObject { ["code"] = code, ["language"] = language, ["text"] = text };
        }

        private JToken GetKeywords(BcmRequest request, Match match)
        {
            request.Query.TryGetValue("language", out var language);
            var names = request.JsonObject["name"] as JArray;
            if (names == null)
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            var keywords = new JObject();
            foreach (string name in names.Values<string>())
            {
                // A keyword set to null has no translation: the answer leaves it out.
                bool known = this.State.Keywords.TryGetValue(language + "|" + name, out var text);
                if (known && text == null)
                {
                    continue;
                }
                keywords[name] = known ? text : name;
            }
            return new JObject { ["keywords"] = keywords };
        }

        private JToken GetEnumGroup(BcmRequest request, Match match)
        {
            request.Query.TryGetValue("name", out var name);
            if (name == null || !this.State.EnumGroups.TryGetValue(name, out var members))
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            var list = new JArray(members.Select(m => new JObject { ["name"] = m.Name, ["value"] = m.Value }));
            return new JObject
            {
                ["group"] = new JObject { ["name"] = name, ["members"] = list },
                ["total"] = list.Count
            };
        }

        private JToken GetLicenses(BcmRequest request, Match match)
        {
            // This server holds no licence: every feature counts 0 licences, so none is free,
            // while the used counts come from the devices.
            int agents = this.State.Devices.Count(d => HasAgent(d));
            return new JObject
            {
                ["Values"] = new JObject
                {
                    ["_DB_LICENSEFEATURE_DEVICECOUNT_"] = License("_DB_LICENSEFEATURE_DEVICECOUNT_", agents),
                    ["_DB_LICENSEFEATURE_REMOTECONTROL_"] = License("_DB_LICENSEFEATURE_REMOTECONTROL_", 0),
                    ["_DB_LICENSEFEATURE_INVENTORY_"] = License("_DB_LICENSEFEATURE_INVENTORY_", agents),
                    ["_DB_LICENSEFEATURE_TOPOLOGY_"] = License("_DB_LICENSEFEATURE_TOPOLOGY_", this.State.Devices.Count)
                }
            };
        }

        private static JObject License(string feature, int used)
        {
            return new JObject
            {
                ["_DB_ATTR_NAME_"] = feature,
                ["_DB_ATTR_LICENSE_COUNT_"] = 0,
                ["_DB_ATTR_LICENSE_STATUS_"] = "No licence",
                ["LicencesCount"] = 0,
                ["LicencesUsedCount"] = used
            };
        }

        #endregion

        #region Operators

        private JToken GetObjectInstances(BcmRequest request, Match match)
        {
            if (match.Groups[1].Value != "102")
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            IEnumerable<BcmOperator> operators = this.State.Operators;
            if (request.Query.TryGetValue("attr", out var attr))
            {
                request.Query.TryGetValue("value", out var value);
                if (attr != "_DB_ATTR_ADMIN_LOGIN_")
                {
                    throw new BcmFaultException(BcmErrors.InvalidRequest);
                }
                operators = operators.Where(o => string.Equals(o.Login, value, StringComparison.OrdinalIgnoreCase));
            }
            var list = operators.Select(o => new JObject { ["id"] = o.Id, ["name"] = o.Name }).ToList();
            return new JObject { ["insts"] = new JArray(list), ["total"] = list.Count };
        }

        private JToken GetObjectInstanceAttributes(BcmRequest request, Match match)
        {
            if (match.Groups[1].Value != "102")
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            // Reading an operator's attributes needs administrator rights.
            if (!request.Operator.IsAdministrator)
            {
                throw new BcmFaultException(BcmErrors.AccessDenied);
            }
            int id = int.Parse(match.Groups[2].Value);
            BcmOperator op = this.State.Operators.FirstOrDefault(o => o.Id == id);
            if (op == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return new JObject
            {
                ["_DB_ATTR_NAME_"] = op.Name,
                ["_DB_ATTR_ADMIN_LOGIN_"] = op.Login,
                ["_DB_ATTR_ADMIN_ISADMIN_"] = op.IsAdministrator
            };
        }

        #endregion

        #region Accounts

        private JToken GetAccounts(BcmRequest request, Match match)
        {
            var list = Page(this.State.Accounts.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase), request)
                .Select(AccountJson).ToList();
            return new JObject { ["accounts"] = new JArray(list), ["total"] = this.State.Accounts.Count };
        }

        private JToken AddAccount(BcmRequest request, Match match)
        {
            JObject body = request.JsonObject;
            var account = new BcmAccount
            {
                Name = (string)body["name"],
                Domain = (string)body["domain"],
                Login = (string)body["login"],
                Password = (string)body["password"],
                Notes = (string)body["notes"]
            };
            if (string.IsNullOrEmpty(account.Name) || string.IsNullOrEmpty(account.Login))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            this.CheckAccount(account, 0);
            account.Id = this.State.NewId();
            this.State.Accounts.Add(account);
            return new JObject { ["account"] = AccountJson(account) };
        }

        private JToken DeleteAccount(BcmRequest request, Match match)
        {
            BcmAccount account = this.FindAccount(match.Groups[1].Value);
            this.State.Accounts.Remove(account);
            foreach (BcmRolloutAssignment assignment in this.State.RolloutAssignments)
            {
                assignment.RolloutAccounts.RemoveAll(l => l.AccountId == account.Id);
            }
            return new JObject();
        }

        private JToken EditAccount(BcmRequest request, Match match)
        {
            BcmAccount account = this.FindAccount(match.Groups[1].Value);
            JObject body = request.JsonObject;
            var edited = new BcmAccount
            {
                Name = (string)body["name"] ?? account.Name,
                Domain = body["domain"] != null ? (string)body["domain"] : account.Domain,
                Login = (string)body["login"] ?? account.Login,
                Password = (string)body["password"] ?? account.Password,
                Notes = body["notes"] != null ? (string)body["notes"] : account.Notes
            };
            this.CheckAccount(edited, account.Id);
            account.Name = edited.Name;
            account.Domain = edited.Domain;
            account.Login = edited.Login;
            account.Password = edited.Password;
            account.Notes = edited.Notes;
            return new JObject();
        }

        private void CheckAccount(BcmAccount account, int ownId)
        {
            if (this.State.Accounts.Any(a => a.Id != ownId && string.Equals(a.Name, account.Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new BcmFaultException(BcmErrors.DuplicateName);
            }
            if (account.Domain != null && account.Domain.Length > BcmErrors.MaxDomainLength)
            {
                throw new BcmFaultException(BcmErrors.DomainTooLong);
            }
        }

        private BcmAccount FindAccount(string id)
        {
            BcmAccount account = this.State.Accounts.FirstOrDefault(a => a.Id == int.Parse(id));
            if (account == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return account;
        }

        private static JObject AccountJson(BcmAccount account)
        {
            return new JObject
            {
                ["name"] = account.Name,
                ["domain"] = account.Domain,
                ["login"] = account.Login,
                ["password"] = account.Password,
                ["notes"] = account.Notes,
                ["accountCredentialId"] = account.Id
            };
        }

        #endregion

        #region Devices

        private JToken GetDevices(BcmRequest request, Match match)
        {
            request.Query.TryGetValue("source", out var source);
            request.Query.TryGetValue("query", out var query);
            if (string.Equals(source, "role", StringComparison.OrdinalIgnoreCase))
            {
                List<BcmDevice> devices = this.State.Devices.Where(d => d.Roles.Contains(query ?? string.Empty)).ToList();
                var list = Page(devices, request).Select(d => new JObject
                {
                    ["ObjectId"] = d.Id,
                    ["ObjectName"] = d.Name,
                    ["IPAddress"] = Attribute(d, "_DB_ATTR_DEVICE_IPADDRESS_"),
                    ["OperatingSystemName"] = Attribute(d, "_DB_ATTR_DEV_OSNAME_"),
                    ["ObjectSmallIcon"] = null,
                    ["ObjectLargeIcon"] = null,
                    ["TopologyType"] = d.TopologyType,
                    ["FAMLocation"] = null
                });
                return new JObject { ["Values"] = new JArray(list), ["Total"] = devices.Count };
            }
            if (string.Equals(source, "index", StringComparison.OrdinalIgnoreCase))
            {
                // "name:<pattern>", where "%" stands for any text.
                if (query == null || !query.StartsWith("name:", StringComparison.OrdinalIgnoreCase))
                {
                    throw new BcmFaultException(BcmErrors.InvalidRequest);
                }
                string pattern = "^" + string.Join(".*", query.Substring(5).Split('%').Select(Regex.Escape)) + "$";
                List<BcmDevice> devices = this.State.Devices
                    .Where(d => d.Name != null && Regex.IsMatch(d.Name, pattern, RegexOptions.IgnoreCase)).ToList();
                if (devices.Count == 0)
                {
                    throw new BcmFaultException(BcmErrors.NotFound);
                }
                var answer = new JObject();
                foreach (BcmDevice device in Page(devices, request))
                {
                    answer[device.Id.ToString()] = new JObject
                    {
                        ["DeviceGUID"] = Attribute(device, "_DB_ATTR_DEV_GUID_"),
                        ["DeviceName"] = device.Name,
                        ["DeviceIpAddress"] = Attribute(device, "_DB_ATTR_DEVICE_IPADDRESS_")
                    };
                }
                answer["Total"] = devices.Count;
                return answer;
            }
            throw new BcmFaultException(BcmErrors.InvalidRequest);
        }

        private JToken AddDevice(BcmRequest request, Match match)
        {
            string name = (string)request.JsonObject["name"];
            if (string.IsNullOrEmpty(name))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            if (this.State.Devices.Any(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new BcmFaultException(BcmErrors.DuplicateName);
            }
            return DeviceData(this.State.AddDevice(name, BcmState.UnconnectedTopology), null);
        }

        private JToken GetDevice(BcmRequest request, Match match)
        {
            // An unknown id finds no device: an empty list.
            BcmDevice device = this.State.FindDevice(int.Parse(match.Groups[1].Value));
            var values = new JArray();
            if (device != null)
            {
                var attributes = new JObject();
                foreach (var pair in device.Attributes)
                {
                    attributes[pair.Key] = pair.Value;
                }
                values.Add(attributes);
            }
            return new JObject { ["Values"] = values };
        }

        private JToken UpdateDevice(BcmRequest request, Match match)
        {
            BcmDevice device = this.Device(match);
            foreach (JProperty property in request.JsonObject.Properties())
            {
                if (property.Name != "ErrorCode" && property.Value.Type != JTokenType.Null)
                {
                    device.Attributes[property.Name] = property.Value.ToString();
                }
            }
            return DeviceData(device, null);
        }

        private JToken OpenSession(BcmRequest request, Match match)
        {
            BcmDevice device = this.Device(match);
            JToken credentials = request.JsonObject["credentials"];
            string user = (string)credentials?["user"];
            string password = (string)credentials?["password"];
            BcmOperator op = this.State.Operators.FirstOrDefault(o =>
                string.Equals(o.Login, user, StringComparison.OrdinalIgnoreCase) && o.Password == password);
            if (op == null)
            {
                throw new BcmFaultException(BcmErrors.AccessDenied);
            }
            var session = new BcmSession { Id = Guid.NewGuid().ToString("N"), DeviceId = device.Id, Login = op.Login };
            this.State.Sessions.Add(session);
            return new JObject { ["session"] = new JObject { ["id"] = session.Id } };
        }

        private JToken GetDiscoveryDetails(BcmRequest request, Match match)
        {
            BcmDevice device = this.Device(match);
            if (!this.State.Sessions.Any(s => s.Id == request.SessionId && s.DeviceId == device.Id))
            {
                throw new BcmFaultException(BcmErrors.InvalidSession);
            }
            string log = device.DiscoveryLog ?? string.Empty;
            if (request.Query.TryGetValue("ipaddress", out var address) && !string.IsNullOrEmpty(address))
            {
                log = string.Join("\n", log.Split('\n').Where(l => l.Contains(address)));
            }
            return new JObject { ["Values"] = log };
        }

        private JToken GetFinancial(BcmRequest request, Match match)
        {
            BcmDevice device = this.Device(match);
            var answer = new JObject();
            foreach (var pair in device.Financial)
            {
                answer[pair.Key] = pair.Value;
            }
            return answer;
        }

        private JToken UpdateFinancial(BcmRequest request, Match match)
        {
            BcmDevice device = this.Device(match);
            foreach (JProperty property in request.JsonObject.Properties())
            {
                if (property.Name != "ErrorCode" && property.Value.Type != JTokenType.Null)
                {
                    device.Financial[property.Name] = property.Value.ToString();
                }
            }
            return DeviceData(device, null);
        }

        private JToken AuditDevice(BcmRequest request, Match match)
        {
            BcmDevice device = this.Device(match);
            if (!HasAgent(device))
            {
                throw new BcmFaultException(BcmErrors.NoAgent);
            }
            device.AuditRequests.Add(DateTime.UtcNow);
            return new JObject();
        }

        private JToken GetHardwareSummary(BcmRequest request, Match match)
        {
            return (JObject)this.Device(match).HardwareSummary?.DeepClone() ?? new JObject();
        }

        private JToken GetSecuritySummary(BcmRequest request, Match match)
        {
            return (JObject)this.Device(match).SecuritySummary?.DeepClone() ?? new JObject();
        }

        private JToken GetSoftware(BcmRequest request, Match match)
        {
            return new JObject { ["Object"] = this.Device(match).Software.DeepClone() };
        }

        private JToken GetConnectionToken(BcmRequest request, Match match)
        {
            string token = Guid.NewGuid().ToString("N");
            this.State.ConnectionTokens.Add(token);
            return new JObject { ["ErrorCode"] = 0, ["ObjectId"] = 0, ["ObjectName"] = null, ["AccessToken"] = token };
        }

        private JToken ImportCmdb(BcmRequest request, Match match)
        {
            JObject body = request.JsonObject;
            string view = (string)body["view"];
            if (!CmdbViews.Contains(view))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            var rows = new List<JObject>();
            foreach (BcmDevice device in this.State.Devices)
            {
                if (!device.CmdbRows.TryGetValue(view, out var deviceRows))
                {
                    continue;
                }
                foreach (Dictionary<string, string> deviceRow in deviceRows)
                {
                    var row = new JObject { ["DeviceID"] = device.Id.ToString(), ["DeviceName"] = device.Name };
                    foreach (var pair in deviceRow)
                    {
                        row[pair.Key] = pair.Value;
                    }
                    rows.Add(row);
                }
            }
            if (body["filters"] is JArray filters)
            {
                foreach (JToken filter in filters)
                {
                    string key = (string)filter["key"];
                    var values = (filter["values"] as JArray)?.Values<string>().ToList() ?? new List<string>();
                    rows = rows.Where(r =>
                    {
                        JToken value = r.GetValue(key, StringComparison.OrdinalIgnoreCase);
                        return value != null && values.Contains((string)value);
                    }).ToList();
                }
            }
            return new JObject { ["Value"] = new JArray(Page(rows, request)), ["Count"] = rows.Count };
        }

        private BcmDevice Device(Match match)
        {
            BcmDevice device = this.State.FindDevice(int.Parse(match.Groups[1].Value));
            if (device == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return device;
        }

        private static bool HasAgent(BcmDevice device)
        {
            return device.TopologyType == BcmState.ClientTopology || device.TopologyType == BcmState.MasterTopology;
        }

        private static string Attribute(BcmDevice device, string name)
        {
            return device.Attributes.TryGetValue(name, out var value) ? value : null;
        }

        private static JObject DeviceData(BcmDevice device, string token)
        {
            return new JObject { ["ErrorCode"] = 0, ["ObjectId"] = device.Id, ["ObjectName"] = device.Name, ["AccessToken"] = token };
        }

        #endregion

        #region Device groups

        private JToken GetRootGroups(BcmRequest request, Match match)
        {
            return this.Groups(0, request);
        }

        private JToken GetSubGroups(BcmRequest request, Match match)
        {
            return this.Groups(this.Group(match.Groups[1].Value).Id, request);
        }

        private JToken Groups(int parentId, BcmRequest request)
        {
            List<BcmDeviceGroup> groups = this.State.DeviceGroups.Where(g => g.ParentId == parentId)
                .OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase).ToList();
            var list = Page(groups, request).Select(g => new JObject { ["id"] = g.Id, ["name"] = g.Name, ["notes"] = g.Notes });
            return new JObject { ["groups"] = new JArray(list), ["total"] = groups.Count };
        }

        private JToken AddGroupMember(BcmRequest request, Match match)
        {
            BcmDeviceGroup group = this.Group(match.Groups[1].Value);
            BcmDevice device = this.State.FindDevice(int.Parse(match.Groups[2].Value));
            if (device == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            if (!group.Members.Contains(device.Id))
            {
                group.Members.Add(device.Id);
            }
            return new JObject();
        }

        private JToken RemoveGroupMember(BcmRequest request, Match match)
        {
            BcmDeviceGroup group = this.Group(match.Groups[1].Value);
            if (!group.Members.Remove(int.Parse(match.Groups[2].Value)))
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return new JObject();
        }

        private BcmDeviceGroup Group(string id)
        {
            BcmDeviceGroup group = this.State.DeviceGroups.FirstOrDefault(g => g.Id == int.Parse(id));
            if (group == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return group;
        }

        #endregion

        #region Rollouts

        private JToken GetRolloutFolders(BcmRequest request, Match match)
        {
            var folders = this.State.RolloutFolders.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();
            var list = Page(folders, request).Select(FolderJson);
            return new JObject { ["folders"] = new JArray(list), ["total"] = folders.Count };
        }

        private JToken AddRolloutFolder(BcmRequest request, Match match)
        {
            string name = (string)request.JsonObject["name"];
            if (string.IsNullOrEmpty(name))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            if (this.State.RolloutFolders.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new BcmFaultException(BcmErrors.DuplicateName);
            }
            return new JObject { ["folder"] = FolderJson(this.State.AddRolloutFolder(name)) };
        }

        private JToken AddRolloutConfiguration(BcmRequest request, Match match)
        {
            BcmRolloutFolder folder = this.State.RolloutFolders.FirstOrDefault(f => f.Id == int.Parse(match.Groups[1].Value));
            if (folder == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            BcmRolloutConfiguration configuration = this.State.AddRolloutConfiguration(folder.Id, null);
            configuration.Attributes["name"] = "Rollout Configuration " + configuration.Id;
            return new JObject { ["rollout"] = ConfigurationJson(configuration) };
        }

        private JToken GetRolloutConfigurations(BcmRequest request, Match match)
        {
            int folderId = int.Parse(match.Groups[1].Value);
            if (!this.State.RolloutFolders.Any(f => f.Id == folderId))
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            var configurations = this.State.RolloutConfigurations.Where(c => c.FolderId == folderId)
                .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();
            var list = Page(configurations, request).Select(ConfigurationJson);
            return new JObject { ["rollouts"] = new JArray(list), ["total"] = configurations.Count };
        }

        private JToken EditRolloutConfiguration(BcmRequest request, Match match)
        {
            BcmRolloutConfiguration configuration = this.RolloutConfiguration(match.Groups[1].Value);
            foreach (JProperty property in request.JsonObject.Properties())
            {
                if (property.Name != "id" && property.Value.Type != JTokenType.Null)
                {
                    configuration.Attributes[property.Name] = property.Value.DeepClone();
                }
            }
            return new JObject();
        }

        private JToken AssignRolloutConfiguration(BcmRequest request, Match match)
        {
            BcmDevice server = this.Device(match);
            if (!server.Roles.Contains(BcmState.ScannerRole))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            BcmRolloutConfiguration configuration = this.RolloutConfiguration(match.Groups[2].Value);
            BcmRolloutAssignment assignment = this.State.RolloutAssignments
                .FirstOrDefault(a => a.ServerId == server.Id && a.RolloutId == configuration.Id);
            if (assignment == null)
            {
                DateTime now = DateTime.UtcNow;
                assignment = new BcmRolloutAssignment
                {
                    Id = this.State.NewId(),
                    ServerId = server.Id,
                    RolloutId = configuration.Id,
                    Status = "_STATUS_ASSIGNPAUSED_",
                    ScheduleId = this.State.NewSchedule(configuration.Name + " Schedule").Id,
                    CreateTime = now,
                    LastStatusUpdate = now
                };
                this.State.RolloutAssignments.Add(assignment);
            }
            return new JObject { ["assignment"] = this.AssignmentJson(assignment) };
        }

        private JToken GetRolloutAssignments(BcmRequest request, Match match)
        {
            BcmDevice server = this.Device(match);
            var assignments = this.State.RolloutAssignments.Where(a => a.ServerId == server.Id).ToList();
            var list = Page(assignments, request).Select(this.AssignmentJson);
            return new JObject { ["assignments"] = new JArray(list), ["total"] = assignments.Count };
        }

        private JToken GetRolloutAssignment(BcmRequest request, Match match)
        {
            return new JObject { ["Values"] = this.AssignmentJson(this.RolloutAssignment(match.Groups[1].Value)) };
        }

        private JToken LinkRolloutAccount(BcmRequest request, Match match)
        {
            BcmRolloutAssignment assignment = this.RolloutAssignment(match.Groups[1].Value);
            BcmAccount account = this.FindAccount(match.Groups[2].Value);
            BcmRolloutAccount link = assignment.RolloutAccounts.FirstOrDefault(l => l.AccountId == account.Id);
            if (link == null)
            {
                link = new BcmRolloutAccount
                {
                    Id = this.State.NewId(),
                    AccountId = account.Id,
                    Order = assignment.RolloutAccounts.Count + 1
                };
                assignment.RolloutAccounts.Add(link);
            }
            return new JObject { ["accountId"] = link.Id, ["errorCode"] = 0 };
        }

        private JToken UnlinkRolloutAccount(BcmRequest request, Match match)
        {
            BcmRolloutAssignment assignment = this.RolloutAssignment(match.Groups[1].Value);
            int linkId = int.Parse(match.Groups[2].Value);
            if (assignment.RolloutAccounts.RemoveAll(l => l.Id == linkId) == 0)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return new JObject();
        }

        private JToken GetRolloutAccounts(BcmRequest request, Match match)
        {
            BcmRolloutAssignment assignment = this.RolloutAssignment(match.Groups[1].Value);
            var list = new JArray();
            foreach (BcmRolloutAccount link in assignment.RolloutAccounts.OrderBy(l => l.Order))
            {
                BcmAccount account = this.State.Accounts.FirstOrDefault(a => a.Id == link.AccountId);
                list.Add(new JObject
                {
                    ["RolloutAccountID"] = link.Id,
                    ["RolloutAccountOrder"] = link.Order,
                    ["Name"] = account?.Name,
                    ["RolloutAccountDomain"] = account?.Domain,
                    ["RolloutAccountLogin"] = account?.Login,
                    ["RolloutAccountPassword"] = account?.Password,
                    ["AssignId"] = link.AccountId
                });
            }
            return new JObject { ["Values"] = new JObject { ["RolloutAccount"] = list } };
        }

        private JToken GetRolloutGroups(BcmRequest request, Match match)
        {
            BcmRolloutAssignment assignment = this.RolloutAssignment(match.Groups[1].Value);
            var list = assignment.Groups.Select(g => new JObject
            {
                ["groupId"] = g.GroupId,
                ["groupName"] = this.State.DeviceGroups.FirstOrDefault(d => d.Id == g.GroupId)?.Name
            }).ToList();
            return new JObject { ["groups"] = new JArray(list), ["total"] = list.Count };
        }

        private JToken AddRolloutGroup(BcmRequest request, Match match)
        {
            BcmRolloutAssignment assignment = this.RolloutAssignment(match.Groups[1].Value);
            BcmDeviceGroup group = this.Group(match.Groups[2].Value);
            request.Query.TryGetValue("automatic", out var automatic);
            BcmRolloutGroup assigned = assignment.Groups.FirstOrDefault(g => g.GroupId == group.Id);
            if (assigned == null)
            {
                assigned = new BcmRolloutGroup { GroupId = group.Id };
                assignment.Groups.Add(assigned);
            }
            assigned.Automatic = string.Equals(automatic, "true", StringComparison.OrdinalIgnoreCase);
            return new JObject();
        }

        private JToken RemoveRolloutGroup(BcmRequest request, Match match)
        {
            BcmRolloutAssignment assignment = this.RolloutAssignment(match.Groups[1].Value);
            int groupId = int.Parse(match.Groups[2].Value);
            if (assignment.Groups.RemoveAll(g => g.GroupId == groupId) == 0)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return new JObject();
        }

        private JToken SetRolloutStatus(BcmRequest request, Match match)
        {
            BcmRolloutAssignment assignment = this.RolloutAssignment(match.Groups[1].Value);
            assignment.Status = StatusOf(request);
            assignment.LastStatusUpdate = DateTime.UtcNow;
            return new JObject();
        }

        private BcmRolloutConfiguration RolloutConfiguration(string id)
        {
            BcmRolloutConfiguration configuration = this.State.RolloutConfigurations.FirstOrDefault(c => c.Id == int.Parse(id));
            if (configuration == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return configuration;
        }

        private BcmRolloutAssignment RolloutAssignment(string id)
        {
            BcmRolloutAssignment assignment = this.State.RolloutAssignments.FirstOrDefault(a => a.Id == int.Parse(id));
            if (assignment == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return assignment;
        }

        private JObject AssignmentJson(BcmRolloutAssignment assignment)
        {
            BcmRolloutConfiguration configuration = this.State.RolloutConfigurations.FirstOrDefault(c => c.Id == assignment.RolloutId);
            return new JObject
            {
                ["id"] = assignment.Id,
                ["rolloutId"] = assignment.RolloutId,
                ["rolloutName"] = configuration?.Name ?? string.Empty,
                ["status"] = assignment.Status,
                ["scheduleId"] = assignment.ScheduleId.ToString(),
                ["lastStatusUpdate"] = FormatDate(assignment.LastStatusUpdate),
                ["createTime"] = FormatDate(assignment.CreateTime)
            };
        }

        private static JObject FolderJson(BcmRolloutFolder folder)
        {
            return new JObject { ["id"] = folder.Id, ["name"] = folder.Name, ["notes"] = folder.Notes };
        }

        private static JObject ConfigurationJson(BcmRolloutConfiguration configuration)
        {
            var answer = new JObject { ["id"] = configuration.Id };
            foreach (JProperty property in configuration.Attributes.Properties())
            {
                answer[property.Name] = property.Value.DeepClone();
            }
            return answer;
        }

        private static string StatusOf(BcmRequest request)
        {
            string status = (string)request.JsonObject["status"];
            if (!BcmState.StatusNames.Contains(status))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            return status;
        }

        #endregion

        #region Schedules

        private JToken GetSchedule(BcmRequest request, Match match)
        {
            BcmSchedule schedule = this.Schedule(match.Groups[1].Value);
            return new JObject
            {
                ["schedule"] = new JObject
                {
                    ["id"] = schedule.Id,
                    ["name"] = schedule.Name,
                    ["validity"] = schedule.Validity.DeepClone(),
                    ["frequency"] = schedule.Frequency.DeepClone()
                }
            };
        }

        private JToken SaveSchedule(BcmRequest request, Match match)
        {
            BcmSchedule schedule = this.Schedule(match.Groups[1].Value);
            JObject body = request.JsonObject;
            var validity = body["validity"] as JObject;
            var frequency = body["frequency"] as JObject;
            if (validity == null || frequency == null || validity["execution"] == null)
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            schedule.Name = (string)body["name"] ?? schedule.Name;
            schedule.Validity = validity;
            schedule.Frequency = frequency;
            return new JObject { ["errorCode"] = 0 };
        }

        private BcmSchedule Schedule(string id)
        {
            BcmSchedule schedule = this.State.FindSchedule(int.Parse(id));
            if (schedule == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return schedule;
        }

        #endregion

        #region Discovery

        private JToken GetScans(BcmRequest request, Match match)
        {
            BcmDevice scanner = this.Device(match);
            var scans = this.State.Scans.Where(s => s.ScannerId == scanner.Id).OrderBy(s => s.UpdateDate).ThenBy(s => s.Id).ToList();
            if (request.Query.TryGetValue("asc", out var asc) && asc == "false")
            {
                scans.Reverse();
            }
            var list = Page(scans, request).Select(s => new JObject
            {
                ["id"] = s.Id,
                ["name"] = s.Name,
                ["notes"] = s.Notes,
                ["createDate"] = FormatDate(s.CreateDate),
                ["updateDate"] = FormatDate(s.UpdateDate)
            });
            return new JObject { ["scans"] = new JArray(list), ["total"] = scans.Count };
        }

        private JToken AddScan(BcmRequest request, Match match)
        {
            BcmDevice scanner = this.Device(match);
            if (!scanner.Roles.Contains(BcmState.ScannerRole))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            JObject body = request.JsonObject;
            string name = (string)body["name"];
            if (string.IsNullOrEmpty(name))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            DateTime now = DateTime.UtcNow;
            var scan = new BcmScan
            {
                Id = this.State.NewId(),
                ScannerId = scanner.Id,
                Name = name,
                Notes = (string)body["notes"],
                CreateDate = now,
                UpdateDate = now,
                AssignmentId = this.State.NewId(),
                ScheduleId = this.State.NewSchedule(name + " Schedule").Id,
                Status = "_STATUS_ASSIGNPAUSED_",
                LastStatusUpdate = now
            };
            this.State.Scans.Add(scan);
            return new JObject { ["scan"] = new JObject { ["id"] = scan.Id, ["scheduleId"] = scan.ScheduleId } };
        }

        private JToken GetScanAssignment(BcmRequest request, Match match)
        {
            // A scan this server does not hold has no assignment to show: 404.
            BcmScan scan = this.State.FindScan(int.Parse(match.Groups[1].Value));
            if (scan == null)
            {
                throw new BcmMissingException();
            }
            return new JObject
            {
                ["scannerId"] = scan.ScannerId,
                ["scannerName"] = this.State.FindDevice(scan.ScannerId)?.Name,
                ["assignmentId"] = scan.AssignmentId,
                ["scheduleId"] = scan.ScheduleId,
                ["status"] = scan.Status,
                ["lastStatusUpdate"] = FormatDate(scan.LastStatusUpdate),
                ["errorCode"] = 0
            };
        }

        private JToken SetScanStatus(BcmRequest request, Match match)
        {
            int assignmentId = int.Parse(match.Groups[1].Value);
            BcmScan scan = this.State.Scans.FirstOrDefault(s => s.AssignmentId == assignmentId);
            if (scan == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            scan.Status = StatusOf(request);
            scan.LastStatusUpdate = DateTime.UtcNow;
            scan.UpdateDate = scan.LastStatusUpdate;
            return new JObject { ["errorCode"] = 0 };
        }

        private JToken GetScanConfiguration(BcmRequest request, Match match)
        {
            BcmScan scan = this.Scan(match.Groups[1].Value);
            BcmScanConfiguration configuration = this.State.ScanConfigurations.FirstOrDefault(c => c.Id == scan.ConfigurationId);
            if (configuration == null)
            {
                // No configuration is assigned yet.
                return new JObject { ["total"] = 0 };
            }
            return new JObject
            {
                ["configuration"] = new JObject
                {
                    ["id"] = configuration.Id,
                    ["assignmentId"] = scan.AssignmentId,
                    ["name"] = configuration.Name
                }
            };
        }

        private JToken AddScanConfiguration(BcmRequest request, Match match)
        {
            JObject body = request.JsonObject;
            string name = (string)body["name"];
            if (string.IsNullOrEmpty(name))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            var configuration = new BcmScanConfiguration { Id = this.State.NewId(), Name = name, Notes = (string)body["notes"] };
            foreach (string protocol in BcmState.DefaultProtocols)
            {
                configuration.Protocols.Add(new BcmProtocol { AssignId = this.State.NewId(), Name = protocol });
            }
            this.State.ScanConfigurations.Add(configuration);
            return new JObject { ["configuration"] = new JObject { ["id"] = configuration.Id } };
        }

        private JToken AssignScanConfiguration(BcmRequest request, Match match)
        {
            BcmScan scan = this.Scan(match.Groups[1].Value);
            BcmScanConfiguration configuration = this.ScanConfiguration(match.Groups[2].Value);
            scan.ConfigurationId = configuration.Id;
            scan.UpdateDate = DateTime.UtcNow;
            return new JObject();
        }

        private JToken GetProtocols(BcmRequest request, Match match)
        {
            BcmScanConfiguration configuration = this.ScanConfiguration(match.Groups[1].Value);
            var list = configuration.Protocols.Select(p => new JObject
            {
                ["AssignId"] = p.AssignId,
                ["IsActive"] = p.IsActive,
                ["EnumValue"] = p.Name,
                // "login:Base64(password);" for every credential with a login.
                ["AdminLogin"] = string.Concat(p.Credentials.Where(c => !string.IsNullOrEmpty(c.Login)).Select(c =>
                    c.Login + ":" + Convert.ToBase64String(Encoding.UTF8.GetBytes(c.Password ?? string.Empty)) + ";"))
            }).ToList();
            return new JObject { ["Values"] = new JArray(list), ["Total"] = list.Count };
        }

        private JToken SaveProtocol(BcmRequest request, Match match)
        {
            BcmScanConfiguration configuration = this.ScanConfiguration(match.Groups[1].Value);
            int assignId = int.Parse(match.Groups[2].Value);
            BcmProtocol protocol = configuration.Protocols.FirstOrDefault(p => p.AssignId == assignId);
            if (protocol == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            JObject body = request.JsonObject;
            protocol.IsActive = (bool?)body["activated"] ?? false;
            protocol.Credentials.Clear();
            if (body["credentials"] is JArray credentials)
            {
                foreach (JToken credential in credentials)
                {
                    protocol.Credentials.Add(new BcmCredential
                    {
                        Community = (string)credential["community"],
                        Login = (string)credential["login"],
                        Password = (string)credential["password"]
                    });
                }
            }
            return new JObject();
        }

        private JToken AddTargetList(BcmRequest request, Match match)
        {
            JObject body = request.JsonObject;
            string name = (string)body["name"];
            if (string.IsNullOrEmpty(name))
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            var list = new BcmTargetList { Id = this.State.NewId(), Name = name, Notes = (string)body["notes"] };
            if (body["targetMembers"] is JArray members)
            {
                foreach (JToken member in members)
                {
                    list.Members.Add(new BcmTargetMember
                    {
                        AssignId = this.State.NewId(),
                        Member = (string)member["members"],
                        Excluded = (string)member["excluded"]
                    });
                }
            }
            this.State.TargetLists.Add(list);
            return new JObject
            {
                ["targetlist"] = new JObject { ["id"] = list.Id },
                ["members"] = new JArray(list.Members.Select(MemberJson))
            };
        }

        private JToken GetScanTargetLists(BcmRequest request, Match match)
        {
            BcmScan scan = this.Scan(match.Groups[1].Value);
            var lists = scan.TargetListIds.Select(id => this.State.TargetLists.FirstOrDefault(t => t.Id == id))
                .Where(t => t != null)
                .Select(t => new JObject { ["id"] = t.Id, ["assignmentId"] = scan.AssignmentId, ["name"] = t.Name })
                .ToList();
            return new JObject { ["targetlists"] = new JArray(lists), ["total"] = lists.Count };
        }

        private JToken AssignTargetList(BcmRequest request, Match match)
        {
            BcmScan scan = this.Scan(match.Groups[1].Value);
            BcmTargetList list = this.TargetList(match.Groups[2].Value);
            if (!scan.TargetListIds.Contains(list.Id))
            {
                scan.TargetListIds.Add(list.Id);
                scan.UpdateDate = DateTime.UtcNow;
            }
            return new JObject();
        }

        private JToken GetTargetMembers(BcmRequest request, Match match)
        {
            BcmTargetList list = this.TargetList(match.Groups[1].Value);
            var members = list.Members.OrderBy(m => m.Member, StringComparer.OrdinalIgnoreCase).ToList();
            if (request.Query.TryGetValue("asc", out var asc) && asc == "false")
            {
                members.Reverse();
            }
            var values = Page(members, request).Select(m => new JObject
            {
                ["AssignId"] = m.AssignId,
                ["ObjectName"] = m.Member,
                ["ExcludedMember"] = m.Excluded,
                // A member naming a device group is a group.
                ["IsGroup"] = this.State.DeviceGroups.Any(g => string.Equals(g.Name, m.Member, StringComparison.OrdinalIgnoreCase))
            });
            return new JObject { ["Values"] = new JArray(values), ["Total"] = members.Count };
        }

        private JToken SaveTargetMembers(BcmRequest request, Match match)
        {
            BcmTargetList list = this.TargetList(match.Groups[1].Value);
            var assignIds = request.JsonObject["assignIds"] as JArray;
            if (assignIds == null)
            {
                throw new BcmFaultException(BcmErrors.InvalidRequest);
            }
            foreach (JToken item in assignIds)
            {
                int assignId = (int?)item["assignId"] ?? 0;
                JToken target = item["targetMembers"];
                BcmTargetMember member;
                if (assignId == 0)
                {
                    member = new BcmTargetMember { AssignId = this.State.NewId() };
                    list.Members.Add(member);
                }
                else
                {
                    member = list.Members.FirstOrDefault(m => m.AssignId == assignId);
                    if (member == null)
                    {
                        throw new BcmFaultException(BcmErrors.NotFound);
                    }
                }
                member.Member = (string)target?["members"];
                member.Excluded = (string)target?["excluded"];
            }
            return new JObject { ["members"] = new JArray(list.Members.Select(MemberJson)) };
        }

        private JToken DeleteTargetMember(BcmRequest request, Match match)
        {
            BcmTargetList list = this.TargetList(match.Groups[1].Value);
            int assignId = int.Parse(match.Groups[2].Value);
            if (list.Members.RemoveAll(m => m.AssignId == assignId) == 0)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return new JObject();
        }

        private BcmScan Scan(string id)
        {
            BcmScan scan = this.State.FindScan(int.Parse(id));
            if (scan == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return scan;
        }

        private BcmScanConfiguration ScanConfiguration(string id)
        {
            BcmScanConfiguration configuration = this.State.ScanConfigurations.FirstOrDefault(c => c.Id == int.Parse(id));
            if (configuration == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return configuration;
        }

        private BcmTargetList TargetList(string id)
        {
            BcmTargetList list = this.State.TargetLists.FirstOrDefault(t => t.Id == int.Parse(id));
            if (list == null)
            {
                throw new BcmFaultException(BcmErrors.NotFound);
            }
            return list;
        }

        private static JObject MemberJson(BcmTargetMember member)
        {
            return new JObject
            {
                ["assignId"] = member.AssignId,
                ["targetMembers"] = new JObject { ["members"] = member.Member, ["excluded"] = member.Excluded }
            };
        }

        #endregion

        /// <summary>
        /// Takes the "offset" and "count" query values; a count of 0 or none means all.
        /// </summary>
        private static IEnumerable<T> Page<T>(IEnumerable<T> items, BcmRequest request)
        {
            int offset = Math.Max(0, request.QueryInt("offset", 0));
            int count = request.QueryInt("count", 0);
            IEnumerable<T> page = items.Skip(offset);
            return count > 0 ? page.Take(count) : page;
        }

        /// <summary>
        /// One endpoint: a method and a path pattern (matched whole).
        /// </summary>
        private sealed class Route
        {
            public Route(string method, string pattern, Handler handler)
            {
                this.Method = method;
                this.Pattern = new Regex("^" + pattern + "$", RegexOptions.CultureInvariant);
                this.Handler = handler;
            }

            public string Method { get; }

            public Regex Pattern { get; }

            public Handler Handler { get; }
        }
    }
}
