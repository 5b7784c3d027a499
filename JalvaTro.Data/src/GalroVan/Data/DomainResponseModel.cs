/*
 * Deserialization target for one domain in the server's JSON, with each property bound to a
 * camelCase name. Newtonsoft.Json fills properties marked with JsonProperty even when their
 * setters are private, so DisplayName, OwnerName, OwnerDisplayName and CompanyBillingCurrencyName
 * come only from JSON and cannot be assigned by other code. Nearly all value fields are nullable,
 * so a key missing from the payload gives null rather than a default.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalroVan.Data
{
    public class DomainResponseModel
    {
        public DomainResponseModel() { }

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Private setter: only the JSON deserializer sets this.
        /// </summary>
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; private set; }

        [JsonProperty(PropertyName = "ownerName")]
        public string OwnerName { get; private set; }

        [JsonProperty(PropertyName = "ownerDisplayName")]
        public string OwnerDisplayName { get; private set; }

        /// <summary>
        /// The JSON key is "default", a C# keyword, so the property carries another name.
        /// </summary>
        [JsonProperty(PropertyName = "default")]
        public bool? DefaultProperty { get; set; }

        [JsonProperty(PropertyName = "defaultCompanyRole")]
        public int? DefaultCompanyRole { get; set; }

        [JsonProperty(PropertyName = "defaultCompanyRoleName")]
        public string DefaultCompanyRoleName { get; set; }

        [JsonProperty(PropertyName = "companyIdentificationNumber")]
        public string CompanyIdentificationNumber { get; set; }

        [JsonProperty(PropertyName = "companyVatIdentificationNumber")]
        public string CompanyVatIdentificationNumber { get; set; }

        [JsonProperty(PropertyName = "companyName")]
        public string CompanyName { get; set; }

        [JsonProperty(PropertyName = "companyStreet")]
        public string CompanyStreet { get; set; }

        [JsonProperty(PropertyName = "companyTown")]
        public string CompanyTown { get; set; }

        [JsonProperty(PropertyName = "companyZip")]
        public string CompanyZip { get; set; }

        [JsonProperty(PropertyName = "companyCountry")]
        public string CompanyCountry { get; set; }

        [JsonProperty(PropertyName = "companyCountryName")]
        public string CompanyCountryName { get; set; }

        [JsonProperty(PropertyName = "companyBusinessRegister")]
        public string CompanyBusinessRegister { get; set; }

        [JsonProperty(PropertyName = "companyBillingPersonFirstName")]
        public string CompanyBillingPersonFirstName { get; set; }

        [JsonProperty(PropertyName = "companyBillingPersonLastName")]
        public string CompanyBillingPersonLastName { get; set; }

        [JsonProperty(PropertyName = "companyBillingEmail")]
        public string CompanyBillingEmail { get; set; }

        [JsonProperty(PropertyName = "companyBillingCurrency")]
        public int? CompanyBillingCurrency { get; set; }

        /// <summary>
        /// Private setter, like the owner and display names, so only deserialization writes it.
        /// </summary>
        [JsonProperty(PropertyName = "companyBillingCurrencyName")]
        public string CompanyBillingCurrencyName { get; private set; }

        /// <summary>
        /// Raw int here; Domain and DomainOfflineModel hold it as BillingEnum.BillingMode. A
        /// missing key stays null and needs handling before that conversion.
        /// </summary>
        [JsonProperty(PropertyName = "billingMode")]
        public int? BillingMode { get; set; }

        [JsonProperty(PropertyName = "billingModeName")]
        public string BillingModeName { get; set; }

        /// <summary>
        /// Same treatment as BillingMode: a nullable int here, a BillingEnum type in the domain
        /// models.
        /// </summary>
        [JsonProperty(PropertyName = "billingModeExpiration")]
        public int? BillingModeExpiration { get; set; }

        [JsonProperty(PropertyName = "trialEndDate")]
        public DateTime? TrialEndDate { get; set; }

        [JsonProperty(PropertyName = "diariesModuleActive")]
        public bool? DiariesModuleActive { get; set; }

        [JsonProperty(PropertyName = "ticketsModuleActive")]
        public bool? TicketsModuleActive { get; set; }

        [JsonProperty(PropertyName = "entryPermissions")]
        public int? EntryPermissions { get; set; }

        [JsonProperty(PropertyName = "canCreateProject")]
        public bool? CanCreateProject { get; set; }

        [JsonProperty(PropertyName = "hasCompanyLogo")]
        public bool? HasCompanyLogo { get; set; }

        /// <summary>
        /// Arrives as a JSON array; the offline model keeps it as one string.
        /// </summary>
        [JsonProperty(PropertyName = "fileTypesBlackList")]
        public IList<string> FileTypesBlackList { get; set; }
    }
}
