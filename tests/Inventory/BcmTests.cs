/*
 * Calls DiscoveryBase.SendWebRequest against the stub BCM server and checks what comes back: group
 * and scan listings, the handling of UTC dates, server faults in the caller's language, a refused
 * login, missing settings and a stopped server. Each listing call passes a
 * DynamicChangePropertyName resolver with the listing's name, and the items are then read from
 * Result.Values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TrackIt.Core.BLL.Administration.Inventory;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Stubs.Bcm;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Inventory
{
    public class BcmTests
    {
        [Fact]
        public void CallsAndTheirErrors()
        {
            using (var server = BcmSetup.Start())
            {
                var discovery = BcmSetup.Discovery(server);
                var groups = discovery.SendWebRequest<Result<List<DeviceGroupAttr>>>("group/subgroups?count=100", WebRequestType.GET, "",
                    new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("groups") });
                Assert.Equal(BcmSetup.ProductGroup, groups.Result.Values.Single().name);
                Assert.Null(groups.ErrorMsg);
                Assert.NotNull(discovery.SendWebRequest<JObject>("objects?class=_DB_OBJECTTYPCLASS_BASIC_").Result);

                // Dates come as UTC text; the epoch stands for never.
                var scanner = server.State.Devices.Single().Id;
                server.State.Scans.Add(new BcmScan { Id = server.State.NewId(), ScannerId = scanner, CreateDate = new DateTime(2024, 3, 1, 8, 30, 0) });
                var scan = discovery.SendWebRequest<Result<List<AttrsResult>>>($"discovery/device/{scanner}/scans", WebRequestType.GET, "",
                    new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("scans") }).Result.Values.Single();
                // The scan is created at 8:30 and compared after conversion to UTC, so createDate
                // comes back as the same moment in UTC.
                Assert.Equal(new DateTime(2024, 3, 1, 8, 30, 0, DateTimeKind.Utc), scan.createDate.ToUniversalTime());
                // The scan has no update date, so it comes back as 1 January 1970.
                Assert.Equal(new DateTime(1970, 1, 1), scan.updateDate);

                // A fault comes back as the server's text in the caller's language.
                server.State.SetErrorText(16402, "Objeto no encontrado.", "Espanol");
                var fault = new DiscoveryBase(discovery.APIConfiguration, "Spanish")
                    .SendWebRequest<Result<OperationResult>>("group/subgroup/999/device/1", WebRequestType.PUT);
                Assert.Null(fault.Result);
                Assert.Equal(16402, fault.errorCode);
                Assert.Equal("Objeto no encontrado.", fault.ErrorMsg);

                // A refused login gives nothing back; missing settings send nothing.
                var refused = BcmSetup.Discovery(server, "wrong").SendWebRequest<JObject>("objects");
                Assert.True(refused.Result == null && refused.ErrorMsg == null && refused.errorCode == 0);
                var sent = server.Requests.Count;
                // Without credentials no request goes out: the message is returned and the
                // server's request count does not change.
                var unset = new DiscoveryBase(new WebAPIConfiguration { URL = server.Host, Port = server.Port.ToString() }, "English").SendWebRequest<JObject>("objects");
                Assert.StartsWith("The inventory settings are not configured", unset.ErrorMsg);
                Assert.Equal(sent, server.Requests.Count);

                server.Stop();
                // Once the server is down, the failure is thrown and not returned as an error
                // result.
                Assert.ThrowsAny<Exception>(() => discovery.SendWebRequest<JObject>("objects"));
            }
        }
    }
}
