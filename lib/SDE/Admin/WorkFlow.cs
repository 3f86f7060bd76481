using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SDE.Data;

namespace SDE.Admin
{
    /// <summary>
    /// The statuses of each job type (the users' own statuses, _USERSTATUS_, by category: 0 for
    /// incidents). Stored as XML (system property WorkFlowXML) it names the job types the client
    /// authored; the statuses always come from the database.
    /// </summary>
    [Serializable]
    public class WorkFlow
    {
        public List<JobType> JobTypes { get; set; } = new List<JobType>();

        /// <summary>
        /// The default model: every job type, none named yet (LoadStatuses adds each that has
        /// statuses).
        /// </summary>
        public void LoadWorkFlow()
        {
            this.JobTypes = new List<JobType>();
        }

        /// <summary>
        /// Fills each job type with its statuses; with no job type named, every one that has
        /// statuses is added.
        /// </summary>
        public void LoadStatuses(DBManager dbManager)
        {
            var statuses = new List<Tuple<int, Status>>();
            using (var reader = dbManager.ExecuteReader("SELECT SEQUENCE, NAME, CATEGORY FROM _USERSTATUS_ ORDER BY CATEGORY, SEQUENCE"))
            {
                while (reader.Read())
                    statuses.Add(Tuple.Create(Convert.ToInt32(reader.GetValue(2)), new Status { Id = Convert.ToInt32(reader.GetValue(0)), Name = Convert.ToString(reader.GetValue(1)) }));
            }

            if (this.JobTypes.Count == 0)
                this.JobTypes = statuses.Select(s => s.Item1).Distinct().Select(c => new JobType { Id = c }).ToList();
            foreach (var jobType in this.JobTypes)
                jobType.Statuses = statuses.Where(s => s.Item1 == jobType.Id).Select(s => s.Item2).ToList();
        }
    }

    [Serializable]
    public class JobType
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        public List<Status> Statuses { get; set; } = new List<Status>();
    }

    [Serializable]
    public class Status
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }
}
