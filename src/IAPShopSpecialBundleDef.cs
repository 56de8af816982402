using System;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// Shop bundle whose visibility is decided by CanShow; every active filter must pass for it to
    /// appear.
    /// </summary>
    [System.Serializable]
    public class IAPShopSpecialBundleDef
    {
        public const string NEW_HERO_BUNDLE_IDENTIFIER = "dq2_specialbundle_newhero";
        public const string STARTER_BUNDLE_IDENTIFIER = "dq2_specialbundle_starter";

        public string identifier;
        public RewardDef[] contents;
        public string iconImage;
        public string highlightImage;
        public string highlightTextVal;
        public string highlightText;
        /// <summary>
        /// Values of zero or below turn the time window off; otherwise the bundle disappears once
        /// this many hours have passed since registration.
        /// </summary>
        public int hoursSinceRegistration = -1;
        /// <summary>
        /// Zero or below means unlimited. With 1, the bundle disappears after the first recorded
        /// purchase of this identifier.
        /// </summary>
        public int purchaseLimit = -1;
        /// <summary>
        /// Empty means no prerequisite; otherwise a purchase count of at least one is needed for
        /// that identifier.
        /// </summary>
        public string purchasedIdentifier = string.Empty;                    //The identifier that we must have purchased in order to see this bundle
        public int totalDollars;
        /// <summary>
        /// Compared against the player's total dollars spent; zero or below disables the check.
        /// With 20, a player who has spent 19 does not see the bundle.
        /// </summary>
        public int requiredMinSpend;
        
        public CharacterClass requiredClass = CharacterClass.None;

        public string LocalizedName
        {
            // The key is built from the identifier, so renaming the identifier also requires new
            // localization keys.
            get { return LocalizationManager.GetText("iap_" + identifier + "_name"); }
        }

        public string LocalizedDesc
        {
            get { return LocalizationManager.GetText("iap_" + identifier + "_desc"); }
        }

        /// <summary>
        /// Sums every Gems entry, so two entries of 100 give 200. contents must not be null or this
        /// throws.
        /// </summary>
        public int GemAmount
        {
            get
            {
                int gemAmount = 0;

                for (int i = 0; i < contents.Length; ++i)
                {
                    RewardDef bundle = contents[i];

                    if (bundle.rewardType == RewardType.Gems)
                        gemAmount += bundle.amount;
                }

                return gemAmount;
            }
        }

        /// <summary>
        /// Same summing rule as GemAmount, applied to Gold entries.
        /// </summary>
        public int GoldAmount
        {
            get
            {
                int goldAmount = 0;

                for (int i = 0; i < contents.Length; ++i)
                {
                    RewardDef bundle = contents[i];

                    if (bundle.rewardType == RewardType.Gold)
                        goldAmount += bundle.amount;
                }

                return goldAmount;
            }
        }

        //Returns true if this bundle can currently be shown, false if not
        public bool CanShow()
        {
            //check whether the user is in the time window
            if (hoursSinceRegistration > 0)
            {
                // The window is half-open: with 48, the bundle shows up to 47.99 hours and is
                // hidden from exactly 48.
                if (ServerManager.GetTimeSpanFrom(PlayerManager.RegisterUnixTimestamp).TotalHours >= hoursSinceRegistration)
                    return false;   //no longer possible to show
            }

            //check whether user reached the purchase limit
            if (purchaseLimit > 0)
            {
                // No purchase record counts as zero purchases, so the bundle stays visible.
                PurchaseData purchaseData = PlayerManager.GetPurchaseDataForIdentifier(identifier);
                if (purchaseData != null && purchaseData.purchaseCount >= purchaseLimit)
                    return false;   //no longer possible to show, limit has been reached
            }

            //check what we must have purchased before we're allowed to see this bundle
            if (!string.IsNullOrEmpty(purchasedIdentifier))
            {
                PurchaseData purchaseData = PlayerManager.GetPurchaseDataForIdentifier(purchasedIdentifier);
                // A record with a count of zero is treated the same as having no record.
                if (purchaseData == null || purchaseData.purchaseCount == 0)
                    return false;   //user hasn't made the purchase yet, just don't show the offer
            }

            //check class filter
            if (requiredClass != CharacterClass.None)
            {
                if (PlayerManager.CurrentCharacterClass != requiredClass)
                    return false;   //we don't match the required class for this offer
            }

            if (requiredMinSpend > 0)
            {
                if (PlayerManager.GetTotalDollarsSpent() < requiredMinSpend)
                    return false;   //player hasn't spend enough in order to see the offer
            }

            // Reached only when every enabled filter has passed; a bundle with no filters always
            // shows.
            return true;
        }
    }

    /*---------------------------------------------------------------------*/
    /* The IAP Definition class
    /*---------------------------------------------------------------------*/
    [System.Serializable]
        
        

    public class IAPDef
    {
        /// <summary>
        /// Excluded from serialization, so it must be assigned at runtime before the localization
        /// and icon keys below are used.
        /// </summary>
        [System.NonSerialized]
        public int id;

        [Tooltip("This is the string id straight from the googlePlay/IOS IAP purcahse ('dq_gold0')")]
        public string bundleName;
        public float cost;
        public int value;
        public StorePurchaseType type;
        public int purchaseLimit;
        public bool isBestValue;
        public bool dontShowSuccessPopup;
        
        public bool Consumable = true;

        public IAPDef()
        {
            // -1 marks no limit; IsMaxed compares against this value.
            purchaseLimit = -1;
        }

        [HideInInspector]
        public string Name
        {
            get { return LocalizationManager.GetText("iap_name_" + id); }
        }

        [HideInInspector]
        public string Desc
        {
            get { return LocalizationManager.GetText("iap_desc_" + id); }
        }

        [HideInInspector]
        public string PurchasedDesc
        {
            get { return LocalizationManager.GetText("iap_purchaseddesc_" + id); }
        }

        [HideInInspector]
        public string PurchasedResponse
        {
            get { return LocalizationManager.GetText("iap_purchasedresponse_" + id); }
        }

        [HideInInspector]
        public string IconName
        {
            // A plain asset name built from id, not passed through localization.
            get { return "iap_icon_" + id; }
        }

        public bool IsMaxed
        {
            get
            {
                if (purchaseLimit == -1)
                    return false;

                return false;
            }
        }
    }
}
