/*
 * Tests the metadata, system-property and localized-text helpers of the Component base class
 * through a small subclass that exposes its protected members. Metadata and property values are
 * cached by the component, so a change written straight to the database shows only after the
 * matching sync or refresh call is passed in.
 */
using System.Linq;
using MGCResManager;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.DAL.BOM.Application;
using TrackIt.Core.DAL.DataAccess;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Data
{
    public class ComponentTests
    {
        /// <summary>
        /// A component as the library's own components are, with its protected helpers in reach.
        /// </summary>
        private class Probe : Component
        {
            public Probe(ApplicationContext context) : base(context) { }
            /// <summary>
            /// Forwards several change objects in one call, so one batch can mix categories.
            /// </summary>
            public void Sync(params SyncChangesObject[] changes) => this.SyncChanges(changes);
            public void Refresh(SyncChangesObject change) => this.RefreshChanges(change);
            public string Text(int id, MsgDataType type) => this.LocalizedText(id, type);
            public string Prop(string name) => this.GetSysProp(name);
            public NAMMETADATALib.IMMetadata Metadata => this.ApplicationContext.MetaData;
        }

        [Fact]
        public void MetadataLookups()
        {
            using (var db = new TestDatabase())
            using (var probe = new Probe(db.Login()))
            {
                // A second login gives its own context; the static lookups below read that
                // context's metadata rather than the probe's.
                var context = db.Login();
                // The generic and instance overloads resolve a module from the type alone:
                // Department maps to module 11 and Location to table _LOCATION_.
                Assert.Equal(11, Component.GetModule<Department>(context.MetaData).Sequence);
                Assert.Equal("_LOCATION_", Component.GetModule(new Location(), context.MetaData).TableName);
                Assert.Equal("DELETED", probe.GetModuleField<Department>((int)DepartmentModuleField.dept_deleted_member).name);
                // Fields come back in the order the metadata holds them, and an unknown module
                // such as 999 yields an empty list rather than an error.
                Assert.Equal(new[] { "SEQUENCE", "NAME", "DELETED" }, Component.GetFields<Location>(context.MetaData).Select(f => f.name));
                Assert.Empty(Component.GetFields(context.MetaData, 999));
                Assert.Equal("REFRESHTOKEN", probe.GetField(902, 3).name);
                Assert.Equal(904, Component.GetModuleSequence<TrackIt.Core.DAL.BOM.Dashboard.Dashboard>());
            }
        }

        [Fact]
        public void ChangesReloadAndLookups()
        {
            using (var db = new TestDatabase("INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (1, 'SiteName', 'North');" +
                                             "INSERT INTO NAMSYSRESOURCES (ID, TYPE, TEXT) VALUES (90001, 1, 'Password expired');"))
            using (var probe = new Probe(db.Login()))
            {
                Assert.Equal("North", probe.Prop("SiteName"));
                // A property that does not exist reads as an empty string, not null.
                Assert.Equal("", probe.Prop("NoSuchProperty"));
                Assert.Equal("Password expired", probe.Text(90001, MsgDataType.RESXT));
                // Text is looked up by both id and type: the same id under another type gives an
                // empty string.
                Assert.Equal("", probe.Text(90001, MsgDataType.SQLText));

                db.Execute("UPDATE NAMSYSPROPERTIES SET VALUE = 'South' WHERE SEQUENCE = 1");
                // The old value is still returned after the direct update, because the earlier
                // read cached it.
                Assert.Equal("North", probe.Prop("SiteName"));
                // The SysProps change names property sequence 1, which is what makes the next read
                // see South; the User change rides in the same batch.
                probe.Sync(new SyncChangesObject(SyncAction.Update, SyncCategory.SysProps, SyncParamFormat.SystemPropertySequence, 1),
                           new SyncChangesObject(SyncAction.Update, SyncCategory.User, "userseq={0}", 1));
                Assert.Equal("South", probe.Prop("SiteName"));

                db.Execute("INSERT INTO NAMSYSFIELDS (MODULESEQ, SEQUENCE, NAME) VALUES (5, 4, 'CITY')");
                // Three fields, not four: the inserted CITY row is not seen until the refresh
                // below reloads field metadata.
                Assert.Equal(3, Component.GetFields(probe.Metadata, 5).Count);
                // An Add on the Fields category with column sequence 4 brings the inserted field
                // into the cached metadata.
                probe.Refresh(new SyncChangesObject(SyncAction.Add, SyncCategory.Fields, "colseq={0}", 4));
                Assert.Equal("CITY", probe.GetField(5, 4).name);
            }
        }
    }
}
