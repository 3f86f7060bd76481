/*
 * Tests how Popups builds the grid view behind a popup field and the value lists used in
 * sub-queries. A view comes from a template fixed per module and field, from a NAMSYSPOPUPS row
 * with its tabs and folders, or from an explicitly chosen source type. Every test seeds the same
 * Seed records and opens Popups on one login, then fills GridViewParams from a second login of the
 * same database. The helpers Get, Columns and Filters flatten a GridView so that a whole result
 * fits one assertion: columns as field:header:width, and application filters as JSON with nested
 * filters under n.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using TrackIt.Core.BLL.Popups;
using TrackIt.Core.DAL.BOM.Popups;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Popups
{
    public class PopupsTests
    {
        /// <summary>
        /// The tests' own records: a second group, a requestor field hidden from the first, a popup of the
        /// incident's requestor name (24, 149), popup tabs and a form tab on requestors (10), work orders,
        /// configuration items and the rows the sub-queries read.
        /// </summary>
        private const string Seed =
            "INSERT INTO _GROUPS_ (SEQUENCE, CODE) VALUES (2, 'HELPDESK');" +
            "INSERT INTO NAMSYSHIDDENFIELDS (GROUPSEQ, MODULESEQ, FIELDSEQ) VALUES (1, 10, 12);" +
            "INSERT INTO NAMSYSPOPUPS (MODULESEQ, FIELDSEQ, VIEWSEQ, VIEWFIELDSEQ, DISPLAYNAME, COLUMNMAPPINGS) VALUES (24, 149, 10, 2, 'Requestors', '%f%=2');" +
            "INSERT INTO NAMSYSFORMS (SEQUENCE, NAME, MODULESEQ) VALUES (1, 'Incident', 24);" +
            "INSERT INTO NAMSYSTABS (SEQUENCE, MODULESEQ, FORMSEQ, GROUPSEQ, DISPLAYNAME, NUMROWS, POPUPWIDTH, ISASCENDING) VALUES" +
            " (1, 10, NULL, 1, 'Requestors', 25, 0, 1), (2, 10, NULL, 0, 'All Requestors', 0, 500, 1), (5, 10, 1, NULL, 'Contacts', 0, 600, 0), (6, 10, 1, NULL, 'Others', 0, 0, 1);" +
            "INSERT INTO NAMSYSFOLDERS (TABSEQ, SEQUENCE, FIELDSEQ, DISPLAYNAME, WIDTH) VALUES (1, 1, 2, 'ID', 150), (1, 2, 11, 'Name', 200), (1, 3, 12, 'Mail', 100)," +
            " (2, 1, 11, 'Name', 490), (5, 1, 11, 'Contact', 300), (5, 2, 2, 'Contact ID', 100), (6, 1, 12, 'Mail', 100);" +
            "INSERT INTO _ASSIGNMENT_ (SEQUENCE, CINAMES, WORKGROUPS, CI) VALUES (1, 'srv1', 'Net; Desk', 'srv1'), (2, NULL, 'Desk', 'printer-7');" +
            "INSERT INTO _CI_ (SEQUENCE, NAME) VALUES (1, 'srv1'), (2, 'srv2');" +
            "INSERT INTO _LOCATION_ (SEQUENCE, NAME) VALUES (1, 'HQ'), (2, 'Lab'), (3, 'Depot');" +
            "INSERT INTO _GROUPDET_ (\"_GROUP_\", \"_MEMBER_\") VALUES (5, 1), (5, 2), (6, 1);" +
            "INSERT INTO _SERVSERVLINK_ (SEQ_SERVICE, SUPPORTED_SRV) VALUES (1, 2), (1, 3), (4, 1);" +
            "INSERT INTO _ROLEDET_ (\"_ROLE_\", \"_MEMBER_\") VALUES (6, 7), (2, 7), (2, 8);" +
            "INSERT INTO _AUTHOR_ (CODE, CATEGORY) VALUES ('ann', 1), ('bob', 1), ('o''neil', 2);";

        /// <summary>
        /// Only the module and field sequences are set; SourceType and the where clause stay at
        /// their defaults, so Popups has to work out the source itself.
        /// </summary>
        private static GridView Get(BLL.Popups.Popups popups, DAL.DataAccess.ApplicationContext context, int module, int field)
        {
            return popups.GetGridView(new GridViewParams(context) { ModuleSequence = module, FieldSequence = field });
        }

        /// <summary>
        /// Columns are joined in layout order, so the comparison also checks the order.
        /// </summary>
        private static string Columns(GridView view) => string.Join(" ", view.layout.columns.Select(c => c.field + ":" + c.header + ":" + c.width));

        /// <summary>
        /// The anonymous type fixes which filter properties reach the JSON and under what names; n
        /// is null for a filter with no nested filters, because the null-conditional stops before
        /// Select.
        /// </summary>
        private static string Filters(GridView view) => JsonConvert.SerializeObject(view.layout.appFilters.Select(f => new { f.field, f.value, f.@operator, f.logicalOperator, n = f.filters?.Select(g => new { g.field, g.value, g.logicalOperator }) }));

        [Fact]
        public void HardCodedTemplates()
        {
            using (var db = new TestDatabase(Seed))
            using (var popups = new BLL.Popups.Popups(db.Login()))
            {
                var context = db.Login();
                // Module 18 field 14 uses a fixed template: view -2, the mapping 14=2 tying the
                // popup field to view field 2, one Group Name column, and a filter on field 3
                // equal to 0, field 3 also being the layout's inactive field.
                var groups = Get(popups, context, 18, 14);
                Assert.Equal(new object[] { -2, 2, "14=2", "Groups", GridViewSourceType.Module, "2:Group Name:759", 3 },
                    new object[] { groups.viewSequence, groups.viewFieldSequence, groups.columnMappings, groups.viewDisplayName, groups.SourceType, Columns(groups), groups.layout.inActiveFieldSequence });
                Assert.Equal(new object[] { 2, "Group Name", "asc", 200, 1 }, new object[] { groups.layout.sorter.field, groups.layout.sorter.fieldName, groups.layout.sorter.direction, groups.layout.fields.Single().dbType, groups.layout.fields.Single().deType });
                Assert.Equal("[{\"field\":3,\"value\":\"0\",\"operator\":0,\"logicalOperator\":0,\"n\":null}]", Filters(groups));
                // Two calls for the same field serialise identically, so a repeated request gives
                // an equal view.
                Assert.Equal(JsonConvert.SerializeObject(groups), JsonConvert.SerializeObject(Get(popups, context, 18, 14)));
                // Module 88 field 21 maps its own field sequence to view field 2, giving 21=2.
                Assert.Equal("21=2", Get(popups, context, 88, 21).columnMappings);

                // The virtual field's link field replaces %lf%; the module and group fill the task list's filters.
                var tasks = Get(popups, context, 24, 145);
                // The mapping 3=3 is the result after %lf% is replaced, and the sorter is on field
                // 9, named Order, which is not one of the two shown columns.
                Assert.Equal(new object[] { "3=3", "Task List", "3:Description:379 4:Due:379", 9, "Order" },
                    new object[] { tasks.columnMappings, tasks.viewDisplayName, Columns(tasks), tasks.layout.sorter.field, tasks.layout.sorter.fieldName });
                // The expected task filters are field 12 equal to 0, field 5 equal to the module,
                // and a nested pair of fields 7 and 11, each equal to 1, the first joined by
                // logical operator 1; %1 is replaced by the module sequence before comparing.
                var taskFilters = "[{\"field\":12,\"value\":\"0\",\"operator\":0,\"logicalOperator\":0,\"n\":null},{\"field\":5,\"value\":\"%1\",\"operator\":0,\"logicalOperator\":0,\"n\":null}," +
                    "{\"field\":0,\"value\":null,\"operator\":0,\"logicalOperator\":0,\"n\":[{\"field\":7,\"value\":\"1\",\"logicalOperator\":1},{\"field\":11,\"value\":\"1\",\"logicalOperator\":0}]}]";
                // Module 27 field 123 and module 24 field 145 give the same filters apart from the
                // module value.
                Assert.Equal(taskFilters.Replace("%1", "27"), Filters(Get(popups, context, 27, 123)));
                Assert.Equal(taskFilters.Replace("%1", "24"), Filters(Get(popups, context, 24, 145)));

                // Negative module sequences also select templates: -50 gives view -53 with three
                // columns sorted ascending on field 3, and -20 gives the holiday list with four
                // fields.
                var items = Get(popups, context, -50, 1);
                Assert.Equal(new object[] { -53, "3:Item:239 4:Done:239 10:Note:239", 3, "asc" }, new object[] { items.viewSequence, Columns(items), items.layout.sorter.field, items.layout.sorter.direction });
                var holidays = Get(popups, context, -20, 1);
                Assert.Equal(new object[] { "Holidays", "2:Holiday:159 4:Date:159 9:Yearly:159 3:Length:159", 4 }, new object[] { holidays.viewDisplayName, Columns(holidays), holidays.layout.fields.Count });
            }
        }

        [Fact]
        public void PopupDefinedInTheDatabase()
        {
            using (var db = new TestDatabase(Seed))
            using (var popups = new BLL.Popups.Popups(db.Login()))
            {
                var context = db.Login();
                // Fields in the where clause sit between double bars, named by sequence or by
                // name; sqlFilters gets them as quoted column names, so ||11|| becomes "LASTNAME"
                // and ||EMAIL|| becomes "EMAIL". The stored mapping %f%=2 becomes 149=2, the
                // popup's own field, with further mappings after it.
                var requestors = popups.GetGridView(new GridViewParams(context) { ModuleSequence = 24, FieldSequence = 149, WhereClause = "||11|| = 'Smith' AND ||EMAIL|| IS NOT NULL" });
                // The group's popup tab; the mail folder is hidden from the group, yet counts in the share of the width left (786 - 10 - 350) / 3.
                Assert.Equal(new object[] { GridViewSourceType.Tab, 10, 2, "149=2,14=22,15=14,106=23", "Requestors", "2:Requestor ID:292 11:Last Name:342", 25 },
                    new object[] { requestors.SourceType, requestors.viewSequence, requestors.viewFieldSequence, requestors.columnMappings, requestors.viewDisplayName, Columns(requestors), requestors.pageSize });
                // Worked through, (786 - 10 - 350) / 3 = 142 is added to each shown folder, so ID
                // grows from 150 to 292 and Name from 200 to 342; the headers come from the
                // module's fields, not the folder names, and only fields 2 and 11 are left because
                // 12 is hidden from group 1.
                Assert.Equal(new[] { 2, 11 }, requestors.layout.fields.Select(f => f.sequence));
                Assert.Equal("\"LASTNAME\" = 'Smith' AND \"EMAIL\" IS NOT NULL", requestors.sqlFilters);

                // A field sequence the module lacks in the where clause makes GetGridView throw a
                // plain Exception.
                Assert.Throws<Exception>(() => popups.GetGridView(new GridViewParams(context) { ModuleSequence = 24, FieldSequence = 149, WhereClause = "||99|| = 1" }));
            }
        }

        [Fact]
        public void ExplicitSourceTypes()
        {
            using (var db = new TestDatabase(Seed))
            using (var popups = new BLL.Popups.Popups(db.Login()))
            {
                var context = db.Login();
                // With SourceType Module and no field, the view is the module itself: view 18, no
                // column mappings, no columns, and the where clause turned into sqlFilters.
                var technicians = popups.GetGridView(new GridViewParams(context) { ModuleSequence = 18, SourceType = GridViewSourceType.Module, WhereClause = "||1|| > 1" });
                Assert.Equal(new object[] { 18, null, "", "\"SEQUENCE\" > 1" }, new object[] { technicians.viewSequence, technicians.columnMappings, Columns(technicians), technicians.sqlFilters });
                // Besides the filter on field 3, a second filter uses operator 1 on field 1 with
                // the values 2,3; ShowInActive leaves only one application filter.
                Assert.Equal("[{\"field\":3,\"value\":\"0\",\"operator\":0,\"logicalOperator\":0,\"n\":null},{\"field\":1,\"value\":\"2,3\",\"operator\":1,\"logicalOperator\":0,\"n\":null}]", Filters(technicians));
                Assert.Single(popups.GetGridView(new GridViewParams(context) { ModuleSequence = 18, SourceType = GridViewSourceType.Module, ShowInActive = true }).layout.appFilters);

                // Another group gets the popup tab for every group.
                var helpDesk = db.Login("ADMIN", 2);
                using (var other = new BLL.Popups.Popups(helpDesk))
                {
                    // Group 2 has no tab of its own for module 10, so it gets tab 2, stored under
                    // group 0. Its single Name folder keeps 490, because (500 - 10 - 490) / 1
                    // leaves nothing to add, and its NUMROWS of 0 is the page size.
                    var all = other.GetGridView(new GridViewParams(helpDesk) { ModuleSequence = 10, SourceType = GridViewSourceType.Tab });
                    Assert.Equal(new object[] { "All Requestors", "11:Last Name:490", 0 }, new object[] { all.viewDisplayName, Columns(all), all.pageSize });
                }

                // FormTab picks tab 5 of form 1; (600 - 10 - 400) / 2 = 95 widens Contact from 300
                // to 395 and Contact ID from 100 to 195, the tab's ISASCENDING of 0 gives a
                // descending sorter, and the sorter's name is the module field's display name.
                var formTab = new GridViewParams(context) { ModuleSequence = 10, SourceType = GridViewSourceType.FormTab, FormSequence = 1, FormTabSequence = 5 };
                var contacts = popups.GetGridView(formTab);
                Assert.Equal(new object[] { "Contacts", "11:Contact:395 2:Contact ID:195", "desc", "Last Name" },
                    new object[] { contacts.viewDisplayName, Columns(contacts), contacts.layout.sorter.direction, contacts.layout.sorter.fieldName });

                // Once module 10 is in ExcludedModules on the params' context, the same form tab
                // yields no columns.
                context.FeatureManager.setOptionValue("ExcludedModules", "27,10");
                Assert.Empty(popups.GetGridView(formTab).layout.columns);
            }
        }

        /// <summary>
        /// FetchSubQueryColListData takes the where column and value by reference; whereColumn
        /// defaults to "1", and several values are separated by semicolons.
        /// </summary>
        private static string List(BLL.Popups.Popups popups, PopupViewTables view, int column, string whereValue, string functionCall = "", string whereColumn = "1")
        {
            return popups.FetchSubQueryColListData((int)view, column, ref whereColumn, ref whereValue, functionCall);
        }

        [Fact]
        public void SubQueryValueLists()
        {
            using (var db = new TestDatabase(Seed))
            using (var popups = new BLL.Popups.Popups(db.Login()))
            {
                // Group 5 has members 1 and 2, and for member 1 the list 1,5,6 starts with 1 ahead
                // of groups 5 and 6; a group with no members gives " 0 " rather than an empty
                // string.
                Assert.Equal("1,2", List(popups, PopupViewTables.Group, (int)PopupViewColumnsForGroup.MembersForGroup, "5"));
                Assert.Equal("1,5,6", List(popups, PopupViewTables.Group, (int)PopupViewColumnsForGroup.GroupNamesForMember, "1"));
                Assert.Equal(" 0 ", List(popups, PopupViewTables.Group, (int)PopupViewColumnsForGroup.MembersForGroup, "99"));

                // Without a function call, SupportedSrv of 1 lists only its direct links, 2 and 3,
                // and SupportedBy lists 4; with Services(LINK) each list grows to the service
                // itself and services linked in either direction, here all four in the shown
                // orders.
                Assert.Equal("2,3", List(popups, PopupViewTables.Service, (int)PopupViewColumnForService.SupportedSrv, "1"));
                Assert.Equal("1,2,3,4", List(popups, PopupViewTables.Service, (int)PopupViewColumnForService.SupportedSrv, "1", "Services(LINK)"));
                Assert.Equal("4", List(popups, PopupViewTables.Service, (int)PopupViewColumnForService.SupportedBy, "1"));
                Assert.Equal("1,4,2,3", List(popups, PopupViewTables.Service, (int)PopupViewColumnForService.SupportedBy, "1", "Services(LINK)"));

                // Role 2 has staff 7 and 8; staff 7 holds roles 6 and 2 in that order.
                Assert.Equal("7,8", List(popups, PopupViewTables.Staff, (int)PopupViewColumnsForStaff.StaffsForRole, "2"));
                Assert.Equal("6,2", List(popups, PopupViewTables.Staff, (int)PopupViewColumnsForStaff.RolesForStaff, "7"));
                // Author codes come back quoted, with an inner apostrophe doubled, and a category
                // with no authors gives " '' ".
                Assert.Equal("'ann','bob'", List(popups, PopupViewTables.CI_CATEGORY_AUTHOR, (int)PopupViewColumnsForAuthor.Author, "1"));
                Assert.Equal(" '' ", List(popups, PopupViewTables.CI_CATEGORY_AUTHOR, (int)PopupViewColumnsForAuthor.Author, "9"));
                Assert.Equal("'o''neil'", List(popups, PopupViewTables.CI_CATEGORY_AUTHOR, (int)PopupViewColumnsForAuthor.Author, "2"));

                // Any other view: a field of the records whose where field holds one of the values.
                Assert.Equal("'HQ','Lab'", List(popups, (PopupViewTables)5, 2, "1;2"));

                // Workgroups from work orders 1 and 2 are split on semicolons and trimmed, giving
                // Net,Desk with Desk only once.
                Assert.Equal("Net,Desk", List(popups, PopupViewTables.CHG_WORK, (int)PopupViewColumnsForCHG_WORK.Work_WorkGroups, "1;2"));
                Assert.Equal("srv1", List(popups, PopupViewTables.CHG_WORK, (int)PopupViewColumnsForCHG_WORK.CI_Name, "1"));
                // The configuration items chosen on the work order, else its own configuration item.
                Assert.Equal("srv1", List(popups, PopupViewTables.CI, (int)PopupViewColumnsForCI.StaffAssignments, "1"));
                // Work order 2 has no CINAMES, so printer-7 comes from its CI column.
                Assert.Equal("printer-7", List(popups, PopupViewTables.CI, (int)PopupViewColumnsForCI.ContractNames, "2"));
            }
        }

        [Fact]
        public void RolesOfStaffLeaveOutDataExchangeWithAssetManagement()
        {
            // With an APMDBVersion property present, the roles of staff 7 without a function call
            // leave out role 6, and StaffRoleAssign(assign) brings it back.
            using (var db = new TestDatabase(Seed + "INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (1, 'APMDBVersion', '11.5');"))
            using (var popups = new BLL.Popups.Popups(db.Login()))
            {
                // Role 2 alone remains here, where the same call without the property gave 6,2.
                Assert.Equal("2", List(popups, PopupViewTables.Staff, (int)PopupViewColumnsForStaff.RolesForStaff, "7"));
                Assert.Equal("6,2", List(popups, PopupViewTables.Staff, (int)PopupViewColumnsForStaff.RolesForStaff, "7", "StaffRoleAssign(assign)"));
            }
        }
    }
}
