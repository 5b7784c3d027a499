/*
 * Stores a domain's settings for offline use, with the same fields as Domain built on
 * BaseOfflineModel. The file-type blacklist is held as a single string instead of a list, so it
 * can be stored in one column. How that string is joined and split is decided outside this class.
 */
using System;
using JalvaTro.Data;
using JalvaTro.Data.Models;

namespace GalroVan.Data
{
    public class DomainOfflineModel : BaseOfflineModel
    {
        public DomainOfflineModel() { }

        public string Name { get; set; }
        
        public string DisplayName { get; set; }
        
        public string OwnerName { get; set; }

        public string OwnerDisplayName { get; set; }

        public bool? DefaultProperty { get; set; }
        
        public int? DefaultCompanyRole { get; set; }

        public string DefaultCompanyRoleName { get; set; }

        public string CompanyIdentificationNumber { get; set; }

        public string CompanyVatIdentificationNumber { get; set; }

        public string CompanyName { get; set; }

        public string CompanyStreet { get; set; }

        public string CompanyTown { get; set; }

        public string CompanyZip { get; set; }

        public string CompanyCountry { get; set; }

        public string CompanyCountryName { get; set; }

        public string CompanyBusinessRegister { get; set; }

        public string CompanyBillingPersonFirstName { get; set; }

        public string CompanyBillingPersonLastName { get; set; }

        public string CompanyBillingEmail { get; set; }

        public int? CompanyBillingCurrency { get; set; }

        public string CompanyBillingCurrencyName { get; set; }

        /// <summary>
        /// Uses the same BillingEnum types as Domain, so billing values copy across without a cast.
        /// </summary>
        public BillingEnum.BillingMode BillingMode { get; set; }

        public string BillingModeName { get; set; }

        public BillingEnum.BillingModeExpiration BillingModeExpiration { get; set; }

        public DateTime? TrialEndDate { get; set; }

        public bool? DiariesModuleActive { get; set; }

        public bool? TicketsModuleActive { get; set; }

        public int? EntryPermissions { get; set; }

        public bool? CanCreateProject { get; set; }

        public bool? HasCompanyLogo { get; set; }

        /// <summary>
        /// One string here stands in for Domain's List&lt;string&gt;.
        /// </summary>
        public string FileTypesBlackList { get; set; }
    }
}
