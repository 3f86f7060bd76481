/*
 * Declares data objects for departments, locations, user data, user sessions and barcode device
 * configurations. Each is a BOMObject with a static ModuleSequence naming its module, and its
 * properties are tagged with ModuleField numbers. The ModuleField enums name those field numbers.
 * The shorter Field enums expose the sequence and deleted-flag fields again under Id and
 * IsDisabled. Field 1 of each enum is the record's sequence, and no property here carries it
 * except UserData's.
 */
using System;

namespace TrackIt.Core.DAL.BOM.Application
{
    public enum DepartmentModuleField
    {
        dept_sequence = 1,
        dept_name = 2,
        dept_deleted_member = 3
    }

    public enum DepartmentField
    {
        /// <summary>
        /// These take the values 1 and 3 from the module enum, so a value of either enum casts to
        /// the same field number.
        /// </summary>
        Id = DepartmentModuleField.dept_sequence,
        IsDisabled = DepartmentModuleField.dept_deleted_member
    }

    /// <summary>
    /// A department (module 11).
    /// </summary>
    [Serializable]
    public class Department : BOMObject
    {
        /// <summary>
        /// Static, so the module number belongs to the type rather than to any instance.
        /// </summary>
        public static int ModuleSequence => 11;

        [ModuleField((int)DepartmentModuleField.dept_name)]
        public string Name { get; set; }

        [ModuleField((int)DepartmentModuleField.dept_deleted_member)]
        public bool Deleted { get; set; }
    }

    public enum LocationModuleField
    {
        loc_sequence = 1,
        loc_name = 2,
        loc_deleted_member = 3
    }

    public enum LocationField
    {
        Id = LocationModuleField.loc_sequence,
        IsDisabled = LocationModuleField.loc_deleted_member
    }

    /// <summary>
    /// A location (module 5).
    /// </summary>
    [Serializable]
    public class Location : BOMObject
    {
        public static int ModuleSequence => 5;

        [ModuleField((int)LocationModuleField.loc_name)]
        public string Name { get; set; }

        [ModuleField((int)LocationModuleField.loc_deleted_member)]
        public bool Deleted { get; set; }
    }

    public enum UserDataModuleField
    {
        user_sequence = 1,
        user_last_login = 2
    }

    /// <summary>
    /// A user's data; its sequence is the user's (module 901).
    /// </summary>
    [Serializable]
    public class UserData : BOMObject
    {
        public static int ModuleSequence => 901;

        /// <summary>
        /// UserData tags field 1 itself, so the stored user sequence is this record's own sequence
        /// field.
        /// </summary>
        [ModuleField((int)UserDataModuleField.user_sequence)]
        public int UserSequence { get; set; }

        [ModuleField((int)UserDataModuleField.user_last_login)]
        public DateTime? LastLoginDateTime { get; set; }
    }

    public enum UserTrackModuleField
    {
        ustra_sequence = 1,
        ustra_user_sequence = 2,
        ustra_refresh_token = 3,
        ustra_last_access = 4
    }

    /// <summary>
    /// A user's session (module 902).
    /// </summary>
    [Serializable]
    public class UserTrack : BOMObject
    {
        public static int ModuleSequence => 902;

        /// <summary>
        /// A session names its user in field 2, while field 1 holds the session's own sequence.
        /// </summary>
        [ModuleField((int)UserTrackModuleField.ustra_user_sequence)]
        public int UserSequence { get; set; }

        [ModuleField((int)UserTrackModuleField.ustra_refresh_token)]
        public string RefreshToken { get; set; }

        [ModuleField((int)UserTrackModuleField.ustra_last_access)]
        public DateTime? LastAccess { get; set; }
    }

    /// <summary>
    /// A barcode scanner's configuration (module 903).
    /// </summary>
    [Serializable]
    public class BarCodeDeviceConfiguration : BOMObject
    {
        public static int ModuleSequence => 903;

        /// <summary>
        /// These field numbers are written as bare numbers, with no enum naming them.
        /// </summary>
        [ModuleField(2)]
        public string Name { get; set; }

        [ModuleField(3)]
        public string Settings { get; set; }
    }
}
