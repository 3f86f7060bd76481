using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SDE.Data;
using TrackIt.Core.DAL.DataAccess;

namespace MGC.SLA
{
    /// <summary>
    /// Tests the milestone conditions of a service level agreement against a record's field
    /// values. A milestone keeps its conditions in criteria form "[[seq¬op¬value¬join¬type],...]",
    /// where join ties an item to the next one ("" after the last); AND binds before OR.
    /// </summary>
    public class Criteria
    {
        private const string Separator = "¬";

        private readonly MerlinConnection connection;

        public Criteria(MerlinConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The agreement's milestones for the module whose conditions the values meet, each as
        /// {agreement sequence, milestone sequence}; a milestone with no condition always matches.
        /// The values are keyed by field sequence; a field with no value reads "".
        /// </summary>
        public IList<int[]> Match(int moduleSequence, int slaSequence, Dictionary<int, object> formValues)
        {
            var matches = new List<int[]>();
            var parameters = new Dictionary<string, object> { { "SLA", slaSequence }, { "MODULE", moduleSequence } };
            using (var db = new DBManager(this.connection.ConnectionString))
            using (var reader = db.ExecuteReader("SELECT SEQUENCE, CRITERIA FROM SMSYSSLAMILESTONE WHERE SLASEQ = ?SLA AND MODULESEQ = ?MODULE ORDER BY SEQUENCE", parameters))
            {
                while (reader.Read())
                {
                    if (IsMet(reader.IsDBNull(1) ? "" : reader.GetString(1), formValues))
                        matches.Add(new[] { slaSequence, Convert.ToInt32(reader.GetValue(0)) });
                }
            }
            return matches;
        }

        private static bool IsMet(string criteria, Dictionary<int, object> values)
        {
            var items = Regex.Matches(criteria, @"\[([^\[\]]*)\]").Cast<Match>()
                .Select(m => m.Groups[1].Value.Split(new[] { Separator }, StringSplitOptions.None)).ToList();
            if (items.Count == 0)
                return true;

            bool met = false, group = true;
            foreach (var item in items)
            {
                values.TryGetValue(int.Parse(item[0]), out var value);
                group &= Compare(item[1], Convert.ToString(value, CultureInfo.InvariantCulture) ?? "", item[2]);
                if (item[3] != "AND")
                {
                    met |= group;
                    group = true;
                }
            }
            return met;
        }

        /// <summary>
        /// Numbers compare as numbers, dates as dates, anything else as text ignoring case; LIKE
        /// takes the SQL wildcards % and _.
        /// </summary>
        private static bool Compare(string op, string actual, string expected)
        {
            if (op == "LIKE" || op == "NOT LIKE")
            {
                var like = Regex.IsMatch(actual, "^" + Regex.Escape(expected).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return like == (op == "LIKE");
            }

            int order;
            if (decimal.TryParse(actual, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) &&
                decimal.TryParse(expected, NumberStyles.Float, CultureInfo.InvariantCulture, out var expectedNumber))
                order = number.CompareTo(expectedNumber);
            else if (DateTime.TryParse(actual, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) &&
                     DateTime.TryParse(expected, CultureInfo.InvariantCulture, DateTimeStyles.None, out var expectedDate))
                order = date.CompareTo(expectedDate);
            else
                order = string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase);

            switch (op)
            {
                case "=": return order == 0;
                case "!=": return order != 0;
                case ">": return order > 0;
                case "<": return order < 0;
                case ">=": return order >= 0;
                case "<=": return order <= 0;
                default: throw new ArgumentException("Unknown comparison operator: " + op);
            }
        }
    }
}
