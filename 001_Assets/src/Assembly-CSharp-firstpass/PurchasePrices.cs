/*
 * Computes display prices from price tables that other code stores in the public static fields,
 * falling back to built-in amounts when they are missing. GetHeadAppPrice resolves an integer
 * amount in cents, adding a manual-invoice fee where asked, and GetHeadAppPriceString formats it
 * with the currency sign. GetCurrency chooses the currency from the logged-in user's country or
 * the system locale.
 */
using ObdaRo;
using static ObdaRo.General;
using static ObdaRo.Purchases;
using System.Collections.Generic;
using UnityEngine;

public class PurchasePrices
{
    /// <summary>
    /// Amounts are in hundredths of the currency unit, as GetHeadAppPriceString divides by 100; a
    /// null table makes the lookup use the fallback.
    /// </summary>
    public static Dictionary<ObdaRo.Purchases.Currency, int> downloadedManualInvoiceFees;
    public static List<HeadAppSubscriptionPlan> downloadedSubscriptions;
    public static Dictionary<ObdaRo.Purchases.Currency, int> downloadedSinglePurchasPrices;

    /// <summary>
    /// Read by PurchaseRegionIsValid; the price methods take their own region argument instead.
    /// </summary>
    public static ObdaRo.Purchases.PurchaseRegion purchaseRegion;

    public static bool PurchaseRegionIsValid()
    {
        return (purchaseRegion != ObdaRo.Purchases.PurchaseRegion.FutureValue &&
        purchaseRegion != ObdaRo.Purchases.PurchaseRegion.NoPurchasesAvailable);
    }

    /// <summary>
    /// Any exception while reading the logged-in user's country is logged and the locale-based
    /// currency is returned.
    /// </summary>
    public static ObdaRo.Purchases.Currency GetCurrency()
    {
        try
        {
            if (UserDataSaver.instance.loggedinUser != null)
            {
                return UserDataSaver.instance.loggedinUser.userCountry.Currency;
            }
            else
            {
                return ObdaRo.PaymentCountry.FromLangCode(GlobalConst.GetSystemUnityLocale()).Currency;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogErrorFormat("Error in PurchasePrices.GetCurrency(): {0}", e.Message);
            return ObdaRo.PaymentCountry.FromLangCode(GlobalConst.GetSystemUnityLocale()).Currency;
        }
    }

    public static string GetHeadAppPrice(bool homeVersion, ObdaRo.Purchases.Currency currency, bool invoiceCharge, InAppPurchase.ProductKind productKind, PurchaseRegion purchaseRegion)
    {
        return GetHeadAppPriceString(GetHeadAppPriceInt(homeVersion, currency, invoiceCharge, productKind, purchaseRegion), currency);
    }

    /// <summary>
    /// For the home version the single-purchase price for the currency is used, plus the invoice
    /// fee when requested; otherwise the first downloaded subscription with a matching product kind
    /// supplies the price, with no invoice fee. A null table or no matching plan uses the fallback.
    /// </summary>
    static int GetHeadAppPriceInt(bool homeVersion, ObdaRo.Purchases.Currency currency, bool invoiceCharge, InAppPurchase.ProductKind productKind, PurchaseRegion purchaseRegion)
    {
        if (homeVersion)
        {
            int result = 0;

            if (downloadedSinglePurchasPrices == null)
            {
                return GetHeadAppPriceFallback(homeVersion, currency, invoiceCharge, productKind, purchaseRegion);
            }

            // The dictionary indexer throws KeyNotFoundException when the currency has no entry;
            // no fallback is tried here.
            result = downloadedSinglePurchasPrices[currency];

            if (invoiceCharge)
            {
                result += GetManualInvoiceFee(currency);
            }

            return result;
        }
        else // !homeVersion
        {
            if (downloadedSubscriptions == null)
            {
                return GetHeadAppPriceFallback(homeVersion, currency, invoiceCharge, productKind, purchaseRegion);
            }
            foreach (HeadAppSubscriptionPlan sub in downloadedSubscriptions)
            {
                if (sub.ProductKind == productKind)
                {
                    return sub.Price[currency];
                }
            }

            return GetHeadAppPriceFallback(homeVersion, currency, invoiceCharge, productKind, purchaseRegion);
        }
    }

    /// <summary>
    /// Index 0 of each array is the home price and index 1 the pro price; regions other than the
    /// two handled return 0.
    /// </summary>
    static int GetHeadAppPriceFallback(bool homeVersion, ObdaRo.Purchases.Currency currency, bool invoiceCharge, InAppPurchase.ProductKind productKind, PurchaseRegion purchaseRegion)
    {
        // Fallback prices in cents, including MwSt: { home, pro }
        int[] headAppPrices      = { 3900, 14900 };    // 39 € / 149 €
        int[] neuroVitalisPrices = { 2700, 9900 };     // 27 € / 99 €
        int[] haAndNvPrices      = { 5900, 21900 };    // 59 € / 219 €
        int[][] intlPrices = { new int[] { 85000, 85000 }, new int[] { 85000, 85000 } };
        int result = 0;
        int currtype = 0;
        int hometype = homeVersion ? 0 : 1;
        switch (purchaseRegion)
        {
            case ObdaRo.Purchases.PurchaseRegion.ClassicGermanPoland202202:
                switch (productKind)
                {
                    case InAppPurchase.ProductKind.HeadApp:
                        result = headAppPrices[hometype];
                        break;
                    case InAppPurchase.ProductKind.NeuroVitalis:
                        result = neuroVitalisPrices[hometype];
                        break;
                    case InAppPurchase.ProductKind.HAandNV:
                        result = haAndNvPrices[hometype];
                        break;
                    default:
                        break;
                }

                // Example: a pro price of 14900 with an invoice charge and no downloaded fee gives
                // 14900 + 300 = 15200, shown as "152 €" in EUR.
                if (invoiceCharge)
                {
                    result += GetManualInvoiceFee(currency);
                }

                break;

            case ObdaRo.Purchases.PurchaseRegion.SinglePurchaseIntl202202:
                // This region accepts only ProductKind.HAandNV; any other kind throws.
                if (productKind != InAppPurchase.ProductKind.HAandNV)
                {
                    throw new System.Exception();
                }

                // USD selects the second row, every other currency the first.
                currtype = (currency == Currency.USD) ? 1 : 0;
                result = intlPrices[currtype][hometype];

                break;

            default:
                break;
        }

        return result;
    }

    /// <summary>
    /// Returns the downloaded fee for the currency when one exists, else the built-in 300.
    /// </summary>
    static int GetManualInvoiceFee(ObdaRo.Purchases.Currency cur)
    {
        if ((downloadedManualInvoiceFees != null) && downloadedManualInvoiceFees.ContainsKey(cur))
        {
            return downloadedManualInvoiceFees[cur];
        }
        else
        {
            // Fallback fee for a manual invoice, including MwSt
            return 300;
        }
    }

    public static string GetManualInvoiceFeeText(ObdaRo.Purchases.Currency cur)
    {
        return GetHeadAppPriceString(GetManualInvoiceFee(cur), cur);
    }


    /// <summary>
    /// Whole amounts drop decimals, so 3900 gives "39"; others keep two, so 2750 gives "27.50" with
    /// the current culture's separator. EUR gets a " €" suffix and every other currency a "US$ "
    /// prefix.
    /// </summary>
    static string GetHeadAppPriceString(int headAppPrice, ObdaRo.Purchases.Currency currency)
    {
        string resultString;
        if ((headAppPrice % 100) == 0)
        {
            resultString = (headAppPrice / 100).ToString();
        }
        else
        {
            resultString = string.Format("{0:0.00}", headAppPrice / 100.0f);
        }

        if (currency == Currency.EUR)
        {
            return resultString + " €";
        }
        else
        {
            return "US$ " + resultString;
        }
    }
}
