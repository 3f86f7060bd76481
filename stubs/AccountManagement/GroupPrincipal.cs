// Stand-in for System.DirectoryServices.AccountManagement.GroupPrincipal, absent from Mono: a
// group of the directory (an entry of object class group) and its members, read over LDAP from
// the group's member attribute.
using System.Collections.Generic;
using Novell.Directory.Ldap;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A group found in a <see cref="PrincipalContext"/>.
    /// </summary>
    public class GroupPrincipal : Principal
    {
        /// <summary>
        /// Creates the principal for the group entry with the given DN.
        /// </summary>
        /// <param name="context">The context the group was read from.</param>
        /// <param name="distinguishedName">The entry's DN.</param>
        internal GroupPrincipal(PrincipalContext context, string distinguishedName) : base(context, distinguishedName)
        {
        }

        /// <summary>
        /// Finds the group whose DN, sAMAccountName, cn or userPrincipalName is the given value.
        /// </summary>
        /// <param name="context">The context to search.</param>
        /// <param name="identityValue">The DN (any value containing '=') or name of the group.</param>
        /// <returns>The group, or null when none has that identity.</returns>
        /// <exception cref="MultipleMatchesException">More than one group has that name.</exception>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            LdapConnection connection = context.Open();
            try
            {
                List<LdapEntry> entries = new List<LdapEntry>();
                if (identityValue.IndexOf('=') >= 0)
                {
                    try
                    {
                        LdapEntry entry = connection.Read(identityValue, new string[] { "objectClass" });
                        if (HasClass(entry, "group"))
                        {
                            entries.Add(entry);
                        }
                    }
                    catch (LdapException ex) when (ex.ResultCode == LdapException.NO_SUCH_OBJECT)
                    {
                    }
                }
                else
                {
                    string value = PrincipalContext.EscapeFilterValue(identityValue);
                    entries = context.Search(connection, $"(&(objectClass=group)(|(sAMAccountName={value})(cn={value})(userPrincipalName={value})))", new string[] { "objectClass" });
                }

                if (entries.Count > 1)
                {
                    throw new MultipleMatchesException($"{entries.Count} groups match '{identityValue}'.");
                }
                return entries.Count == 0 ? null : new GroupPrincipal(context, entries[0].DN);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Lists the group's members: users as <see cref="UserPrincipal"/>; nested groups as
        /// <see cref="GroupPrincipal"/>, or, when recursive, their own members in their place.
        /// Each member is listed once; members whose entry is missing or that are neither user
        /// nor group (contacts, computers) are left out.
        /// </summary>
        /// <param name="recursive">Whether to replace nested groups by their members.</param>
        /// <returns>The members.</returns>
        public PrincipalSearchResult<Principal> GetMembers(bool recursive)
        {
            LdapConnection connection = this.Context.Open();
            try
            {
                List<Principal> members = new List<Principal>();
                HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { this.DistinguishedName };
                this.AddMembers(connection, this.DistinguishedName, recursive, members, seen);
                return new PrincipalSearchResult<Principal>(members);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Adds the members of one group to the list, going into nested groups when recursive.
        /// </summary>
        /// <param name="connection">An open connection.</param>
        /// <param name="groupDistinguishedName">The group's DN.</param>
        /// <param name="recursive">Whether to go into nested groups.</param>
        /// <param name="members">The list being filled.</param>
        /// <param name="seen">DNs already listed or entered, as the server returns them.</param>
        private void AddMembers(LdapConnection connection, string groupDistinguishedName, bool recursive, List<Principal> members, HashSet<string> seen)
        {
            LdapAttribute memberAttribute = connection.Read(groupDistinguishedName, new string[] { "member" }).getAttribute("member");
            if (memberAttribute == null)
            {
                return;
            }
            foreach (string memberDistinguishedName in memberAttribute.StringValueArray)
            {
                LdapEntry entry;
                try
                {
                    entry = connection.Read(memberDistinguishedName, new string[] { "objectClass" });
                }
                catch (LdapException ex) when (ex.ResultCode == LdapException.NO_SUCH_OBJECT)
                {
                    continue;
                }
                if (!seen.Add(entry.DN))
                {
                    continue;
                }

                if (HasClass(entry, "group"))
                {
                    if (recursive)
                    {
                        this.AddMembers(connection, entry.DN, true, members, seen);
                    }
                    else
                    {
                        members.Add(new GroupPrincipal(this.Context, entry.DN));
                    }
                }
                else if (HasClass(entry, "user") && !HasClass(entry, "computer"))
                {
                    members.Add(new UserPrincipal(this.Context, entry.DN));
                }
            }
        }

        /// <summary>
        /// Tells whether an entry's objectClass values include the given class.
        /// </summary>
        private static bool HasClass(LdapEntry entry, string objectClass)
        {
            LdapAttribute classes = entry.getAttribute("objectClass");
            if (classes != null)
            {
                foreach (string value in classes.StringValueArray)
                {
                    if (string.Equals(value, objectClass, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
