/*
 * Tests the agent rollout classes against a stub rollout server and a test database. The classes
 * cover operating-system to rollout-type mapping, rollout accounts, linking credentials to
 * rollouts, the auto-rollout property and the device groups assigned to each rollout. Each test
 * opens a TestDatabase and a stub server from BcmSetup, builds a discovery connection to that
 * server, and hands it with a login context to the class under test. The assertions then read the
 * stub's in-memory State and its recorded Requests to see what the code sent. Within a test the
 * steps depend on order: device groups, for example, are refused until an account exists.
 */
using System.Linq;
using TrackIt.Core.BLL.Administration.Inventory;
using TrackIt.Core.BLL.Administration.Inventory.AgentRollout;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Stubs.Bcm;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Inventory
{
    public class AgentRolloutTests
    {
        /// <summary>
        /// Finds the rollout configuration with the given name, then the one assignment whose
        /// RolloutId points to it. Single throws when no assignment or more than one matches, so a
        /// rollout that was never set up, or was set up twice, fails the test here.
        /// </summary>
        private static BcmRolloutAssignment Assignment(BcmServer server, string rollout)
        {
            return server.State.RolloutAssignments.Single(a => server.State.RolloutConfigurations.Single(c => c.Id == a.RolloutId).Name == rollout);
        }

        [Fact]
        public void RolloutTypesOfOperatingSystems()
        {
            // Operating-system text maps to rollout types. A text that names Mac and also contains
            // "Linux" yields only MAC. Linux text yields both Linux types, 32-bit first.
            Assert.Equal("WINDOWS", string.Join(",", AgentRollout.GetRolloutType("Microsoft Windows 10 Pro")));
            Assert.Equal("MAC", string.Join(",", AgentRollout.GetRolloutType("macOS 14 (Darwin, Linux-like)")));
            Assert.Equal("LINUX_32,LINUX_64", string.Join(",", AgentRollout.GetRolloutType("Ubuntu Linux 22.04")));
            // The bare "Windows 10" text gives no type, and neither does null, so the Windows
            // match needs more than the word Windows.
            Assert.Empty(AgentRollout.GetRolloutType("Windows 10"));
            Assert.Empty(AgentRollout.GetRolloutType(null));
            Assert.Equal("MAC Agent Rollout", AgentRollout.GetRolloutName(AgentRolloutType.MAC));
            Assert.Equal("All Linux 64-Bit Devices", AgentRollout.GetParentDynamicDeviceGroup(AgentRolloutType.LINUX_64));
        }

        [Fact]
        public void AccountsOfTheRollouts()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start())
            {
                // The same discovery connection is shared by the account class and the rollout
                // class, so both see one server state.
                var discovery = BcmSetup.Discovery(server);
                using (var accounts = new DiscoveryAndAgentRolloutAccount(discovery, db.Login()))
                using (var rollout = new AgentRollout(discovery, db.Login()))
                {
                    var asset = new Asset { IPAddress = "127.0.0.5", OSVersion = "Microsoft Windows 11", AssetType = "Workstation" };
                    // With no account, the list comes back as null rather than empty, and no asset
                    // can take an agent.
                    Assert.Null(accounts.GetAccounts());
                    Assert.False(rollout.CanRolloutAgentOnAsset(asset));

                    // Success is reported by a null ErrorMsg. The domain\login text is split at
                    // the backslash into the stub's Domain and Login fields.
                    Assert.Null(accounts.AddNewAccount(new DiscoveryAndAgentRolloutAccountAttr { Name = "Corp", Login = "CORP\\jo", Password = "pw" }).ErrorMsg);
                    var stored = server.State.Accounts.Single();
                    Assert.Equal(new[] { "CORP", "jo", "pw" }, new[] { stored.Domain, stored.Login, stored.Password });
                    // Each rollout is set up on the rollout server with the account and its "Audited" group.
                    foreach (var name in BcmSetup.Rollouts)
                    {
                        // Adding the first account also configures every rollout in
                        // BcmSetup.Rollouts: one link to the new account, one automatic group, and
                        // the status left waiting for assignment.
                        var assignment = Assignment(server, name);
                        Assert.Equal(stored.Id, assignment.RolloutAccounts.Single().AccountId);
                        Assert.True(assignment.Groups.Single().Automatic);
                        Assert.Equal("_STATUS_ASSIGNWAITING_", assignment.Status);
                    }

                    var listed = accounts.GetAccounts().Single();
                    Assert.Equal("CORP\\jo", listed.Login);
                    // Listing blanks the password, so a listed account sent back unchanged carries
                    // an empty password.
                    Assert.Equal("", listed.Password);
                    // Once an account exists, a Windows 11 workstation can take the agent. The
                    // same asset typed as a printer cannot.
                    Assert.True(rollout.CanRolloutAgentOnAsset(asset));
                    asset.AssetType = "Printer";
                    Assert.False(rollout.CanRolloutAgentOnAsset(asset));

                    // An empty password keeps the stored one.
                    listed.Name = "Corp admin";
                    Assert.Null(accounts.EditAccount(listed).ErrorMsg);
                    Assert.Equal("Corp admin", stored.Name);
                    Assert.Equal("pw", stored.Password);
                    listed.Password = "new";
                    accounts.EditAccount(listed);
                    Assert.Equal("new", stored.Password);

                    // Deleting removes the account on the server. The test pins the number of
                    // DELETE requests on account paths at four.
                    Assert.Null(accounts.DeleteAccount(listed).ErrorMsg);
                    Assert.Empty(server.State.Accounts);
                    Assert.Equal(4, server.Requests.Count(r => r.Method == "DELETE" && r.Path.Contains("/account/")));
                }
            }
        }

        [Fact]
        public void AccountErrors()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start())
            using (var accounts = new DiscoveryAndAgentRolloutAccount(BcmSetup.Discovery(server), db.Login()))
            {
                // Seeds two accounts straight into the stub, bypassing the class, with a null
                // domain.
                server.State.AddAccount("Taken", null, "x", "y");
                var mine = server.State.AddAccount("Mine", null, "me", "pw");
                // The duplicate check ignores case: "taken" collides with "Taken".
                var duplicate = accounts.AddNewAccount(new DiscoveryAndAgentRolloutAccountAttr { Name = "taken", Login = "jo", Password = "pw" });
                Assert.Equal(InventoryErrorCode.BCMAccountDuplicateName, duplicate.errorCode);
                Assert.Equal("An account with this name already exists.", duplicate.ErrorMsg);
                // An over-long domain part is refused with its own message.
                var longDomain = accounts.AddNewAccount(new DiscoveryAndAgentRolloutAccountAttr { Name = "Other", Login = "A-VERY-LONG-DOMAIN\\jo", Password = "pw" });
                Assert.Equal("The domain name of the account is too long.", longDomain.ErrorMsg);
                // Renaming onto an existing name is refused, and the stub's record keeps its old
                // name.
                var renamed = accounts.EditAccount(new DiscoveryAndAgentRolloutAccountAttr { AccountCredentialId = mine.Id, Name = "Taken", Login = "me", Password = "pw" });
                Assert.Equal("An account with this name already exists.", renamed.ErrorMsg);
                Assert.Equal("Mine", mine.Name);

                // Without the product's rollout folder nothing is added.
                server.State.RolloutFolders.Single().Name = "Other";
                // With the rollout folder renamed, AddNewAccount throws instead of returning an
                // error. Assert.Same means error codes are compared as shared instances. The
                // account count stays at two, so the folder check runs before any account is
                // created.
                var error = Assert.Throws<InventoryException>(() => accounts.AddNewAccount(new DiscoveryAndAgentRolloutAccountAttr { Name = "New", Login = "jo", Password = "pw" }));
                Assert.Same(InventoryErrorCode.IncorrectBCMConfigurationImport, error.ErrorCode);
                Assert.Equal(2, server.State.Accounts.Count);
                server.State.RolloutFolders.Clear();
                Assert.Throws<InventoryException>(() => accounts.AddNewAccount(new DiscoveryAndAgentRolloutAccountAttr { Name = "New", Login = "jo", Password = "pw" }));
                Assert.Equal(2, server.State.Accounts.Count);
            }
        }

        [Fact]
        public void CredentialsLinkedAndUnlinked()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start())
            using (var rollout = new AgentRollout(BcmSetup.Discovery(server), db.Login()))
            {
                var account = server.State.AddAccount("Corp", "CORP", "jo", "pw");
                var attr = new AccountAttr { accountCredentialId = account.Id };
                // Unlinking from a rollout that has no assignment yet reports -1.
                Assert.Equal(-1, rollout.DeleteAccountCredentialsFromRollout(attr, AgentRolloutType.MAC).errorCode);

                // Linking for one type creates only that rollout's assignment. Calling with no
                // type then links every rollout.
                Assert.Equal(0, rollout.SetAccountCredentialsToRollout(account.Id, AgentRolloutType.LINUX_64).errorCode);
                Assert.Equal(account.Id, Assignment(server, "Linux_64 Agent Rollout").RolloutAccounts.Single().AccountId);
                Assert.Single(server.State.RolloutAssignments);
                rollout.SetAccountCredentialsToRollout(account.Id);
                Assert.All(server.State.RolloutAssignments, a => Assert.Equal(account.Id, a.RolloutAccounts.Single().AccountId));

                // Unlinking for one type touches only that rollout; MAC still holds the account.
                Assert.Equal(0, rollout.DeleteAccountCredentialsFromRollout(attr, AgentRolloutType.WINDOWS).errorCode);
                Assert.Empty(Assignment(server, "Windows Agent Rollout").RolloutAccounts);
                Assert.Single(Assignment(server, "MAC Agent Rollout").RolloutAccounts);
                // A rollout that no longer holds the account is passed over.
                Assert.Equal(0, rollout.DeleteAccountCredentialsFromRollout(attr).errorCode);
                Assert.All(server.State.RolloutAssignments, a => Assert.Empty(a.RolloutAccounts));
            }
        }

        [Fact]
        public void AutoRolloutSetting()
        {
            using (var db = new TestDatabase())
            using (var rollout = new AgentRollout(db.Login()))
            {
                Assert.False(rollout.GetAutoRolloutOnDiscoveredDeviceSetting());
                rollout.SaveAutoRolloutOnDiscoveredDeviceSetting(true);
                Assert.True(rollout.GetAutoRolloutOnDiscoveredDeviceSetting());
                // The setting is written to NAMSYSPROPERTIES as the text "True". A fresh instance
                // reads it back from there rather than from a cached value.
                Assert.Equal("True", db.Scalar("SELECT VALUE FROM NAMSYSPROPERTIES WHERE NAME = 'InstallAgentsOnDiscoveredDevices'"));
                using (var other = new AgentRollout(db.Login()))
                    Assert.True(other.GetAutoRolloutOnDiscoveredDeviceSetting());
            }
        }

        [Fact]
        public void AllDeviceGroupsOnTheRollouts()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start())
            using (var rollout = new AgentRollout(BcmSetup.Discovery(server), db.Login()))
            {
                // Without a rollout account, adding and removing the all-devices groups both
                // report -1, and adding explains why.
                var refused = rollout.AddAllDeviceGroupToRolloutConfigurations();
                Assert.Equal(-1, refused.errorCode);
                Assert.Equal("No agent rollout account is configured. Add an account in the inventory configuration first.", refused.ErrorMsg);
                Assert.Equal(-1, rollout.RemoveAllDeviceGroupToRolloutConfigurations().errorCode);

                rollout.SetAccountCredentialsToRollout(server.State.AddAccount("Corp", "CORP", "jo", "pw").Id);
                Assert.Null(rollout.AddAllDeviceGroupToRolloutConfigurations().ErrorMsg);
                for (var i = 0; i < BcmSetup.Rollouts.Length; i++)
                {
                    var assignment = Assignment(server, BcmSetup.Rollouts[i]);
                    var names = assignment.Groups.Select(g => server.State.DeviceGroups.Single(d => d.Id == g.GroupId).Name);
                    // Each rollout then holds two groups, in the order column 1 then column 0 of
                    // BcmSetup.Groups, and waits for reassignment.
                    Assert.Equal(new[] { BcmSetup.Groups[i, 1], BcmSetup.Groups[i, 0] }, names);
                    Assert.Equal("_STATUS_REASSIGNWAITING_", assignment.Status);
                }

                // A group already assigned is not assigned again.
                var puts = server.Requests.Count(r => r.Method == "PUT");
                Assert.Null(rollout.AddAllDeviceGroupToRolloutConfigurations(AgentRolloutType.MAC).ErrorMsg);
                Assert.Equal(puts, server.Requests.Count(r => r.Method == "PUT"));

                // Removing leaves one group on the rollout, both for a single type and for all
                // rollouts.
                Assert.Null(rollout.RemoveAllDeviceGroupToRolloutConfigurations(AgentRolloutType.WINDOWS).ErrorMsg);
                Assert.Single(Assignment(server, "Windows Agent Rollout").Groups);
                Assert.Null(rollout.RemoveAllDeviceGroupToRolloutConfigurations().ErrorMsg);
                Assert.All(server.State.RolloutAssignments, a => Assert.Single(a.Groups));
            }
        }
    }
}
