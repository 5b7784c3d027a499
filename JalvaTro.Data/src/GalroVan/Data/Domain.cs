/*
 * Holds domain (account) settings as the app uses them: owner, default company role, company
 * address and billing contact, billing mode and trial state, module switches, and a blacklist of
 * file types. Billing mode and expiration are typed enums here, whereas the response model carries
 * them as nullable ints.
 */
using System;
using System.Collections.Generic;
using JalvaTro.Data.Models;
using Newtonsoft.Json;
using static JalvaTro.Data.BillingEnum;

namespace GalroVan.Data
{
    public class Domain : BaseModel
    {
        public Domain() { }

        public string Name { get; set; }
        
        public string DisplayName { get; set; }
        
        public string OwnerName { get; set; }

        public string OwnerDisplayName { get; set; }

        /// <summary>
        /// Counterpart of the response's JSON "default" flag.
        /// </summary>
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
        /// Non-nullable, so it always holds some value, even when the response carried no billing
        /// mode.
        /// </summary>
        public BillingMode BillingMode { get; set; }

        public string BillingModeName { get; set; }

        public BillingModeExpiration BillingModeExpiration { get; set; }

        public DateTime? TrialEndDate { get; set; }

        public bool? DiariesModuleActive { get; set; }

        public bool? TicketsModuleActive { get; set; }

        public int? EntryPermissions { get; set; }

        public bool? CanCreateProject { get; set; }

        public bool? HasCompanyLogo { get; set; }

        /// <summary>
        /// Kept as a list here, while DomainOfflineModel stores the same data as one string.
        /// </summary>
        public List<string> FileTypesBlackList { get; set; }
    }
}
