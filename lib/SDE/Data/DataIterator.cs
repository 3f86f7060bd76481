using System;
using System.Data;

namespace SDE.Data
{
    /// <summary>
    /// Reads query results on a connection inside its open transaction.
    /// </summary>
    public class DataIterator
    {
        private readonly DBManager manager;
        private readonly IDbTransaction transaction;

        public DataIterator(DBManager manager, IDbTransaction transaction)
        {
            this.manager = manager;
            this.transaction = transaction;
        }

        /// <summary>
        /// Hands each row of the query to onRow until it returns true.
        /// </summary>
        public void GetDataIterator(string sql, Func<IDataReader, bool> onRow)
        {
            using (var command = this.manager.CreateDBCommand(sql))
            {
                command.Transaction = this.transaction;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read() && !onRow(reader))
                    {
                    }
                }
            }
        }
    }
}
