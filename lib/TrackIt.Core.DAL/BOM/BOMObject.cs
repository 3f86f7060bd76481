using System;
using System.Collections.Generic;

namespace TrackIt.Core.DAL.BOM
{
    /// <summary>
    /// A record of a module. Each record class declares its own public static int ModuleSequence
    /// and marks its properties with the field sequence they map to; the record's id is the
    /// module table's SEQUENCE column.
    /// </summary>
    [Serializable]
    public abstract class BOMObject
    {
        /// <summary>
        /// The record's sequence; 0 for a record not saved yet.
        /// </summary>
        public int Id { get; set; }

        public bool IsNew => this.Id == 0;

        /// <summary>
        /// Whether this session holds the record's lock.
        /// </summary>
        public bool WasLocked { get; set; }

        /// <summary>
        /// Whether the lock was already held by this user before the last lock request.
        /// </summary>
        public bool WasAlreadyLockedBySelf { get; set; }

        /// <summary>
        /// The user who holds the record's lock.
        /// </summary>
        public string LockedBy { get; set; }

        public PersisterSettings PersisterSettings { get; } = new PersisterSettings();

        /// <summary>
        /// A copy of the record's values, with no lock.
        /// </summary>
        internal BOMObject CloneObject()
        {
            var copy = (BOMObject)this.MemberwiseClone();
            copy.WasLocked = false;
            copy.WasAlreadyLockedBySelf = false;
            copy.LockedBy = null;
            typeof(BOMObject).GetField("<PersisterSettings>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(copy, new PersisterSettings { ConvertDateTimeToServer = this.PersisterSettings.ConvertDateTimeToServer });
            return copy;
        }
    }

    /// <summary>
    /// How a record is saved.
    /// </summary>
    [Serializable]
    public class PersisterSettings
    {
        /// <summary>
        /// Whether date values are converted from the user's time zone to server time (UTC) when saved.
        /// </summary>
        public bool ConvertDateTimeToServer { get; set; } = true;
    }

    /// <summary>
    /// Marks a record property with the sequence of the module field (and so the column) it maps to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ModuleFieldAttribute : Attribute
    {
        public ModuleFieldAttribute(int sequence)
        {
            this.Sequence = sequence;
        }

        public int Sequence { get; }
    }

    /// <summary>
    /// A record of any module as column values by column name.
    /// </summary>
    [Serializable]
    public class DataObject : Dictionary<string, object>
    {
        public DataObject() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    public static class BOMObjectExtensions
    {
        /// <summary>
        /// A copy of the record, of the record's own type.
        /// </summary>
        public static T Clone<T>(this T record) where T : BOMObject
        {
            return (T)record.CloneObject();
        }
    }
}
