/*
 * Nests the currency, purchase-region and subscription-interval enums inside the partial Purchases
 * class.
 */
namespace ObdaRo
{
    public partial class Purchases
    {
        public enum Currency { EUR, USD }
        public enum PurchaseRegion { ClassicGermanPoland202202, SinglePurchaseIntl202202, FutureValue, NoPurchasesAvailable }
        public enum SubscriptionInterval { Monthly, PerQuartal, Annual }
    }
}
