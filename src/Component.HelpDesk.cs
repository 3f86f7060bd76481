using System;
using SDE.Data;

namespace TrackIt.Core.BLL
{
    public partial class Component
    {
        /// <summary>
        /// The save parameter naming the record a new record is a copy of; the save copies that
        /// record's children to the new one.
        /// </summary>
        public const string KeyColumnSequenceCopy = TrackIt.Core.DAL.DataAccess.DataAccess.CopySourceParam;

        /// <summary>
        /// Runs the work on one connection in a transaction, committed when the work ends and
        /// rolled back when it throws.
        /// </summary>
        protected void InRemoteTransaction(Action<DataIterator> work)
        {
            using (var manager = TrackIt.Core.DAL.DataAccess.DataAccess.GetDbManager(this.ApplicationContext, true))
            using (var transaction = manager.dbConnection.BeginTransaction())
            {
                work(new DataIterator(manager, transaction));
                transaction.Commit();
            }
        }
    }
}
