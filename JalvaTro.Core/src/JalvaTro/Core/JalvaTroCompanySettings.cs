/*
 * Maps the single static Companny value to the server endpoints, sign-in redirect URIs, client id,
 * package identifiers and feature flags for that deployment. Each property re-reads Companny on
 * every get, so a change to Companny is seen by the next read and nothing is cached. Inside a
 * getter the Is* checks run in order and the first match wins; a company with no matching check
 * gets the final shared fallback. Companny holds one value at a time, so at most one check can
 * match and the order of the checks does not change the result.
 */
using System.Globalization;

namespace JalvaTro.Core
{
    public static class JalvaTroCompanySettings
    {
        /// <summary>
        /// Each flag compares against the current Companny on every read, so it follows later
        /// assignments to Companny.
        /// </summary>
        public static bool IsDefaultCompany => Companny == AppCompanies.Default;
        public static bool IsDevelCompany => Companny == AppCompanies.Devel;
        public static bool IsLPCompany => Companny == AppCompanies.LP;
        public static bool IsDRALETOCompany => Companny == AppCompanies.DRALETO;
        public static bool IsDRALETOTestCompany => Companny == AppCompanies.DRALETOTest;
        public static bool IsTestCompany => Companny == AppCompanies.Test;



        /// <summary>
        /// Process-wide mutable setting that starts as LP. It should be assigned before anything
        /// reads the endpoint or client properties, because earlier reads return LP values.
        /// </summary>
        public static AppCompanies Companny { get; set; } = AppCompanies.LP;

        /// <summary>
        /// Devel has no branch here, so it shares the fallback discovery document with Default.
        /// APIServerURL and HomeWebUrl are different: they give Devel its own value.
        /// </summary>
        public static string AuthServerEndPointURL
        {
            get
            {
                if (IsLPCompany) return "https://partner-a-account.auth-server.example/.well-known/openid-configuration";
                if (IsDRALETOCompany) return "https://portal.partner-b.example:20443/.well-known/openid-configuration";
                if (IsDRALETOTestCompany) return "https://portal-test.partner-b.example:20443/.well-known/openid-configuration";
                if (IsTestCompany) return "https://mail.auth-server.example:5000/.well-known/openid-configuration";

                return "https://account.auth-server.example/.well-known/openid-configuration";
            }
        }

        /// <summary>
        /// Unlike the auth endpoint, Devel has its own API host here. Default and any other
        /// unmatched value get the last return.
        /// </summary>
        public static string APIServerURL
        {
            get
            {
                if (IsLPCompany) return "https://partner-a-api.diary-app.example/";
                if (IsDRALETOCompany) return "https://portal.partner-b.example:30443/";
                if (IsDRALETOTestCompany) return "https://portal-test.partner-b.example:30443/";
                if (IsTestCompany) return "https://mail.auth-server.example:5001/";
                if (IsDevelCompany) return "https://devel-api.diary-app.example/";

                return "https://api.diary-app.example/";
            }
        }

        /// <summary>
        /// For Test the value is returned with its "{0}" placeholder unfilled. Any caller that
        /// wants a language segment there has to format it.
        /// </summary>
        public static string BillingInformationUrl
        {
            get
            {
                if (IsLPCompany) return "https://www.diary-app.example/";
                if (IsDRALETOCompany) return "https://portal.partner-b.example:20443/account/registration";
                if (IsDRALETOTestCompany) return "https://portal-test.partner-b.example:20443/account/registration";
                if (IsTestCompany) return "https://www.diary-app.example/{0}/cena";

                // The Default and Devel fallback picks the page by UI language. For example, a UI
                // culture of "en-GB" gives "en" and the English page, while "cs-CZ" or any other
                // language gets the Czech page.
                if(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en")
                    return "https://www.diary-app.example/en/price";
                return "https://www.diary-app.example/cs/cena";
            }
        }

        /// <summary>
        /// Only LP gets a custom-scheme sign-in redirect. Every other company, including DRALETO
        /// through its own branch, returns the same localhost value.
        /// </summary>
        public static string AuthServerRedirectURL
        {
            get
            {
                if (IsLPCompany) return "mobilediarylp://localhost/signin";
                if (IsDRALETOCompany) return "http://localhost";
                return "http://localhost";
            }
        }

        /// <summary>
        /// LP uses its own scheme. Every other company, whether matched explicitly or not, returns
        /// the same sign-out URI.
        /// </summary>
        public static string AuthServerLogoutRedirectURL
        {
            get
            {
                if (IsLPCompany) return "mobilediarylp://localhost/signout";
                if (IsDRALETOCompany) return "mobilediary://localhost/signout";
                if (IsDRALETOTestCompany) return "mobilediary://localhost/signout";
                return "mobilediary://localhost/signout";
            }
        }

        /// <summary>
        /// Devel and Test have no branch here, so they use the fallback registration page together
        /// with Default.
        /// </summary>
        public static string RegistrationUrl
        {
            get
            {
                if (IsLPCompany) return "https://partner-a-account.auth-server.example/account/registration";
                if (IsDRALETOCompany) return "https://portal.partner-b.example:20443/account/registration";
                if (IsDRALETOTestCompany) return "https://portal-test.partner-b.example:20443/account/registration";
                return "https://account.auth-server.example/account/registration";
            }
        }

        /// <summary>
        /// Test has no branch here, so it falls through to the default web host.
        /// </summary>
        public static string HomeWebUrl
        {
            get
            {
                if (IsLPCompany)                return "https://partner-a-app.diary-app.example";
                if (IsDRALETOCompany)               return "https://portal.partner-b.example";
                if (IsDRALETOTestCompany)           return "https://portal-test.partner-b.example";
                if (IsDevelCompany)             return "https://devel-app.diary-app.example";
                return "https://app.diary-app.example";
            }
        }

		/// <summary>
		/// The tickets module is on only for the Default company.
		/// </summary>
		public static bool TicketsModuleActive { get => IsDefaultCompany; }

		/// <summary>
		/// These values match IOSBundleName for every company.
		/// </summary>
		public static string AppName
        {
            get
            {
                if (IsLPCompany)               return "com.elterel.sytaliadiarylp";
                if (IsDRALETOCompany)              return "com.elterel.sytaliadiarycez";
                if (IsDRALETOTestCompany)          return "com.elterel.sytaliadiarycez_test";
                return "com.elterel.sytaliadiary";
            }
        }

        /// <summary>
        /// The Android identifiers use their own naming scheme, separate from AppName and
        /// IOSBundleName.
        /// </summary>
        public static string AndroidBundleName
        {
            get
            {
                if (IsLPCompany)                return "com.elterel.sytalia_online_lp";
                if (IsDRALETOCompany)               return "com.elterel.sytalia_online_draleto";
                if (IsDRALETOTestCompany)           return "com.elterel.sytalia_online_draleto_test";
                return "com.elterel.sytalia_online";
            }
        }


        public static string IOSBundleName
        {
            get
            {
                if (IsLPCompany)               return "com.elterel.sytaliadiarylp";
                if (IsDRALETOCompany)              return "com.elterel.sytaliadiarycez";
                if (IsDRALETOTestCompany)          return "com.elterel.sytaliadiarycez_test";
                return "com.elterel.sytaliadiary";
            }
        }


        public static string ClientId
        {
            get
            {
                // DRALETO and DRALETOTest share one client id, as do LP and everything else.
                if (IsLPCompany)                return "YOUR_CLIENT_ID";
                if (IsDRALETOCompany)               return "YOUR_CLIENT_ID_B";
                if (IsDRALETOTestCompany)           return "YOUR_CLIENT_ID_B";
                return "YOUR_CLIENT_ID";
            }
        }


    }
}
