/*
 * Maps a product kind, region and patient or therapist flag to one-time purchase and subscription
 * kinds. It also maps those kinds to store product ids and to a separate set of API names. The
 * IStoreListener callbacks only log, and ProcessPurchase completes every purchase at once.
 * Localized descriptions are looked up by store id, so the description methods rely on the same id
 * mappings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using static ObdaRo.Purchases;

public class InAppPurchase : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// HeadApp has the same value as EvnoRio, so the two names are interchangeable in every
    /// comparison and switch here, and NeuroVitalis follows as 1.
    /// </summary>
    public enum ProductKind { EvnoRio, HeadApp = EvnoRio, NeuroVitalis, HAandNV, None };
    public enum PurchaseKind { EvnoRio_Onetime_Pat_2020, NeuroVitalis_Onetime_Pat_2020, HAandNV_Onetime_Pat_2020, HAandNV_Onetime_Pat_Intl_202202, Unknown };
    public enum SubscriptionKind { EvnoRio_Abo_Pat_2020, NeuroVitalis_Abo_Pat_2020, HAandNV_Abo_Pat_2020, HAandNV_Abo_Pat_Intl_202202,
        EvnoRio_Abo_Thera_2020, NeuroVitalis_Abo_Thera_2020, HAandNV_Abo_Thera_2020, HAandNV_Abo_Thera_Intl_202202, Unknown };

    /// <summary>
    /// Keyed by store id; a kind whose id is missing makes the lookup methods throw
    /// KeyNotFoundException.
    /// </summary>
    private static Dictionary<string, string> LocalizedProductDescriptions = new Dictionary<string, string>();

    public static string PurchaseKind2FFApiName(PurchaseKind pk)
    {
        switch (pk)
        {
            case PurchaseKind.EvnoRio_Onetime_Pat_2020: return "HeadAppHomePurchaseB";
            case PurchaseKind.NeuroVitalis_Onetime_Pat_2020: return "HeadAppHomePurchaseC";
            case PurchaseKind.HAandNV_Onetime_Pat_2020: return "HeadAppHomePurchaseD";
            case PurchaseKind.HAandNV_Onetime_Pat_Intl_202202: return "HeadAppHomePurchaseE";
            // Unknown has no API name and throws.
            default: throw new System.Exception(string.Format("No FF Name found for {0}", pk.ToString()));
        }
    }

    //we support only one product and a subscription. There are no pausing or upgrade possibilities
    public static SubscriptionKind SelectSubscriptionKind(ProductKind productKind, bool isPatient, PurchaseRegion purchaseRegion)
    {
        // In this region each of EvnoRio, NeuroVitalis and HAandNV has a patient and a therapist
        // subscription; None falls through to the final throw. For example, NeuroVitalis with
        // isPatient false gives NeuroVitalis_Abo_Thera_2020.
        if (purchaseRegion == PurchaseRegion.ClassicGermanPoland202202)
        {
            if (productKind == ProductKind.EvnoRio)
            {
                if (isPatient)
                    return SubscriptionKind.EvnoRio_Abo_Pat_2020;
                else
                    return SubscriptionKind.EvnoRio_Abo_Thera_2020;
            }

            if (productKind == ProductKind.NeuroVitalis)
            {
                if (isPatient)
                    return SubscriptionKind.NeuroVitalis_Abo_Pat_2020;
                else
                    return SubscriptionKind.NeuroVitalis_Abo_Thera_2020;
            }

            if (productKind == ProductKind.HAandNV)
            {
                if (isPatient)
                    return SubscriptionKind.HAandNV_Abo_Pat_2020;
                else
                    return SubscriptionKind.HAandNV_Abo_Thera_2020;
            }
        }

        if (purchaseRegion == PurchaseRegion.SinglePurchaseIntl202202)
        {
            // The international region offers only the combined product; any other kind throws an
            // exception without a message.
            if (productKind != ProductKind.HAandNV)
                throw new System.Exception();

            if (isPatient)
                return SubscriptionKind.HAandNV_Abo_Pat_Intl_202202;
            else
                return SubscriptionKind.HAandNV_Abo_Thera_Intl_202202;
        }
 
        throw new System.Exception(string.Format("No subscription found for {0} {1} {2}", productKind.ToString(), isPatient.ToString(), purchaseRegion.ToString()));
    }

    //This is necessary because the names in the Google Play store are sometimes different from the names in the Apple Store.
    public static string SubscriptionKind2StoreId(SubscriptionKind sk)
    {
        // Every subscription kind except Unknown has a fixed id; Unknown throws.
        switch (sk)
        {
            case SubscriptionKind.EvnoRio_Abo_Pat_2020:
                return "abo_1pat_3month_4modulegroups_a";
            case SubscriptionKind.EvnoRio_Abo_Thera_2020:
                return "abo10patyearly4modulegroupsa";
            case SubscriptionKind.NeuroVitalis_Abo_Pat_2020:
                return "abo_1pat_3month_neurovitalis_a";
            case SubscriptionKind.NeuroVitalis_Abo_Thera_2020:
                return "abo_10pat_yearly_neurovitalis_a";
            case SubscriptionKind.HAandNV_Abo_Pat_2020:
                return "abo_1pat_3month_hanv_a";
            case SubscriptionKind.HAandNV_Abo_Thera_2020:
                return "abo_10pat_yearly_hanv_a";
            case SubscriptionKind.HAandNV_Abo_Pat_Intl_202202:
                return "abo_1pat_yearly_hanv_intl_a";
            case SubscriptionKind.HAandNV_Abo_Thera_Intl_202202:
                return "abo_50pat_yearly_hanv_intl_a";
            default:
                throw new System.Exception(string.Format("No subscription found for {0}", sk.ToString()));
        }
    }

    //we support only one product and a subscription. There is no Upgrade possibility from single purchase to subscription,
    //so the product does not have to support changes. It can just be a single purchase in the Google Play and App store
    public static PurchaseKind SelectPurchaseKind(ProductKind productKind, PurchaseRegion purchaseRegion)
    {
        // None matches no case in this switch and falls through to the final throw.
        if (purchaseRegion == PurchaseRegion.ClassicGermanPoland202202)
        {
            switch (productKind)
            {
                case ProductKind.EvnoRio: return PurchaseKind.EvnoRio_Onetime_Pat_2020;
                case ProductKind.NeuroVitalis: return PurchaseKind.NeuroVitalis_Onetime_Pat_2020;
                case ProductKind.HAandNV: return PurchaseKind.HAandNV_Onetime_Pat_2020;
            }
        }

        if (purchaseRegion == PurchaseRegion.SinglePurchaseIntl202202)
        {
            if (productKind != ProductKind.HAandNV)
                throw new System.Exception();

            return PurchaseKind.HAandNV_Onetime_Pat_Intl_202202;
        }


        throw new System.Exception(string.Format("No IAP found for {0} {1}", productKind.ToString(), purchaseRegion.ToString()));
    }

    //This is necessary because the names in the Google Play store are sometimes different from the names in the Apple Store.
    public static string PurchaseKind2StoreId(PurchaseKind pk)
    {
        switch (pk)
        {
            case PurchaseKind.EvnoRio_Onetime_Pat_2020:
                return "purchase4modulegroups";
            case PurchaseKind.NeuroVitalis_Onetime_Pat_2020:
                return "evnorio_home_purchase_c";
            case PurchaseKind.HAandNV_Onetime_Pat_2020:
                return "evnorio_home_purchase_d";
            case PurchaseKind.HAandNV_Onetime_Pat_Intl_202202:
                return "evnorio_home_purchase_e";
            default:
                // Unlike the subscription mapping, Unknown does not throw here but returns its
                // lower-cased name, "unknown".
                return pk.ToString().ToLower();
        }
    }

    public static string GetLocalizedSinglePurchaseDescription(PurchaseKind pk)
    {
        // For example, EvnoRio_Onetime_Pat_2020 is looked up under "purchase4modulegroups".
        return LocalizedProductDescriptions[PurchaseKind2StoreId(pk)];
    }

    public static string GetLocalizedSubscriptionDescription(SubscriptionKind sk)
    {
        return LocalizedProductDescriptions[SubscriptionKind2StoreId(sk)];
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // The controller and extensions are not kept in any field.
        Debug.Log("OnInitialized: PASS" + "    list of products:");
    }

    public void OnInitializeFailed(InitializationFailureReason ifr)
    {
        // The one-argument overload forwards with a fixed placeholder message; the two-argument
        // overload logs only the reason.
        OnInitializeFailed(ifr, "oldApiWithoutMsgStr");
    }

    public void OnInitializeFailed(InitializationFailureReason initializationFailureReason, string message)
    {
        Debug.Log("waitingForInitialize => false; OnInitializeFailed InitializationFailureReason:" + initializationFailureReason.ToString());
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // Returning Complete tells Unity IAP the purchase needs no further processing, so it is
        // not handed back as pending later.
        return PurchaseProcessingResult.Complete;
    }

    public void OnIAPIsRegisteredWithEvnoRioServer(Product p)
    {
        
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // Logs the store-specific id of the failed product together with the failure reason.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason.ToString()));
    }




}
