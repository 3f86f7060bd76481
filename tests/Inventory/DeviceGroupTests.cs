/*
 * Checks DeviceGroup against the stub BCM server: finding the product's top group, the parent
 * rollout groups for each OS, the audited auto-install groups, and adding a device to a rollout
 * group either by OS type or by group object. It then breaks the group tree step by step to show
 * that a missing group, an unexpected extra group, an empty tree or a refused listing each come
 * back as an error code and not a null result.
 */
using System.Linq;
using TrackIt.Core.BLL.Administration.Inventory;
using TrackIt.Core.BLL.Administration.Inventory.AgentRollout;
using TrackIt.Stubs.Bcm;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Inventory
{
    public class DeviceGroupTests
    {
        [Fact]
        public void GroupTreeAndDeviceAssignment()
        {
            using (var server = BcmSetup.Start())
            {
                var groups = new DeviceGroup(BcmSetup.Discovery(server));
                Assert.Equal(BcmSetup.ProductGroup, groups.GetTrackItOfferGroup().Result.name);
                Assert.Equal("LINUX_32,LINUX_64,MAC,WINDOWS", string.Join(",", groups.GetParentLevelRolloutGroupsUnderTrackItFolder().Result.Select(p => p.Key)));
                Assert.Equal("All Mac Devices", groups.GetParentLevelRolloutGroupsUnderTrackItFolder(AgentRolloutType.MAC).Result.Single().Value.name);
                var audited = groups.GetAllAutoInstallRolloutGroup().Result;
                Assert.Equal("Audited Linux 64-bit Devices", audited.Single(p => p.Key == AgentRolloutType.LINUX_64).Value.name);
                var mac = groups.GetOSSpecificAutoInstallRolloutGroup(AgentRolloutType.MAC).Result;
                Assert.Equal("Audited macOS Devices", mac.name);

                var device = server.State.AddDevice("PC-17", BcmState.UnconnectedTopology);
                // Both overloads add membership: the first looks the group up by OS type and the
                // second uses the group object found above.
                Assert.Null(groups.AssignAssetToInstallRolloutDeviceGroup(device.Id, AgentRolloutType.WINDOWS).ErrorMsg);
                Assert.Null(groups.AssignAssetToInstallRolloutDeviceGroup(device.Id, mac).ErrorMsg);
                Assert.Equal(new[] { "Audited Windows Devices", "Audited macOS Devices" },
                    server.State.DeviceGroups.Where(g => g.Members.Contains(device.Id)).Select(g => g.Name));

                // A group missing from the tree is the code's configuration error.
                server.State.DeviceGroups.RemoveAll(g => g.Name == "All Mac Devices");
                var missing = groups.GetOSSpecificAutoInstallRolloutGroup(AgentRolloutType.MAC);
                Assert.Equal(-1, missing.errorCode);
                Assert.StartsWith("Incorrect configuration settings.", missing.ErrorMsg);
                Assert.Equal(-1, groups.AssignAssetToInstallRolloutDeviceGroup(device.Id, AgentRolloutType.MAC).errorCode);
                Assert.Null(groups.GetParentLevelRolloutGroupsUnderTrackItFolder(AgentRolloutType.MAC).Result.Single().Value);
                // An extra child under the product group makes the all-groups lookup fail with -1.
                server.State.AddDeviceGroup("Printers", server.State.DeviceGroups.Single(g => g.Name == BcmSetup.ProductGroup).Id);
                Assert.Equal(-1, groups.GetAllAutoInstallRolloutGroup().errorCode);

                // No groups at all, or a refused listing, is an error, not a null response.
                server.State.DeviceGroups.Clear();
                Assert.Equal(-1, groups.GetOSSpecificAutoInstallRolloutGroup(AgentRolloutType.MAC).errorCode);
                // A server fault on the group listing passes through as its own code and is not
                // replaced by -1.
                server.State.Faults["^GET group/subgroups"] = BcmErrors.AccessDenied;
                Assert.Equal(BcmErrors.AccessDenied, groups.GetParentLevelRolloutGroupsUnderTrackItFolder().errorCode);
            }
        }
    }
}
