using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MGCResManager;
using TrackIt.Core.DAL.DataAccess;
using NAMDATALib;
using NAMMETADATALib;
using NAMLOGICLib;
using TrackIt.Core.DAL.BOM.Configuration;

namespace TrackIt.Core.BLL.Configuration
{
    public partial class Configuration : Component
    {
        public IList GetHolidays(System.Globalization.CultureInfo userCulture)
        {
            MLogicDriverClass oLogicDriver = new MLogicDriverClass();
            IMData odata;

            odata = new MData();
            IMModule oModule = (IMModule)ApplicationContext.MetaData.Modules.GetModuleBySequence(-20); // Admin.Holidays = -20;
            oLogicDriver.Fetch(ApplicationContext.MerlinConnection, odata, oModule, null, null, null, null);

            List<Holidays> holidayCollections = new List<Holidays>();
            // Count is turned into a string and parsed back so that the loop bound is a plain int.
            for (int i = 0; i < int.Parse(odata.Count.ToString()); i++)
            {
                IMData Indata = odata[i] as IMData;
                Holidays aHoliday = new Holidays()
                {
                    sequence = Indata[1],
                    DescriptionName = Indata[2].ToString(),
                    Length = Indata[3]
                };

                // A value of 1 in field 8 marks a recurring rule built from fields 5–7. Any other
                // value, including null, is read as a fixed date from field 4.
                if (Indata[8] != null && Indata[8] == 1)
                {
                    int ordinal = -1;
                    int weekDay = -1;
                    int month = -1;

                    StringBuilder htext = new StringBuilder();

                    if (!IsDbNullOrMissing(Indata[5]))
                        ordinal = Indata[5];

                    if (!IsDbNullOrMissing(Indata[6]))
                        weekDay = Indata[6];

                    if (!IsDbNullOrMissing(Indata[7]))
                        month = Indata[7];

                    Dictionary<int, string> ordinals = new Dictionary<int, string>
                    {
                        { 0, LocalizedText(1974) }, /*posn*/
                        { 1, LocalizedText(1970) }, /*first*/
                        { 2, LocalizedText(1971) }, /*second*/
                        { 3, LocalizedText(3920) }, /*third*/
                        { 4, LocalizedText(3921) }, /*fourth*/
                        { 5, LocalizedText(3922) }, /*fifth*/
                    };

                    // Field 5 selects an ordinal word (keys 0–5), field 6 a weekday (keys 1–7) and
                    // field 7 a month (keys 0–12). A value outside those keys, such as the -1 left
                    // by a null field, adds no word.
                    if (ordinals.ContainsKey(ordinal) && !String.IsNullOrEmpty(ordinals[ordinal]))
                    {
                        htext.Append(ordinals[ordinal]).Append(" ");
                    }

                    Dictionary<int, string> weekDays = new Dictionary<int, string>
                    {
                        { 1, LocalizedText(1982) }, /*Sunday*/
                        { 2, LocalizedText(1976) }, /*Monday*/
                        { 3, LocalizedText(1977) }, /*Tuesday*/
                        { 4, LocalizedText(1978) }, /*Wednesday*/
                        { 5, LocalizedText(1979) }, /*Thursday*/
                        { 6, LocalizedText(1980) }, /*Friday*/
                        { 7, LocalizedText(1981) }, /*Saturday*/
                    };

                    if (weekDays.ContainsKey(weekDay) && !String.IsNullOrEmpty(weekDays[weekDay]))
                    {
                        htext.Append(weekDays[weekDay]).Append(" ");
                    }


                    Dictionary<int, string> months = new Dictionary<int, string>
                    {
                        { 0, LocalizedText(3923) }, /*evrydat*/
                        { 1, LocalizedText(1366) }, /*January*/
                        { 2, LocalizedText(1367) }, /*February*/
                        { 3, LocalizedText(1368) }, /*March*/
                        { 4, LocalizedText(1369) }, /*April*/
                        { 5, LocalizedText(1370) }, /*May*/
                        { 6, LocalizedText(1371) }, /*June*/
                        { 7, LocalizedText(1372) }, /*July*/
                        { 8, LocalizedText(1373) }, /*August*/
                        { 9, LocalizedText(1374) }, /*September*/
                        { 10, LocalizedText(1375) }, /*October*/
                        { 11, LocalizedText(1376) }, /*November*/
                        { 12, LocalizedText(1377) }, /*December*/
                    };

                    // The month clause is joined by text 1987. For example, fields 1, 2 and 1 give
                    // text 1970, then text 1976, then text 1987 followed by text 1366. The words
                    // before it already end with a space.
                    if (months.ContainsKey(month) && !String.IsNullOrEmpty(months[month]))
                    {
                        htext.Append(LocalizedText(1987)).Append(" ").Append(months[month]);
                    }
                    aHoliday.Date = htext.ToString();

                    // The raw codes are stored as they were read, so Param1–Param3 hold -1
                    // wherever the field was null.
                    aHoliday.Param1 = ordinal;
                    aHoliday.Param2 = weekDay;
                    aHoliday.Param3 = month;
                }
                else
                {
                    // The stored value is converted to client time before formatting. The cast
                    // throws if field 4 is null on a non-recurring row.
                    DateTime holidate = DataAccess.ToClientDateTime((DateTime)Indata[4]);
                    // The "d" format gives the short date pattern of the caller's culture, not the
                    // server's.
                    aHoliday.Date = holidate.ToString("d", userCulture);
                    aHoliday.StartDate = holidate;
                }
                aHoliday.Param4Ext = Indata[9].ToString();
                holidayCollections.Add(aHoliday);
            }
            return holidayCollections;
        }

        public void DeleteHoliday(string holidaySeqId)
        {
            NAMLOGICLib.IMLogicDriver oLogicDriver;
            IMModule odeleteModule = null;

            oLogicDriver = new MLogicDriverClass();
            try
            {
                odeleteModule = (IMModule)ApplicationContext.MetaData.Modules.GetModuleBySequence(-20); //Admin.Holidays = -20
                // Uses the same module sequence as GetHolidays, so the id passed here must be a
                // sequence value returned there.
                oLogicDriver.Delete(ApplicationContext.MerlinConnection, odeleteModule, holidaySeqId, null, null, null, null);
            }
            catch (Exception ex)
            {
                // Only the message text is kept. The original exception type and stack are not
                // attached.
                throw new Exception("GetDBManager failed: " + ex.Message);
            }

        }

        public SDE.Admin.WorkFlow LoadStatuses()
        {
            SDE.Admin.WorkFlow adminWorkFlow = new SDE.Admin.WorkFlow();

            SDE.Data.DBManager dbm = DataAccess.GetDbManager(true);

            // Get WorkFlow object from config property (if exists)
            string workflowXml = GetSysProp("WorkFlowXML");

            try
            {
                // Load the object model from config and populate it with the job type specific statuses from the 
                // database, otherwise create a new object model from the database
                if (string.IsNullOrEmpty(workflowXml))
                {
                    // Load a default object model of statuses from the database (all job types)            
                    adminWorkFlow.LoadWorkFlow(); // Load all statuses
                }
                else
                {
                    // Load object model from config and populate it with the applicable job types from the database.
                    // This ensures that only the statuses as authored by the client will be loaded from the database.            
                    adminWorkFlow = SDE.SerializeHelper.DeserializeObject(workflowXml, typeof(SDE.Admin.WorkFlow)) as SDE.Admin.WorkFlow;
                }

                // Both branches end here, so the statuses always come from the database. The XML
                // only shapes which entries are filled.
                adminWorkFlow.LoadStatuses(dbm);
                return adminWorkFlow;
            }
            catch (Exception e)
            {
                throw new Exception("GetDBManager failed: " + e.Message);
            }
            finally
            {
                // Runs after both the return and the rethrow. The connection is closed only when
                // it is still open.
                if (dbm != null && dbm.dbConnection != null && dbm.dbConnection.State != System.Data.ConnectionState.Closed)
                {
                    dbm.CloseConnection();
                }
            }
        }

        public string[] GetPurchaseSettingsNamSysProperties()
        {
            // Get the properties
            IMSysProps sysprops = (IMSysProps)ApplicationContext.MetaData.SysProps;

            string purchaseShipTo = sysprops.get_SysProp("purchaseShipTo");
            string purchaseBillTo = sysprops.get_SysProp("purchaseBillTo");
            string purchaseOrderIncrement = sysprops.get_SysProp("purchaseOrderIncrement");
            string purchaseOrderSequence = sysprops.get_SysProp("purchaseOrderSequence");
            string purchaseOrderPrefix = sysprops.get_SysProp("purchaseOrderPrefix");
            string purchaseTaxRate = sysprops.get_SysProp("purchaseTaxRate");

            // Callers read values by position: 0 ship-to, 1 bill-to, 2 increment, 3 sequence, 4
            // prefix, 5 tax rate. All values are returned unparsed.
            var props = new string[6];
            props[0] = purchaseShipTo;
            props[1] = purchaseBillTo;
            props[2] = purchaseOrderIncrement;
            props[3] = purchaseOrderSequence;
            props[4] = purchaseOrderPrefix;
            props[5] = purchaseTaxRate;

            return props;

        }

    }
}
