/*
 * Answers whether a user SID belongs to a group, or which built-in roles it holds, using three
 * sources: the Windows token, AccountManagement principal lookups, and WMI group associations.
 * LDAP and WMI results are cached per user for five minutes in static concurrent dictionaries, and
 * each cached lookup can be forced to refresh with invalidateCache. IsMemberOf compares SIDs
 * against a target group, and Translate maps SIDs of the form S-1-5-32-N to WindowsBuiltInRole
 * values.
 */
using Torritix.Obviria.FrameworkCore.Security;
using Torritix.Obviria.FrameworkCore.WMI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Security_Principal_SecurityIdentifier
    {
        /// <summary>
        /// Lifetime of each cached group list, counted from when it was built; expired entries are
        /// removed and rebuilt on the next lookup.
        /// </summary>
        private static readonly TimeSpan ABSOLUTE_EXPIRATION = TimeSpan.FromMinutes(5);
        /// <summary>
        /// LDAP cache keyed by the user SID; the WMI cache below is keyed by the translated account
        /// instead.
        /// </summary>
        private static readonly ConcurrentDictionary<SecurityIdentifier, LdapGroupInfo> _SecurityIdentifierToPrincipalInfoMap = new ConcurrentDictionary<SecurityIdentifier, LdapGroupInfo>();
        private static readonly ConcurrentDictionary<NTAccount, WmiGroupInfo> _AccountToGroupInfoMap = new ConcurrentDictionary<NTAccount, WmiGroupInfo>();

        public static bool IdentityIsMemberOf(this SecurityIdentifier securityIdentifier, WindowsBuiltInRole builtInRole)
        {
            // WindowsBuiltInRole values are relative IDs under the built-in domain, so
            // Administrator, 544, becomes S-1-5-32-544.
            return IsMemberOf(
                securityIdentifier,
                () => new SecurityIdentifier($"S-1-5-32-{Convert.ToInt32(builtInRole)}"),
                () => IdentityGetGroups(securityIdentifier),
                (item) => item
                );
        }

        public static bool IdentityIsMemberOf(this SecurityIdentifier securityIdentifier, WellKnownSidType wellKnownSidType)
        {
            return IsMemberOf(
                securityIdentifier,
                () => new SecurityIdentifier(wellKnownSidType, null),
                () => IdentityGetGroups(securityIdentifier),
                (item) => item
                );
        }

        /// <summary>
        /// Only groups under S-1-5-32- that match a defined WindowsBuiltInRole are kept; all other
        /// groups are dropped.
        /// </summary>
        public static IReadOnlyList<WindowsBuiltInRole> IdentityGetBuiltInRoles(this SecurityIdentifier securityIdentifier)
        {
            return Translate(
                IdentityGetGroups(securityIdentifier),
                (item) => item.Value
                );
        }

        public static bool LdapIsMemberOf(this SecurityIdentifier securityIdentifier, WindowsBuiltInRole builtInRole, SecurityIdentifier domainSecurityIdentifier, bool invalidateCache = false)
        {
            return IsMemberOf(
                securityIdentifier,
                () => new SecurityIdentifier($"S-1-5-32-{Convert.ToInt32(builtInRole)}"),
                () => LdapGetGroups(securityIdentifier, domainSecurityIdentifier, invalidateCache),
                (item) => item
                );
        }

        public static bool LdapIsMemberOf(this SecurityIdentifier securityIdentifier, WellKnownSidType wellKnownSidType, SecurityIdentifier domainSecurityIdentifier, bool invalidateCache = false)
        {
            // Unlike the token and WMI variants, the domain SID is passed, so domain-relative
            // types can be built.
            return IsMemberOf(
                securityIdentifier,
                () => new SecurityIdentifier(wellKnownSidType, domainSecurityIdentifier),
                () => LdapGetGroups(securityIdentifier, domainSecurityIdentifier, invalidateCache),
                (item) => item
                );
        }

        public static IReadOnlyList<WindowsBuiltInRole> LdapGetBuiltInRoles(this SecurityIdentifier securityIdentifier, SecurityIdentifier domainSecurityIdentifier, bool invalidateCache = false)
        {
            return Translate(
                LdapGetGroups(securityIdentifier, domainSecurityIdentifier, invalidateCache),
                (item) => item.Value
                );
        }

        public static bool WmiIsMemberOf(this SecurityIdentifier securityIdentifier, WindowsBuiltInRole builtInRole, bool invalidateCache = false)
        {
            // Roles are compared directly because the WMI cache holds SID strings; strings that
            // are not built-in role SIDs translate to null and never match.
            return WmiGetGroups(securityIdentifier, invalidateCache).Any((item) => Translate(item) == builtInRole);
        }

        public static bool WmiIsMemberOf(this SecurityIdentifier securityIdentifier, WellKnownSidType wellKnownSidType, bool invalidateCache = false)
        {
            return IsMemberOf(
                securityIdentifier,
                () => new SecurityIdentifier(wellKnownSidType, null),
                () => WmiGetGroups(securityIdentifier, invalidateCache),
                (item) => new SecurityIdentifier(item)
                );
        }

        public static IReadOnlyList<WindowsBuiltInRole> WmiGetBuiltInRoles(this SecurityIdentifier securityIdentifier, bool invalidateCache = false)
        {
            return Translate(
                WmiGetGroups(securityIdentifier, invalidateCache),
                (item) => item
                );
        }

        private static IList<SecurityIdentifier> IdentityGetGroups(this SecurityIdentifier securityIdentifier)
        {
            // The SID is translated to an account, then to its name@domain form to build a
            // WindowsIdentity; translation throws if the SID maps to no account.
            var windowsIdentity = new WindowsIdentity(((NTAccount)securityIdentifier.Translate(typeof(NTAccount))).GetUserPrincipalName());
            // Groups may be null, giving an empty list; each entry is translated to
            // SecurityIdentifier so it compares with the target SID.
            return windowsIdentity.Groups?.Select((item) => (SecurityIdentifier)item.Translate(typeof(SecurityIdentifier))).ToList() ?? new List<SecurityIdentifier>();
        }

        private static IList<SecurityIdentifier> LdapGetGroups(this SecurityIdentifier securityIdentifier, SecurityIdentifier domainSecurityIdentifier, bool invalidateCache = false)
        {
            // Removing the entry first forces the GetOrAdd below to rebuild it.
            if(invalidateCache)
            {
                _SecurityIdentifierToPrincipalInfoMap.TryRemove(securityIdentifier, out LdapGroupInfo _);
            }
            LdapGroupInfo groupInfo;
            // The loop repeats only when the entry has expired and this call removed it; if
            // another thread removed it first, TryRemove fails and the expired entry is returned.
            do
            {
                // Under contention GetOrAdd may run the factory more than once, but only one
                // result is stored and returned to callers.
                groupInfo = _SecurityIdentifierToPrincipalInfoMap.GetOrAdd(
                    securityIdentifier,
                    (key) =>
                    {
                        // The machine store is tried before the domain; any exception, such as no
                        // reachable domain, is swallowed and the next context is tried.
                        foreach(var contextType in new[] { ContextType.Machine, ContextType.Domain })
                        {
                            try
                            {
                                using(var context = new PrincipalContext(contextType))
                                using(var principal = UserPrincipal.FindByIdentity(context, IdentityType.Sid, securityIdentifier.Value))
                                {
                                    if(principal != null)
                                    {
                                        using(var groups = principal.GetGroups(context))
                                        {
                                            var groupList = new List<SecurityIdentifier>();
                                            foreach(var group in groups)
                                            {
                                                // Each group principal is disposed once its SID has
                                                // been read.
                                                using(group)
                                                {
                                                    groupList.Add(group.Sid);
                                                }
                                            }
                                            return new LdapGroupInfo(DateTime.UtcNow + ABSOLUTE_EXPIRATION, groupList);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                        // When neither context finds the user, an empty list is cached for the
                        // full lifetime, so the user stays groupless until expiry or
                        // invalidateCache.
                        return new LdapGroupInfo(DateTime.UtcNow + ABSOLUTE_EXPIRATION, new List<SecurityIdentifier>());
                    });

            } while(groupInfo.ExpireAfter < DateTime.UtcNow && _SecurityIdentifierToPrincipalInfoMap.TryRemove(securityIdentifier, out LdapGroupInfo _));
            return groupInfo.GroupList;
        }

        private static IList<string> WmiGetGroups(this SecurityIdentifier securityIdentifier, bool invalidateCache = false)
        {
            // The cache key is the account, so SID translation runs on every call, even on a cache
            // hit.
            var accountIdentifier = (NTAccount)securityIdentifier.Translate(typeof(NTAccount));
            if(invalidateCache)
            {
                _AccountToGroupInfoMap.TryRemove(accountIdentifier, out WmiGroupInfo _);
            }
            WmiGroupInfo groupInfo;
            // Same expiry and removal loop as in LdapGetGroups.
            do
            {
                groupInfo = _AccountToGroupInfoMap.GetOrAdd(accountIdentifier, (key) =>
                {
                    var userInfo = accountIdentifier.GetUserAccountInfo();
                    // The query matches Win32_GroupUser associations whose PartComponent names
                    // this user's account; Domain and Name are inserted into the query text as
                    // they are.
                    var groupSIdList = Win32_GroupUser.GetInstances($"PartComponent=\"Win32_UserAccount.Domain='{userInfo.Domain}',Name='{userInfo.Name}'\"");
                    var groupList = new List<string>();
                    foreach(var groupSId in groupSIdList)
                    {
                        using(groupSId)
                        using(var group = new Win32_Group(groupSId.GroupComponent))
                        {
                            // SIDs are kept as strings, which is why the WMI paths parse or
                            // translate each item.
                            groupList.Add(group.SID);
                        }
                    }
                    return new WmiGroupInfo(DateTime.UtcNow + ABSOLUTE_EXPIRATION, groupList);
                });
            } while(groupInfo.ExpireAfter < DateTime.UtcNow && _AccountToGroupInfoMap.TryRemove(accountIdentifier, out WmiGroupInfo _));
            return groupInfo.GroupList;
        }

        private static bool IsMemberOf<T>(this SecurityIdentifier securityIdentifier, Func<SecurityIdentifier> getSecurityIdentifier, Func<IList<T>> getGroupList, Func<T, SecurityIdentifier> translateItem)
        {
            // The target SID is built once before scanning, and Any stops at the first group equal
            // to it.
            var groupIdentifier = getSecurityIdentifier();
            return getGroupList().Any((item) => translateItem(item) == groupIdentifier);
        }

        private static IReadOnlyList<WindowsBuiltInRole> Translate<T>(IList<T> list, Func<T, string> getGroupSid)
        {
            var roleList = new List<WindowsBuiltInRole>();
            foreach(var item in list)
            {
                var role = Translate(getGroupSid(item));
                if(role != null)
                {
                    roleList.Add(role.Value);
                }
            }
            return roleList.AsReadOnly();
        }

        private static WindowsBuiltInRole? Translate(string groupSid)
        {
            // For example S-1-5-32-544 parses to 544, defined as Administrator, while S-1-5-32-999
            // or a SID outside S-1-5-32- yields null.
            if(groupSid != null && groupSid.StartsWith("S-1-5-32-") && int.TryParse(groupSid.Substring("S-1-5-32-".Length), out int role) && Enum.IsDefined(typeof(WindowsBuiltInRole), role))
            {
                return (WindowsBuiltInRole)role;
            }
            return null;
        }

        /// <summary>
        /// Cache entry pairing a group list with the UTC time after which it counts as expired.
        /// </summary>
        private sealed class LdapGroupInfo
        {
            public DateTime ExpireAfter { get; }
            public IList<SecurityIdentifier> GroupList { get; }
            public LdapGroupInfo(DateTime expireAfter, IList<SecurityIdentifier> groupList)
            {
                this.ExpireAfter = expireAfter;
                this.GroupList = groupList;
            }
        }

        /// <summary>
        /// WMI counterpart of LdapGroupInfo, holding group SIDs as strings.
        /// </summary>
        private sealed class WmiGroupInfo
        {
            public DateTime ExpireAfter { get; }
            public IList<string> GroupList { get; }
            public WmiGroupInfo(DateTime expireAfter, IList<string> groupList)
            {
                this.ExpireAfter = expireAfter;
                this.GroupList = groupList;
            }
        }
    }
}
