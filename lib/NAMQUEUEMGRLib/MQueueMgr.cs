using System;
using System.Collections.Generic;
using System.Linq;
using SDE.Data;
using TrackIt.Core.DAL.DataAccess;

namespace NAMQUEUEMGRLib
{
    /// <summary>
    /// Manages the business-rule jobs waiting in NAMSYSJOBQUEUE for the job monitor. Each call takes
    /// the connection (a MerlinConnection) and the jobs' sequences as "id,id".
    /// </summary>
    public interface IMQueueMgr
    {
        /// <summary>
        /// Holds the jobs: the monitor skips them until they are resumed.
        /// </summary>
        void Suspend(object conn, string ids);

        /// <summary>
        /// Puts the jobs back in the queue with their retries cleared.
        /// </summary>
        void Resume(object conn, string ids);

        void Delete(object conn, string ids);

        /// <summary>
        /// Runs the jobs now: they become due at once and active, for the monitor's next pass.
        /// </summary>
        void Execute(object conn, string ids);
    }

    public class MQueueMgrClass : IMQueueMgr
    {
        private const int Active = 0;
        private const int Suspended = 1;

        public void Suspend(object conn, string ids)
        {
            Run(conn, "UPDATE NAMSYSJOBQUEUE SET SUSPENDED = ?VALUE WHERE SEQUENCE IN ({0})", ids, "VALUE", Suspended);
        }

        public void Resume(object conn, string ids)
        {
            Run(conn, "UPDATE NAMSYSJOBQUEUE SET SUSPENDED = ?VALUE, RETRIES = 0 WHERE SEQUENCE IN ({0})", ids, "VALUE", Active);
        }

        public void Delete(object conn, string ids)
        {
            Run(conn, "DELETE FROM NAMSYSJOBQUEUE WHERE SEQUENCE IN ({0})", ids, null, null);
        }

        public void Execute(object conn, string ids)
        {
            Run(conn, "UPDATE NAMSYSJOBQUEUE SET SUSPENDED = " + Active + ", NEXTTIME = ?VALUE WHERE SEQUENCE IN ({0})", ids, "VALUE", DateTime.UtcNow);
        }

        /// <summary>
        /// Runs the statement with {0} filled by one parameter per id and the value given.
        /// </summary>
        private static void Run(object conn, string sql, string ids, string name, object value)
        {
            var parameters = ids.Split(',').Select((id, i) => new { Name = "ID" + i, Value = (object)int.Parse(id.Trim()) }).ToDictionary(p => p.Name, p => p.Value);
            var markers = string.Join(", ", parameters.Keys.Select(k => "?" + k));
            if (name != null)
                parameters[name] = value;
            using (var db = new DBManager(((MerlinConnection)conn).ConnectionString))
                db.ExecuteNonQuery(string.Format(sql, markers), parameters);
        }
    }
}
