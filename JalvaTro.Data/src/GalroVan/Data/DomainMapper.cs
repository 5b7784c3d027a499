/*
 * Copies workspace data between three shapes: the server reply model, the in-app Domain and the
 * offline record. Each static Map overload writes every field it knows onto the target the caller
 * passes in and returns that same object, so nothing is allocated except the blacklist list. Data
 * can move from reply to Domain, from Domain to offline record, and from offline record back to
 * Domain. Most fields are copied as they are; the billing fields are cast when read from the
 * reply, and FileTypesBlackList changes form, as a list in Domain and one comma-joined string in
 * the offline record. The class holds no state of its own.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JalvaTro.Data;

namespace GalroVan.Data
{
    /// <summary>
    /// Converts workspaces between the server reply, the in-app object and the offline record.
    /// </summary>
    public class DomainMapper
    {
        /// <summary>
        /// Fills target from a server reply and returns the same instance, so the caller's object
        /// is changed in place and a null target throws at the first assignment. Every listed field
        /// is overwritten, including with null strings from the reply, so values set earlier on
        /// target are not kept.
        /// </summary>
        public static Domain Map(Domain target, DomainResponseModel source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            // DisplayName is filled from the server's displayName in every overload, kept apart
            // from Name.
            target.DisplayName = source.DisplayName;
            target.OwnerName = source.OwnerName;
            target.OwnerDisplayName = source.OwnerDisplayName;
            target.DefaultProperty = source.DefaultProperty;
            target.DefaultCompanyRole = source.DefaultCompanyRole;
            target.DefaultCompanyRoleName = source.DefaultCompanyRoleName;
            target.CompanyIdentificationNumber = source.CompanyIdentificationNumber;
            target.CompanyVatIdentificationNumber = source.CompanyVatIdentificationNumber;
            target.CompanyName = source.CompanyName;
            target.CompanyStreet = source.CompanyStreet;
            target.CompanyTown = source.CompanyTown;
            target.CompanyZip = source.CompanyZip;
            target.CompanyCountry = source.CompanyCountry;
            target.CompanyCountryName = source.CompanyCountryName;
            target.CompanyBusinessRegister = source.CompanyBusinessRegister;
            target.CompanyBillingPersonFirstName = source.CompanyBillingPersonFirstName;
            target.CompanyBillingPersonLastName = source.CompanyBillingPersonLastName;
            target.CompanyBillingEmail = source.CompanyBillingEmail;
            target.CompanyBillingCurrency = source.CompanyBillingCurrency;
            target.CompanyBillingCurrencyName = source.CompanyBillingCurrencyName;
            // Casting a null int? to the enum throws InvalidOperationException, so a reply without
            // billingMode or billingModeExpiration fails the whole mapping.
            target.BillingMode = (BillingEnum.BillingMode)source.BillingMode;
            target.BillingModeName = source.BillingModeName;
            target.BillingModeExpiration = (BillingEnum.BillingModeExpiration)source.BillingModeExpiration;
            target.TrialEndDate = source.TrialEndDate;
            target.DiariesModuleActive = source.DiariesModuleActive;
            target.TicketsModuleActive = source.TicketsModuleActive;
            target.EntryPermissions = source.EntryPermissions;
            target.CanCreateProject = source.CanCreateProject;
            target.HasCompanyLogo = source.HasCompanyLogo;
            // Copies the list so later edits to the reply don't change the domain, and turns null
            // into an empty list.
            if (source.FileTypesBlackList != null)
            {
                target.FileTypesBlackList = new List<string>(source.FileTypesBlackList);
            } else
            {
                target.FileTypesBlackList = new List<string>();
            }
            
            // FileTypesBlackList is never null after this point, because both branches above
            // assign a list.
            return target;
        }

        /// <summary>
        /// Writes a Domain into the offline record and returns that record. A Domain built by
        /// either of the other overloads always has a non-null FileTypesBlackList, since both
        /// assign an empty list instead of null, so the join below doesn't throw for them.
        /// </summary>
        public static DomainOfflineModel Map(DomainOfflineModel target, Domain source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.DisplayName = source.DisplayName;
            target.OwnerName = source.OwnerName;
            target.OwnerDisplayName = source.OwnerDisplayName;
            target.DefaultProperty = source.DefaultProperty;
            target.DefaultCompanyRole = source.DefaultCompanyRole;
            target.DefaultCompanyRoleName = source.DefaultCompanyRoleName;
            target.CompanyIdentificationNumber = source.CompanyIdentificationNumber;
            target.CompanyVatIdentificationNumber = source.CompanyVatIdentificationNumber;
            target.CompanyName = source.CompanyName;
            target.CompanyStreet = source.CompanyStreet;
            target.CompanyTown = source.CompanyTown;
            target.CompanyZip = source.CompanyZip;
            target.CompanyCountry = source.CompanyCountry;
            target.CompanyCountryName = source.CompanyCountryName;
            target.CompanyBusinessRegister = source.CompanyBusinessRegister;
            target.CompanyBillingPersonFirstName = source.CompanyBillingPersonFirstName;
            target.CompanyBillingPersonLastName = source.CompanyBillingPersonLastName;
            target.CompanyBillingEmail = source.CompanyBillingEmail;
            target.CompanyBillingCurrency = source.CompanyBillingCurrency;
            target.CompanyBillingCurrencyName = source.CompanyBillingCurrencyName;
            target.BillingMode = source.BillingMode;
            target.BillingModeName = source.BillingModeName;
            target.BillingModeExpiration = source.BillingModeExpiration;
            target.TrialEndDate = source.TrialEndDate;
            target.DiariesModuleActive = source.DiariesModuleActive;
            target.TicketsModuleActive = source.TicketsModuleActive;
            target.EntryPermissions = source.EntryPermissions;
            target.CanCreateProject = source.CanCreateProject;
            target.HasCompanyLogo = source.HasCompanyLogo;
            // Stored as one comma-joined string, e.g. ["exe","bat"] becomes "exe,bat". An entry
            // that itself contains a comma comes back as two entries. A null list throws here.
            target.FileTypesBlackList = string.Join(",", source.FileTypesBlackList.Select(n => n.ToString()).ToArray());

            // An empty list joins to "", which the blank check in the overload below turns back
            // into an empty list, so an empty blacklist keeps its value through a save and reload.
            // A list such as ["exe","bat"] also comes back equal.
            return target;
        }

        /// <summary>
        /// Rebuilds a Domain from the offline record and returns target. The scalar fields pass
        /// through unchanged in this overload and in the one above, so a field added to Domain
        /// needs a line in both to be kept through storage, and a line in the first overload to be
        /// read from the server.
        /// </summary>
        public static Domain Map (Domain target, DomainOfflineModel source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.DisplayName = source.DisplayName;
            target.OwnerName = source.OwnerName;
            target.OwnerDisplayName = source.OwnerDisplayName;
            target.DefaultProperty = source.DefaultProperty;
            target.DefaultCompanyRole = source.DefaultCompanyRole;
            target.DefaultCompanyRoleName = source.DefaultCompanyRoleName;
            target.CompanyIdentificationNumber = source.CompanyIdentificationNumber;
            target.CompanyVatIdentificationNumber = source.CompanyVatIdentificationNumber;
            target.CompanyName = source.CompanyName;
            target.CompanyStreet = source.CompanyStreet;
            target.CompanyTown = source.CompanyTown;
            target.CompanyZip = source.CompanyZip;
            target.CompanyCountry = source.CompanyCountry;
            target.CompanyCountryName = source.CompanyCountryName;
            target.CompanyBusinessRegister = source.CompanyBusinessRegister;
            target.CompanyBillingPersonFirstName = source.CompanyBillingPersonFirstName;
            target.CompanyBillingPersonLastName = source.CompanyBillingPersonLastName;
            target.CompanyBillingEmail = source.CompanyBillingEmail;
            target.CompanyBillingCurrency = source.CompanyBillingCurrency;
            target.CompanyBillingCurrencyName = source.CompanyBillingCurrencyName;
            target.BillingMode = source.BillingMode;
            target.BillingModeName = source.BillingModeName;
            target.BillingModeExpiration = source.BillingModeExpiration;
            target.TrialEndDate = source.TrialEndDate;
            target.DiariesModuleActive = source.DiariesModuleActive;
            target.TicketsModuleActive = source.TicketsModuleActive;
            target.EntryPermissions = source.EntryPermissions;
            target.CanCreateProject = source.CanCreateProject;
            target.HasCompanyLogo = source.HasCompanyLogo;
            // Empty or blank text gives an empty list; Split on "" would otherwise give one empty
            // entry.
            if (!string.IsNullOrWhiteSpace(source.FileTypesBlackList)) {
                // Split keeps spaces and empty pieces: "exe, bat" gives "exe" and " bat", and
                // "exe,,bat" gives three entries, the middle one empty. The order of the entries
                // matches the order in which they were joined.
                target.FileTypesBlackList = new List<string>(source.FileTypesBlackList.Split(',').ToList());
            } else
            {
                // Reached for null, "" or whitespace-only text such as "  ", so a record that was
                // never given a blacklist still yields a usable empty list.
                target.FileTypesBlackList = new List<string>();
            }
            
            return target;
        }
    }
}
