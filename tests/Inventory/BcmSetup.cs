using TrackIt.Core.BLL.Administration.Inventory;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Stubs.Bcm;

namespace TrackIt.Core.BLL.Tests.Inventory
{
    /// <summary>
    /// The client-management stand-in with what the product imports into it: a rollout server,
    /// the product's rollout folder with its four agent rollouts, and the product's device group
    /// tree ("All ..." groups, each with its "Audited ..." group), named as the code names them.
    /// </summary>
    internal static class BcmSetup
    {
        /// <summary>
        /// The product's rollout folder and offer group, as the code names them.
        /// </summary>
        public static readonly string ProductGroup = (string)typeof(DeviceGroup)
            .GetField("TRACKIT_OFFER_GROUP", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

        public static readonly string[] Rollouts = { "Windows Agent Rollout", "Linux_32 Agent Rollout", "Linux_64 Agent Rollout", "MAC Agent Rollout" };

        public static readonly string[,] Groups =
        {
            { "All Windows Devices", "Audited Windows Devices" }, { "All Linux 32-Bit Devices", "Audited Linux 32-bit Devices" },
            { "All Linux 64-Bit Devices", "Audited Linux 64-bit Devices" }, { "All Mac Devices", "Audited macOS Devices" }
        };

        public static BcmServer Start(bool seeded = true)
        {
            var server = new BcmServer("admin", "secret");
            server.Start();
            if (seeded)
            {
                server.State.AddScanner("SCN1");
                var folder = server.State.AddRolloutFolder(ProductGroup);
                foreach (var name in Rollouts)
                    server.State.AddRolloutConfiguration(folder.Id, name);
                var root = server.State.AddDeviceGroup(ProductGroup);
                for (var i = 0; i < Groups.GetLength(0); i++)
                    server.State.AddDeviceGroup(Groups[i, 1], server.State.AddDeviceGroup(Groups[i, 0], root.Id).Id);
            }
            return server;
        }

        /// <summary>
        /// The connection a caller builds from the inventory settings.
        /// </summary>
        public static DiscoveryBase Discovery(BcmServer server, string password = "secret")
        {
            return new DiscoveryBase(new WebAPIConfiguration
            {
                URL = server.Host, Port = server.Port.ToString(), SSLRequired = false, UserName = "admin", Password = password
            }, "English");
        }
    }
}
