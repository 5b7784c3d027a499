/*
 * Checks three answers of BillingStatusHelper for each row's billing mode and expiration flags:
 * whether a warning is due, whether project access is denied, and the warning text, which is
 * looked up by resource key.
 */
using GalroVan.Core.Classes;
using JalvaTro.Core.ViewModels.Billing;
using Xunit;
using static JalvaTro.Data.BillingEnum;

namespace JalvaTro.Tests
{
    public class BillingRulesTests
    {
        /// <summary>
        /// Rows combine flags with |. For example, Individual with Expired gives no warning and no
        /// text yet denies access, while Individual with Finished | Warning warns without denying.
        /// </summary>
        [Theory]
        [InlineData(BillingMode.Trial, BillingModeExpiration.Unexpired, false, false, "")]
        [InlineData(BillingMode.Trial, BillingModeExpiration.Warning, true, false, "billing_trialWarning")]
        [InlineData(BillingMode.Trial, BillingModeExpiration.Expired, true, true, "billing_trialExpired")]
        [InlineData(BillingMode.Standard, BillingModeExpiration.Warning, true, false, "billing_standardWarning")]
        [InlineData(BillingMode.Standard, BillingModeExpiration.Finished | BillingModeExpiration.Expired, true, true, "billing_standardFinishedExpired")]
        [InlineData(BillingMode.Individual, BillingModeExpiration.Warning, false, false, "")]
        [InlineData(BillingMode.Individual, BillingModeExpiration.Expired, false, true, "")]
        [InlineData(BillingMode.Individual, BillingModeExpiration.Finished | BillingModeExpiration.Warning, true, false, "billing_individualFinishedWarning")]
        public void WarningMessageAndAccessFollowTheModeAndExpiration(BillingMode mode, BillingModeExpiration expiration, bool warning, bool denied, string messageKey)
        {
            Assert.Equal(warning, BillingStatusHelper.CheckBillingWarning(mode, expiration));
            Assert.Equal(denied, BillingStatusHelper.ProjectAccesDenied(mode, expiration));
            // An empty key means no message is expected and skips the lookup; a key missing from
            // the resources fails the next assert, which reports that key.
            var expected = messageKey == "" ? "" : CoreResourceManager.GetResourceString(messageKey);
            Assert.False(expected == null, messageKey);
            Assert.Equal(expected, BillingStatusHelper.ProjectBillingWarningMessgae(mode, expiration));
        }
    }
}
