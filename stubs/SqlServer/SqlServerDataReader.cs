// Stand-in for SQL Server's data reader (System.Data.SqlClient.SqlDataReader), the product's
// database, which can't be had here: it reads a Mono.Data.Sqlite result and gives integers the
// width SQL Server gives them (INT and INTEGER columns and counts are Int32; BIGINT is Int64).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// A forward-only reader of the SQL Server stand-in. Columns declared DATETIME read as
    /// DateTime, BIT as bool, BIGINT as long, other whole numbers as int (when they fit).
    /// </summary>
    public sealed class SqlServerDataReader : DbDataReader
    {
        private readonly SqliteDataReader inner;

        internal SqlServerDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public override int Depth
        {
            get { return this.inner.Depth; }
        }

        public override int FieldCount
        {
            get { return this.inner.FieldCount; }
        }

        public override bool HasRows
        {
            get { return this.inner.HasRows; }
        }

        public override bool IsClosed
        {
            get { return this.inner.IsClosed; }
        }

        public override int RecordsAffected
        {
            get { return this.inner.RecordsAffected; }
        }

        public override object this[int ordinal]
        {
            get { return this.GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return this.GetValue(this.GetOrdinal(name)); }
        }

        public override bool Read()
        {
            return this.inner.Read();
        }

        public override bool NextResult()
        {
            return this.inner.NextResult();
        }

        public override void Close()
        {
            this.inner.Close();
        }

        public override DataTable GetSchemaTable()
        {
            return this.inner.GetSchemaTable();
        }

        public override string GetName(int ordinal)
        {
            return this.inner.GetName(ordinal);
        }

        public override int GetOrdinal(string name)
        {
            return this.inner.GetOrdinal(name);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return this.inner.GetDataTypeName(ordinal);
        }

        public override Type GetFieldType(int ordinal)
        {
            var type = this.inner.GetFieldType(ordinal);
            return type == typeof(long) && !this.IsBigInt(ordinal) ? typeof(int) : type;
        }

        /// <summary>
        /// The value, with a whole number narrowed to int unless its column is BIGINT.
        /// </summary>
        public override object GetValue(int ordinal)
        {
            var value = this.inner.GetValue(ordinal);
            if (value is long && !this.IsBigInt(ordinal))
            {
                var number = (long)value;
                if (number >= int.MinValue && number <= int.MaxValue)
                    return (int)number;
            }

            return value;
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, this.FieldCount);
            for (var i = 0; i < count; i++)
                values[i] = this.GetValue(i);
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            return this.inner.IsDBNull(ordinal);
        }

        /// <summary>
        /// Every typed getter here converts whatever value the column holds through Convert, so a
        /// text number read with GetInt32 or an int read with GetInt64 succeeds, where
        /// SqlDataReader throws InvalidCastException unless the column already has that type.
        /// </summary>
        public override bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return this.inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override char GetChar(int ordinal)
        {
            return Convert.ToChar(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return this.inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        /// <summary>
        /// Text is parsed as a date here, which SqlDataReader never does: it throws
        /// InvalidCastException for a column that is not a date type.
        /// </summary>
        public override DateTime GetDateTime(int ordinal)
        {
            var value = this.GetValue(ordinal);
            return value is string ? DateTime.Parse((string)value, CultureInfo.InvariantCulture) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override Guid GetGuid(int ordinal)
        {
            var value = this.GetValue(ordinal);
            return value is Guid ? (Guid)value : new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A NULL column gives an empty string here, as Convert.ToString turns DBNull into one,
        /// while SqlDataReader throws SqlNullValueException; the other converting getters throw
        /// InvalidCastException on NULL instead.
        /// </summary>
        public override string GetString(int ordinal)
        {
            return Convert.ToString(this.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.inner.Dispose();

            base.Dispose(disposing);
        }

        private bool IsBigInt(int ordinal)
        {
            return (this.inner.GetDataTypeName(ordinal) ?? string.Empty).IndexOf("BIGINT", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
