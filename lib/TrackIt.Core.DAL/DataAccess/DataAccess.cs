using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using NAMDATALib;
using NAMMETADATALib;
using SDE.Data;
using TrackIt.Core.DAL.BOM;

namespace TrackIt.Core.DAL.DataAccess
{
    /// <summary>
    /// Reads and writes records of a module's table. A record class names its module with its own
    /// static ModuleSequence; its properties carry the field sequences they map to, and the field's
    /// metadata name is the column. Filters are the caller's SQL text, appended as given; values
    /// are passed as parameters.
    /// </summary>
    public partial class DataAccess : IDisposable
    {
        /// <summary>
        /// Equality filter: {0} the column, {1} the value as SQL text.
        /// </summary>
        public const string FilterFormat = "\"{0}\" = {1}";

        private const string SequenceColumn = "SEQUENCE";
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Which fields a read fetches: only Fields when set, and never ExcludeFields.
        /// </summary>
        public class RetrieveContext
        {
            public int[] Fields { get; set; }
            public int[] ExcludeFields { get; set; }
        }

        /// <summary>
        /// How a record is saved.
        /// </summary>
        public class PersistContext
        {
            public MData Params { get; set; }
            public MData Options { get; set; }
        }

        private readonly ApplicationContext context;
        private DBManager dbManager;

        public DataAccess(ApplicationContext applicationContext)
        {
            this.context = applicationContext;
        }

        public void Dispose()
        {
            this.dbManager?.Dispose();
            this.dbManager = null;
        }

        #region Connections and raw SQL

        /// <summary>
        /// A database manager on the system account; opened when asked (the caller closes it).
        /// </summary>
        public static DBManager GetDbManager(ApplicationContext applicationContext, bool open)
        {
            var manager = new DBManager(applicationContext.MerlinConnection.ConnectionString);
            if (open)
                manager.OpenConnection();
            return manager;
        }

        public DBManager GetDbManager(bool open = false)
        {
            return GetDbManager(this.context, open);
        }

        /// <summary>
        /// The database manager this instance reads and writes records with.
        /// </summary>
        private DBManager Db => this.dbManager ?? (this.dbManager = GetDbManager(this.context, true));

        /// <summary>
        /// Runs the SQL and hands each row to onRow until it returns true.
        /// </summary>
        public static void ExecuteSqlQuery(string dsn, string connectionString, string sql, Func<IDataReader, bool> onRow)
        {
            using (var db = new DBManager(connectionString))
                Read(db, sql, null, onRow);
        }

        /// <summary>
        /// Runs the SQL with ?NAME parameters and hands each row to onRow until it returns true.
        /// </summary>
        public static void ExecuteSqlQuery(ApplicationContext applicationContext, string sql, IDictionary<string, object> parameters, Func<IDataReader, bool> onRow)
        {
            using (var db = GetDbManager(applicationContext, true))
                Read(db, sql, parameters, onRow);
        }

        public void ExecuteSqlQuery(ApplicationContext applicationContext, string sql, Func<IDataReader, bool> onRow, bool useSystemAccount = false)
        {
            ExecuteSqlQuery(applicationContext, sql, null, onRow);
        }

        public void ExecuteSqlQuery(string sql, Func<IDataReader, bool> onRow, bool useSystemAccount = false)
        {
            ExecuteSqlQuery(this.context, sql, null, onRow);
        }

        /// <summary>
        /// Runs the SQL with ?NAME parameters (a list value fills an IN list) and maps each row to a
        /// T: through the map the program registers for T, else its columns to T's properties of
        /// the same name.
        /// </summary>
        public List<T> ExecuteSqlQuery<T>(string sql, IDictionary<string, object> parameters) where T : new()
        {
            var expanded = new Dictionary<string, object>();
            foreach (var parameter in parameters ?? new Dictionary<string, object>())
            {
                if (parameter.Value is IEnumerable list && !(parameter.Value is string))
                {
                    var names = list.Cast<object>().Select((v, i) => { expanded[parameter.Key + "_" + i] = v; return "?" + parameter.Key + "_" + i; }).ToList();
                    sql = sql.Replace("?" + parameter.Key, names.Count == 0 ? "NULL" : string.Join(", ", names));
                }
                else
                    expanded[parameter.Key] = parameter.Value;
            }

            var result = new List<T>();
            var map = GetRowMap<T>();
            ExecuteSqlQuery(this.context, sql, expanded, row =>
            {
                if (map != null)
                {
                    result.Add(map(row));
                    return false;
                }

                var item = new T();
                for (var i = 0; i < row.FieldCount; i++)
                {
                    var property = typeof(T).GetProperty(row.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property != null && property.CanWrite)
                        property.SetValue(item, ConvertValue(row.GetValue(i), property.PropertyType));
                }
                result.Add(item);
                return false;
            });
            return result;
        }

        private static void Read(DBManager db, string sql, IDictionary<string, object> parameters, Func<IDataReader, bool> onRow)
        {
            using (var reader = db.ExecuteReader(sql, parameters))
            {
                while (reader.Read())
                {
                    if (onRow(reader))
                        break;
                }
            }
        }

        #endregion

        #region Modules

        /// <summary>
        /// T's module sequence, from the static ModuleSequence that T itself declares; 0 when none.
        /// </summary>
        public static int GetModuleSequence<T>() where T : BOMObject
        {
            return GetModuleSequence(typeof(T));
        }

        public static int GetModuleSequence(BOMObject obj)
        {
            return GetModuleSequence(obj.GetType());
        }

        private static int GetModuleSequence(Type type)
        {
            var property = type.GetProperty("ModuleSequence", BindingFlags.Static | BindingFlags.Public);
            return property == null ? 0 : (int)property.GetValue(null);
        }

        /// <summary>
        /// The mapped properties of a record type with their fields, for the module's table.
        /// </summary>
        private class Mapping
        {
            public IMModule Module;
            public string Table;
            public List<Tuple<PropertyInfo, IMField>> Columns = new List<Tuple<PropertyInfo, IMField>>();
        }

        private Mapping GetMapping(Type type, RetrieveContext retrieveContext = null)
        {
            var sequence = GetModuleSequence(type);
            var module = this.context.MetaData.Modules.GetModuleBySequence(sequence)
                ?? throw new InvalidOperationException(string.Format("No module {0} for {1}.", sequence, type.Name));
            var mapping = new Mapping { Module = module, Table = "\"" + module.TableName + "\"" };
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<ModuleFieldAttribute>();
                if (attribute == null)
                    continue;
                if (retrieveContext?.Fields != null && !retrieveContext.Fields.Contains(attribute.Sequence))
                    continue;
                if (retrieveContext?.ExcludeFields != null && retrieveContext.ExcludeFields.Contains(attribute.Sequence))
                    continue;
                var field = module.Fields.GetFieldBySequence(attribute.Sequence);
                if (field != null && !field.IsVirtual)
                    mapping.Columns.Add(Tuple.Create(property, field));
            }
            return mapping;
        }

        #endregion

        #region Records

        /// <summary>
        /// The first record matching the filter, or null.
        /// </summary>
        public T RetrieveObject<T>(string filter, RetrieveContext context = null) where T : BOMObject
        {
            return this.RetrieveObjects<T>(filter, context).FirstOrDefault();
        }

        /// <summary>
        /// The record with that sequence, or null.
        /// </summary>
        public T RetrieveObject<T>(int sequence, RetrieveContext context = null) where T : BOMObject
        {
            return this.RetrieveObject<T>(string.Format(FilterFormat, SequenceColumn, sequence), context);
        }

        /// <summary>
        /// The records matching the filter (all when it is empty), in the order it gives.
        /// </summary>
        public List<T> RetrieveObjects<T>(string filter = null, RetrieveContext context = null) where T : BOMObject
        {
            var mapping = this.GetMapping(typeof(T), context);
            var columns = new[] { Quote(SequenceColumn) }.Concat(mapping.Columns.Select(c => Quote(c.Item2.name))).Distinct();
            var sql = "SELECT " + string.Join(", ", columns) + " FROM " + mapping.Table + Where(filter);
            var result = new List<T>();
            Read(this.Db, sql, null, row =>
            {
                var record = Activator.CreateInstance<T>();
                record.Id = Convert.ToInt32(row.GetValue(0));
                foreach (var column in mapping.Columns)
                    column.Item1.SetValue(record, ConvertValue(row[column.Item2.name], column.Item1.PropertyType));
                result.Add(record);
                return false;
            });
            return result;
        }

        /// <summary>
        /// Records of any module as column values.
        /// </summary>
        public List<DataObject> RetrieveObjects(int moduleSequence, RetrieveContext context, string filter)
        {
            var module = this.context.MetaData.Modules.GetModuleBySequence(moduleSequence);
            var fields = module.Fields.Where(f => !f.IsVirtual
                && (context?.Fields == null || context.Fields.Contains(f.Sequence))
                && (context?.ExcludeFields == null || !context.ExcludeFields.Contains(f.Sequence)));
            var sql = "SELECT " + string.Join(", ", fields.Select(f => Quote(f.name)).DefaultIfEmpty("*")) + " FROM " + Quote(module.TableName) + Where(filter);
            var result = new List<DataObject>();
            Read(this.Db, sql, null, row =>
            {
                var record = new DataObject();
                for (var i = 0; i < row.FieldCount; i++)
                    record[row.GetName(i)] = row.IsDBNull(i) ? null : row.GetValue(i);
                result.Add(record);
                return false;
            });
            return result;
        }

        /// <summary>
        /// Saves the record: a new one (Id 0) is inserted with the next sequence, an existing one
        /// updated; a copy (vParams naming the source in CopySourceParam) is always inserted. The merge
        /// object's column values are saved over the record's. Returns the saved record read back.
        /// </summary>
        public T PersistObject<T>(T obj, MData vParams = null, MData vOptions = null, DataObject mergeDataObject = null) where T : BOMObject
        {
            var sequence = IsCopy(vParams) ? 0 : this.KeyOf(obj);
            if (sequence == 0)
                sequence = this.Insert(obj, mergeDataObject, vParams);
            else if (this.Update(obj, mergeDataObject) == 0)
                this.Insert(obj, mergeDataObject, vParams, sequence);

            return this.RetrieveObject<T>(sequence);
        }

        public T PersistObject<T>(T obj, PersistContext context) where T : BOMObject
        {
            return this.PersistObject(obj, context?.Params, context?.Options);
        }

        /// <summary>
        /// Saves the record as a new one, whatever its Id.
        /// </summary>
        public T CreateObject<T>(T obj, MData vParams = null, MData vOptions = null) where T : BOMObject
        {
            return this.RetrieveObject<T>(this.Insert(obj, null, vParams));
        }

        /// <summary>
        /// Saves an existing record and returns it read back.
        /// </summary>
        public T UpdateObject<T>(T obj) where T : BOMObject
        {
            this.Update(obj, null);
            return this.RetrieveObject<T>(obj.Id);
        }

        public void DeleteObjects<T>(string filter) where T : BOMObject
        {
            this.Db.ExecuteNonQuery("DELETE FROM " + this.GetMapping(typeof(T)).Table + Where(filter));
        }

        public void DeleteObjects<T>(IList<int> ids, MData vParams = null, MData vOptions = null) where T : BOMObject
        {
            if (ids == null || ids.Count == 0)
                return;
            this.DeleteObjects<T>(string.Format("{0} IN ({1})", Quote(SequenceColumn), string.Join(", ", ids)));
        }

        private int Insert(BOMObject obj, DataObject merge, MData vParams, int sequence = 0)
        {
            var mapping = this.GetMapping(obj.GetType());
            if (sequence == 0)
                sequence = this.NextSequence(mapping.Table);

            var values = this.Values(obj, mapping, merge);
            values[SequenceColumn] = sequence;
            this.InsertRow(mapping.Table, values);
            this.CopyChildren(mapping.Module, vParams, sequence);
            return sequence;
        }

        /// <summary>
        /// The sequence a new row of the (quoted) table gets: one past the highest.
        /// </summary>
        private int NextSequence(string table)
        {
            var max = this.Db.ExecuteScalar("SELECT MAX(" + Quote(SequenceColumn) + ") FROM " + table);
            return (max == null ? 0 : Convert.ToInt32(max)) + 1;
        }

        /// <summary>
        /// Inserts a row of column values into the (quoted) table.
        /// </summary>
        private void InsertRow(string table, IDictionary<string, object> values)
        {
            var names = values.Keys.ToList();
            this.Db.ExecuteNonQuery(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table,
                string.Join(", ", names.Select(Quote)), string.Join(", ", names.Select((n, i) => "?P" + i))),
                names.Select((n, i) => new { n, i }).ToDictionary(x => "P" + x.i, x => values[x.n]));
        }

        private int Update(BOMObject obj, DataObject merge)
        {
            var mapping = this.GetMapping(obj.GetType());
            var values = this.Values(obj, mapping, merge);
            values.Remove(SequenceColumn);
            var names = values.Keys.ToList();
            var parameters = names.Select((n, i) => new { n, i }).ToDictionary(x => "P" + x.i, x => values[x.n]);
            parameters["ID"] = this.KeyOf(obj);
            return this.Db.ExecuteNonQuery(string.Format("UPDATE {0} SET {1} WHERE {2} = ?ID", mapping.Table,
                string.Join(", ", names.Select((n, i) => Quote(n) + " = ?P" + i)), Quote(SequenceColumn)), parameters);
        }

        /// <summary>
        /// The record's sequence: its Id, else the value of a property mapped to the SEQUENCE column.
        /// </summary>
        private int KeyOf(BOMObject obj)
        {
            if (obj.Id != 0)
                return obj.Id;
            var key = this.GetMapping(obj.GetType()).Columns.FirstOrDefault(c => string.Equals(c.Item2.name, SequenceColumn, StringComparison.OrdinalIgnoreCase));
            return key == null ? 0 : Convert.ToInt32(key.Item1.GetValue(obj));
        }

        /// <summary>
        /// The record's column values to save, dates converted to server time when its settings ask.
        /// </summary>
        private Dictionary<string, object> Values(BOMObject obj, Mapping mapping, DataObject merge)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var column in mapping.Columns)
            {
                var value = column.Item1.GetValue(obj);
                if (value is DateTime date && obj.PersisterSettings.ConvertDateTimeToServer && date.Kind != DateTimeKind.Utc)
                    value = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), this.context.TimeZone);
                values[column.Item2.name] = value is Enum ? Convert.ToInt32(value) : value;
            }

            if (merge != null)
            {
                foreach (var item in merge)
                    values[item.Key] = item.Value;
            }
            return values;
        }

        #endregion

        #region Locks

        /// <summary>
        /// Takes the record's lock for the current user. WasLocked tells whether this user holds it;
        /// LockedBy who does.
        /// </summary>
        public void LockObject<T>(T obj) where T : BOMObject
        {
            var user = this.context.CurrentUser.name;
            var key = this.LockKey(obj);
            var holder = Convert.ToString(this.Db.ExecuteScalar("SELECT LOCKEDBY FROM NAMSYSLOCKS WHERE MODULESEQ = ?MODULESEQ AND RECORDSEQ = ?RECORDSEQ", key));
            if (string.IsNullOrEmpty(holder))
            {
                key["LOCKEDBY"] = user;
                key["LOCKTIME"] = DateTime.UtcNow;
                this.Db.ExecuteNonQuery("INSERT INTO NAMSYSLOCKS (MODULESEQ, RECORDSEQ, LOCKEDBY, LOCKTIME) VALUES (?MODULESEQ, ?RECORDSEQ, ?LOCKEDBY, ?LOCKTIME)", key);
                holder = user;
                obj.WasAlreadyLockedBySelf = false;
            }
            else
                obj.WasAlreadyLockedBySelf = string.Equals(holder, user, StringComparison.OrdinalIgnoreCase);

            obj.WasLocked = string.Equals(holder, user, StringComparison.OrdinalIgnoreCase);
            obj.LockedBy = holder;
        }

        /// <summary>
        /// Releases the record's lock if the current user holds it.
        /// </summary>
        public void UnlockObject<T>(T obj) where T : BOMObject
        {
            var key = this.LockKey(obj);
            key["LOCKEDBY"] = this.context.CurrentUser.name;
            this.Db.ExecuteNonQuery("DELETE FROM NAMSYSLOCKS WHERE MODULESEQ = ?MODULESEQ AND RECORDSEQ = ?RECORDSEQ AND LOCKEDBY = ?LOCKEDBY", key);
            obj.WasLocked = false;
            obj.WasAlreadyLockedBySelf = false;
            obj.LockedBy = null;
        }

        private Dictionary<string, object> LockKey(BOMObject obj)
        {
            return new Dictionary<string, object> { { "MODULESEQ", GetModuleSequence(obj) }, { "RECORDSEQ", obj.Id } };
        }

        #endregion

        #region Values

        /// <summary>
        /// A server (UTC) time in the user's time zone.
        /// </summary>
        public DateTime ToClientDateTime(DateTime dateTime)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc), this.context.TimeZone);
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 (UTC) as a date.
        /// </summary>
        public static DateTime ConvertLongValueToDateTime(long milliseconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// A date as SQL text for a filter.
        /// </summary>
        public static string GetFilterClauseForDates(DateTime dateTime)
        {
            return "'" + dateTime.ToString(DateFormat, CultureInfo.InvariantCulture) + "'";
        }

        private static string Quote(string name) => "\"" + name + "\"";

        /// <summary>
        /// The filter as a WHERE clause; a filter of only an ORDER BY is appended as it is.
        /// </summary>
        private static string Where(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return "";
            return filter.TrimStart().StartsWith("ORDER BY", StringComparison.OrdinalIgnoreCase) ? " " + filter : " WHERE " + filter;
        }

        /// <summary>
        /// A column value as a value of the property's type.
        /// </summary>
        internal static object ConvertValue(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt32(value, CultureInfo.InvariantCulture));
            if (target == typeof(bool))
                return value is string text ? text == "1" || bool.TryParse(text, out var flag) && flag : Convert.ToInt64(value) != 0;
            if (target == typeof(DateTime))
                return value is string date ? DateTime.Parse(date, CultureInfo.InvariantCulture) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            if (target == typeof(Guid))
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(Convert.ToString(value));
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        #endregion
    }

    public static class MDataExtensions
    {
        /// <summary>
        /// Name and value pairs as an MData.
        /// </summary>
        public static MData ToMData(this IEnumerable<Tuple<string, object>> items)
        {
            var data = new MData();
            foreach (var item in items)
                data[item.Item1] = item.Item2;
            return data;
        }
    }
}
