/*
 * Builds a new database file from the schema script, opens an application context for the ADMIN
 * login, then runs data access, the department listing, dashboard state and an inventory import in
 * turn, printing what each returns. The one context carries the connection and the current user
 * and group into every job object, and each job is disposed before the next starts. The BCM server
 * must be started and given its device-type enum members before the discovery import reads them.
 */
using System;
using System.IO;
using TrackIt.Core.BLL.Administration.Inventory;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.BLL.Administration.Inventory.ImportInventory;
using TrackIt.Core.BLL.Application;
using TrackIt.Core.BLL.DashboardState;
using TrackIt.Core.DAL.BOM.Application;
using TrackIt.Core.DAL.BOM.Dashboard;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Stubs.Bcm;
using TrackIt.Stubs.SqlServer;

namespace TrackIt.Example
{
    /// <summary>
    /// Builds a fresh database from db/schema.sql through the SQL Server stand-in, logs in as a
    /// caller would and prints what the jobs give back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Deleting first makes every run start from the schema alone; File.Delete does not
            // throw when the file is absent.
            var path = Path.Combine(Path.GetTempPath(), "trackit-example.db");
            File.Delete(path);
            SqlServerDatabase.Create(path, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", "schema.sql")));

            // Provider names the client factory by its assembly-qualified type name, and
            // DataSource points at the file just created.
            var connection = new MerlinConnection
            {
                DSN = "TRACKIT", DataSource = path, Catalog = "TRACKIT", SysUsername = "sa", SysPassword = "sa",
                Provider = "TrackIt.Stubs.SqlServer.SqlServerClientFactory, TrackIt.Stubs"
            };
            var context = new ApplicationContext(connection, "ADMIN");
            Console.WriteLine("Logged in as {0} in group {1}", context.CurrentUser.name, context.CurrentGroup.name);

            using (var data = new DataAccess(context))
            {
                data.PersistObject(new Department { Name = "Service Desk" });
                data.PersistObject(new Department { Name = "Finance" });
                // This department is stored with Deleted set, so the listing below shows how
                // GetDepartments(null) treats a disabled row.
                data.PersistObject(new Department { Name = "Closed office", Deleted = true });
            }

            using (var application = new Application(context))
            {
                Console.WriteLine("Departments:");
                foreach (var department in application.GetDepartments(null))
                    Console.WriteLine("  {0} {1}", department.Id, department.Name);
            }

            using (var dashboards = new DashboardState(context))
            {
                // The default dashboard is read before any state has been saved for this user and
                // group.
                Console.WriteLine("Default dashboard: {0}", dashboards.GetDefaultDashboardState().State);
                // The state is keyed by the current user's and group's sequences, and the same
                // pair reads it back two lines down.
                dashboards.PersistDashboardState(new Dashboard
                {
                    UserSequence = context.CurrentUser.Sequence, GroupSequence = context.CurrentGroup.Sequence, State = "{\"widgets\":[\"my incidents\"]}"
                });
                Console.WriteLine("Saved dashboard: {0}", dashboards.GetDashboardState(context.CurrentUser.Sequence, context.CurrentGroup.Sequence).State);
            }

            // Inventory: the client-management server's stand-in on 127.0.0.1, its device types
            // imported as asset types.
            using (var server = new BcmServer("admin", "secret"))
            {
                server.Start();
                server.State.AddEnumMember("DeviceType", "Laptop", "Portable computers");
                server.State.AddEnumMember("DeviceType", "Server", "Servers");
                // The discovery client uses the running server's host and port, the credentials
                // the server was created with, and no SSL.
                var discovery = new DiscoveryBase(new WebAPIConfiguration
                {
                    URL = server.Host, Port = server.Port.ToString(), SSLRequired = false, UserName = "admin", Password = "secret"
                }, "English");
                // The import finishes before the inventory is opened, so the asset types it wrote
                // are in the table when GetTIAssetTypes reads them.
                using (var import = new ImportInventory(discovery, context))
                    import.ImportBCMAssetTypes();
                using (var inventory = new Inventory(context))
                {
                    Console.WriteLine("Asset types:");
                    foreach (var type in inventory.GetTIAssetTypes(false))
                        Console.WriteLine("  {0} {1} ({2})", type.Id, type.Type, type.Description);
                }
            }
        }
    }
}
