// Stand-in for Plugin.InAppBilling (not served): plain stand-in for the store, always unpaid. Nothing is on sale, nothing is
// owned and every purchase fails (InAppBillingPurchaseException), unless a test's own call fills CrossInAppBilling.Products /
// Owned or sets PurchasesSucceed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message) { }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true, CancellationToken cancellationToken = default);
        Task DisconnectAsync(CancellationToken cancellationToken = default);
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, string[] productIds, CancellationToken cancellationToken = default);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, CancellationToken cancellationToken = default);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null, CancellationToken cancellationToken = default);
    }

    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;

        public static IInAppBilling Current { get; } = new InAppBillingImplementation();

        /// <summary>Products on sale; empty unless a test adds some.</summary>
        public static List<InAppBillingProduct> Products { get; } = new List<InAppBillingProduct>();

        /// <summary>Purchases owned, by item type; empty unless a test adds some.</summary>
        public static Dictionary<ItemType, List<InAppBillingPurchase>> Owned { get; } = new Dictionary<ItemType, List<InAppBillingPurchase>>
        {
            [ItemType.InAppPurchase] = new List<InAppBillingPurchase>(),
            [ItemType.Subscription] = new List<InAppBillingPurchase>(),
        };

        /// <summary>False (default): every purchase fails. A test may set it to let a purchase go through and be owned.</summary>
        public static bool PurchasesSucceed { get; set; }
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true, CancellationToken cancellationToken = default) => Task.FromResult(true);

        public Task DisconnectAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, string[] productIds, CancellationToken cancellationToken = default)
        {
            lock (CrossInAppBilling.Products)
                return Task.FromResult<IEnumerable<InAppBillingProduct>>(CrossInAppBilling.Products.Where(p => productIds.Contains(p.ProductId)).ToList());
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, CancellationToken cancellationToken = default)
        {
            lock (CrossInAppBilling.Owned)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(CrossInAppBilling.Owned[itemType].ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null, CancellationToken cancellationToken = default)
        {
            if (!CrossInAppBilling.PurchasesSucceed)
                return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException($"Purchase of {productId} was not completed (store stand-in: unpaid)."));
            var purchase = new InAppBillingPurchase { ProductId = productId, PurchaseToken = Guid.NewGuid().ToString("N") };
            lock (CrossInAppBilling.Owned) CrossInAppBilling.Owned[itemType].Add(purchase);
            return Task.FromResult(purchase);
        }
    }
}
