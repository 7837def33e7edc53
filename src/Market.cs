/*
 * Runs the game's shop: real-money gem and special-pack purchases through Unity IAP, plus in-game
 * trades that spend gems or coins on coins, lives, character jars, a premium slot, mainline quest
 * skips and level-cap raises. Awake restores jar-draw state from Persistence, computes coin and
 * life option values, registers each gem and special-pack product ID with a ConfigurationBuilder,
 * then calls Load. Load moves the state to Loading and starts UnityPurchasing.Initialize. The
 * IStoreListener callbacks then fill in store prices and set the state to Loaded, or return it to
 * NotLoaded. Real-money buys start in AttemptBuy or AttemptBuySpecialPack only while Loaded, and
 * finish in ProcessPurchase, which validates the receipt and credits the Player. In-game trades
 * each open one Persistence save scope, ask Player to spend first, and grant and report to
 * Analytics only if that spend succeeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class Market : Singleton<Market>, IStoreListener
{
    /// <summary>
    /// Persistence keys for the jar-draw state; the shared prefix keeps them in one namespace of
    /// saved values.
    /// </summary>
    public const string KeyPrefix = "Market.";
    public const string JarsSinceLastUnlockKey = KeyPrefix + "JarsSinceLastUnlock";
    /// <summary>
    /// Applied as a clamp only when the counter is read back in Awake; increments during play are
    /// not clamped.
    /// </summary>
    public const int JarsSinceLastUnlockSafetyLimit = 100; // arbitrary
    public const string LastUnlockedRarityKey = KeyPrefix + "LastUnlockedRarity";

    /// <summary>
    /// Load only proceeds from NotLoaded. A failed initialization returns to NotLoaded, so Load can
    /// be retried, while Loaded is required before any real-money purchase or restore.
    /// </summary>
    public enum States
    {
        Deserializing,
        NotLoaded,
        Loading,
        Loaded
    }

    public delegate void StateChangedDelegate(States state);

    /// <summary>
    /// Raised by ChangeState only when the state actually differs from the current one.
    /// </summary>
    public event StateChangedDelegate StateChanged;

    public delegate void PurchaseCompletedDelegate(PurchaseFailureReason? failureReason);

    /// <summary>
    /// Static, so listeners can subscribe without the instance. It carries null when
    /// ProcessPurchase reaches its end, and the store's failure reason when OnPurchaseFailed runs.
    /// </summary>
    public static event PurchaseCompletedDelegate PurchaseCompleted;

    /// <summary>
    /// A real-money gem pack. Serialized fields come from the inspector, while availability, cost
    /// and localized text are filled from store metadata in OnInitialized. The optional Full IDs
    /// name a second store product that is only read for its price string, shown as
    /// LocalizedCostFull; purchases are always initiated with InternalId.
    /// </summary>
    [Serializable]
    public class GemBuyOption
    {
        [SerializeField]
        private string internalId;
        [SerializeField]
        private string internalIdFull;
        [SerializeField]
        private string appleAppStoreSKU;
        [SerializeField]
        private string googlePlayStoreSKU;
        [SerializeField]
        private string appleAppStoreSKUFull;
        [SerializeField]
        private string googlePlayStoreSKUFull;
        [SerializeField]
        private int gemsGained;
        [SerializeField]
        private Sprite optionIcon;
        
        private bool isAvailable;
        /// <summary>
        /// Store price scaled by 10000 and truncated to an int, for example 0.99 becomes 9900, so
        /// prices can be compared as integers.
        /// </summary>
        private int currencyCost;
        [SerializeField]
        private string title;
        private string localizedTitle;
        private string localizedDescription;
        private string localizedCost;
        private string localizedCostFull;
        /// <summary>
        /// Gems-per-cost ratio relative to the reference option chosen in CalculateGemBuyValues; 1
        /// for that reference, 0 when the cost is not positive.
        /// </summary>
        private float value;

        public string InternalId {  get { return internalId; } }
        public string InternalIdFull { get { return internalIdFull; } }
        public string AppleAppStoreSKU {  get { return appleAppStoreSKU; } }
        public string GooglePlayStoreSKU { get { return googlePlayStoreSKU; } }        
        public string AppleAppStoreSKUFull {  get { return appleAppStoreSKUFull; } }
        public string GooglePlayStoreSKUFull { get { return googlePlayStoreSKUFull; } }
        public int GemsGained { get { return gemsGained; } }
        public Sprite OptionIcon { get { return optionIcon; } }
        public bool IsAvailable { get { return isAvailable; } }
        public int CurrencyCost { get { return currencyCost; } }
        public string Title { get { return title; } }
        public string LocalizedTitle { get { return localizedTitle; } }
        public string LocalizedDescription { get { return localizedDescription; } }
        public string LocalizedCost { get { return localizedCost; } }
        public string LocalizedCostFull { get { return localizedCostFull; } }
        public float Value { get { return value; } }

        /// <summary>
        /// LocalizedDescription is left as it was. Only the flag, cost, title and price strings are
        /// reset.
        /// </summary>
        public void MakeUnavailable()
        {
            isAvailable = false;
            currencyCost = 0;
            localizedTitle = string.Empty;
            localizedCost = string.Empty;
            localizedCostFull = string.Empty;
        }
        
        /// <summary>
        /// LocalizedCostFull stays null when the option has no Full product, so UI code reading it
        /// must handle null.
        /// </summary>
        public void MakeAvailable(int currencyCost, string localizedTitle, string localizedDescription, string localizedCost, string localizedCostFull = null )
        {
            isAvailable = true;
            this.currencyCost = currencyCost;
            // Strips a fixed suffix that the store appends to product titles. A null
            // localizedTitle would throw here.
            this.localizedTitle = localizedTitle.Replace(" (Shopkins: Chef Club)", string.Empty);
            this.localizedDescription = localizedDescription;
            this.localizedCost = localizedCost;
            this.localizedCostFull = localizedCostFull;
        }

        public void ChangeValue(float value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Gems-for-coins trade. Value is assigned once in Awake by CalculateCoinBuyValues.
    /// </summary>
    [Serializable]
    public class CoinBuyOption
    {
        [SerializeField]
        private string title;
        [SerializeField]
        private int gemCost;
        [SerializeField]
        private int coinsGained;
        private float value;

        public string Title { get { return title; } }
        public int GemCost { get { return gemCost; } }
        public int CoinsGained { get { return coinsGained; } }
        public float Value { get { return value; } set { this.value = value; } }
    }

    [Serializable]
    public class LifeBuyOption
    {
        [SerializeField]
        private int gemCost;
        [SerializeField]
        private int livesGained;
        private float value;

        public int GemCost { get { return gemCost; } }
        public int LivesGained { get { return livesGained; } }
        public float Value { get { return value; } set { this.value = value; } }
    }

    /// <summary>
    /// A jar draw paid in an EconomyAmount. AttemptBuy uses only the listed rarities to choose
    /// which characters can drop, while AttemptBuy_Updated also uses each dropChance as a relative
    /// weight.
    /// </summary>
    [Serializable]
    public class JarBuyOption
    {
        [SerializeField]
        private string internalId;
        [SerializeField]
        private string title;
        [SerializeField]
        private string description;
        [SerializeField]
        private EconomyAmount cost;
        
        [SerializeField]
        private RarityWithDropChance[] rarities;
        
        [Serializable]
        public class RarityWithDropChance
        {
            public Rarity rarity;
            public float dropChance; //odd that gacha games use 0-100 value for this, maybe makes it easier to define for the end user?
        }
        
        [SerializeField]
        private Texture jarLidTexture;

        public string InternalId { get { return internalId; } }
        public EconomyAmount Cost { get { return cost; } }
        public string Title { get { return title; } }
        public string Description { get { return description; } }
        public RarityWithDropChance[] Rarities { get { return rarities; } }
        public Texture JarLidTexture { get { return jarLidTexture; } }
    }

	/// <summary>
	/// Same store wiring as GemBuyOption, but a purchase grants gems, lives and coins together in
	/// ProcessPurchase.
	/// </summary>
	[Serializable]
	public class SpecialPackBuyOption
	{
		[SerializeField]
		private string internalId;
		[SerializeField]
		private string internalIdFull;
		[SerializeField]
		private string appleAppStoreSKU;
		[SerializeField]
		private string googlePlayStoreSKU;
		[SerializeField]
		private string appleAppStoreSKUFull;
		[SerializeField]
		private string googlePlayStoreSKUFull;
		[SerializeField]
		private int gemsGained;
		[SerializeField]
		private int livesGained;
		[SerializeField]
		private int coinsGained;

		private bool isAvailable;
		private int currencyCost;
		private string localizedTitle;
		private string localizedDescription;
		private string localizedCost;
		private string localizedCostFull;
		private float value;

		public string InternalId {  get { return internalId; } }
		public string InternalIdFull { get { return internalIdFull; } }
		public string AppleAppStoreSKU {  get { return appleAppStoreSKU; } }
		public string GooglePlayStoreSKU { get { return googlePlayStoreSKU; } }        
		public string AppleAppStoreSKUFull {  get { return appleAppStoreSKUFull; } }
		public string GooglePlayStoreSKUFull { get { return googlePlayStoreSKUFull; } }
		public int GemsGained { get { return gemsGained; } }
		public int LivesGained { get { return livesGained; } }
		public int CoinsGained { get { return coinsGained; } }
		public bool IsAvailable { get { return isAvailable; } }
		public int CurrencyCost { get { return currencyCost; } }
		public string LocalizedTitle { get { return localizedTitle; } }
		public string LocalizedDescription { get { return localizedDescription; } }
		public string LocalizedCost { get { return localizedCost; } }
		public string LocalizedCostFull { get { return localizedCostFull; } }
		public float Value { get { return value; } }

		public void MakeUnavailable()
		{
			isAvailable = false;
			currencyCost = 0;
			localizedTitle = string.Empty;
			localizedCost = string.Empty;
			localizedCostFull = string.Empty;
		}

		public void MakeAvailable(int currencyCost, string localizedTitle, string localizedDescription, string localizedCost, string localizedCostFull = null )
		{
			isAvailable = true;
			this.currencyCost = currencyCost;
			this.localizedTitle = localizedTitle.Replace(" (Shopkins: Chef Club)", string.Empty);
			this.localizedDescription = localizedDescription;
			this.localizedCost = localizedCost;
			this.localizedCostFull = localizedCostFull;
		}

		public void ChangeValue(float value)
		{
			this.value = value;
		}
	}

    /// <summary>
    /// Success is judged only by Paid.Count being positive, so a trade costing 0 reads as
    /// unsuccessful.
    /// </summary>
    public class EconomyBuyResult
    {
        /// <summary>
        /// One shared instance is returned for every refused spend; callers should not write to it.
        /// </summary>
        public static readonly EconomyBuyResult Fail = new EconomyBuyResult();
        public EconomyAmount Paid;
        public bool WasSuccessful { get { return Paid.Count > 0; } }
    }

    public class EconomyTradeResult : EconomyBuyResult
    {
        public static readonly EconomyTradeResult Fail = new EconomyTradeResult();
        public EconomyAmount Received;
    }

    [Serializable]
    public class JarBuyResult : EconomyTradeResult
    {
        /// <summary>
        /// Also returned by AttemptBuy before any spend when the jar has no eligible characters.
        /// </summary>
        public static readonly JarBuyResult Fail = new JarBuyResult();
        public QuestResult MainlineQuest;
        public QuestResult DailyQuest;
        public Character Character;
        /// <summary>
        /// Only AttemptBuy(JarBuyOption) sets Received, and only when the drawn character was
        /// already owned, so this is false for every draw from AttemptBuy_Updated.
        /// </summary>
        public bool WasDuplicate { get { return Received.Count > 0; } }
    }

    /// <summary>
    /// Array order matters: coin and life values use index 0 as their reference, and gem values use
    /// the first available option with a positive cost.
    /// </summary>
    [SerializeField]
    private GemBuyOption[] gemBuyOptions;
    [SerializeField]
    private CoinBuyOption[] coinBuyOptions;
    [SerializeField]
    private LifeBuyOption[] lifeBuyOptions;
    [SerializeField]
    private JarBuyOption[] jarBuyOptions;
	[SerializeField]
	private SpecialPackBuyOption[] specialPackBuyOptions;
    [SerializeField]
    private int premiumSlotGemCost;
    [SerializeField]
    private int skipMainlineQuestGemCost;

    private States state;
    /// <summary>
    /// Built once in Awake and reused, so a Load retry after a failed initialization registers the
    /// same products.
    /// </summary>
    private ConfigurationBuilder config;

    /// <summary>
    /// Set in OnInitialized and cleared on initialization failure; AttemptBuy,
    /// AttemptBuySpecialPack and RestoreTransactions rely on the Loaded check to avoid using it
    /// while null.
    /// </summary>
    private IStoreController storeController;
    private IExtensionProvider storeExtensions;
    private InitializationFailureReason initFailureReason;
    private PurchaseFailureReason purchaseFailureReason;

    #region IStoreListener

    /// <summary>
    /// Only gem options are marked unavailable here; special-pack options keep whatever
    /// availability they already had.
    /// </summary>
    void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogErrorFormat(this, "Store initialization failed: {0}", error);

        storeController = null;
        storeExtensions = null;

        for (int iGBO = 0; iGBO < gemBuyOptions.Length; iGBO++)
        {
            GemBuyOption go = gemBuyOptions[iGBO];
            go.MakeUnavailable();
        }

        initFailureReason = error;
        // Returning to NotLoaded is what lets a later Load call try initialization again.
        ChangeState(States.NotLoaded);
    }

    /// <summary>
    /// Matches each configured option to its store product by InternalId, copies price and text
    /// into it, then recomputes gem values and marks the store Loaded.
    /// </summary>
    void IStoreListener.OnInitialized(IStoreController storeController, IExtensionProvider storeExtensions)
    {
        Debug.LogFormat(this, "Store initialization OK");

        this.storeController = storeController;
        this.storeExtensions = storeExtensions;

        for (int iGBO = 0; iGBO < gemBuyOptions.Length; iGBO++)
        {
            GemBuyOption gbo = gemBuyOptions[iGBO];
            Product product = storeController.products.WithID(gbo.InternalId);
            Product productFull = null;
            // The Full product is optional. An empty or null InternalIdFull skips the lookup and
            // leaves LocalizedCostFull null.
            if ( gbo.InternalIdFull != null && gbo.InternalIdFull.Length > 0 )
            {
                productFull = storeController.products.WithID(gbo.InternalIdFull);
            }
            
            // An option is hidden when the store has no such product or reports it as not
            // purchasable. The Full product alone cannot make it available.
            if (product == null || !product.availableToPurchase)
            {
                Debug.LogFormat(this,
                    "Gem buy option {0} has no matching purchase, or purchase is unavailable",
                    gbo.InternalId);
                gbo.MakeUnavailable();
                continue;
            }

            Debug.LogFormat(this, "Gem buy option {0} has matched to purchase {1}",
                gbo.InternalId,
                product.definition.storeSpecificId);

            ProductMetadata md = product.metadata;

            if (productFull != null)
            {
                ProductMetadata mdf = productFull.metadata;
                
                // The price is cast to int after scaling, so 4.99 becomes 49900. The Full product
                // contributes only its localized price string.
                gbo.MakeAvailable((int)(md.localizedPrice * 10000), md.localizedTitle,
                    md.localizedDescription, md.localizedPriceString, mdf.localizedPriceString );
            }
            else
            {
                gbo.MakeAvailable((int)(md.localizedPrice * 10000), md.localizedTitle,
                    md.localizedDescription, md.localizedPriceString );
            }
        }

		// Same matching for special packs. The loop variable reuses the gem option name but holds
		// a SpecialPackBuyOption.
		for (int iGBO = 0; iGBO < specialPackBuyOptions.Length; iGBO++)
		{
			SpecialPackBuyOption gbo = specialPackBuyOptions[iGBO];
			Product product = storeController.products.WithID(gbo.InternalId);
			Product productFull = null;
			if ( gbo.InternalIdFull != null && gbo.InternalIdFull.Length > 0 )
			{
				productFull = storeController.products.WithID(gbo.InternalIdFull);
			}

			if (product == null || !product.availableToPurchase)
			{
				Debug.LogFormat(this,
					"Special offer option {0} has no matching purchase, or purchase is unavailable",
					gbo.InternalId);
				gbo.MakeUnavailable();
				continue;
			}

			Debug.LogFormat(this, "Special offer option {0} has matched to purchase {1}",
				gbo.InternalId,
				product.definition.storeSpecificId);

			ProductMetadata md = product.metadata;

			if (productFull != null)
			{
				ProductMetadata mdf = productFull.metadata;

				gbo.MakeAvailable((int)(md.localizedPrice * 10000), md.localizedTitle,
					md.localizedDescription, md.localizedPriceString, mdf.localizedPriceString );
			}
			else
			{
				gbo.MakeAvailable((int)(md.localizedPrice * 10000), md.localizedTitle,
					md.localizedDescription, md.localizedPriceString );
			}
		}


        // Runs after availability is known, because CalculateGemBuyValues skips unavailable
        // options and needs CurrencyCost filled.
        CalculateGemBuyValues();

        ChangeState(States.Loaded);
    }

    void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason error)
    {
        Debug.LogErrorFormat("Purchase of {0} failed because {1}",
            product.definition.storeSpecificId,
            error);
            
        purchaseFailureReason = error;
        if (PurchaseCompleted != null)
            PurchaseCompleted(error);
    }

    /// <summary>
    /// Called by Unity IAP for each purchase to finish, including ones replayed after a restart or
    /// a restore. The return value tells the store whether the transaction can be closed.
    /// </summary>
    PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs ev)
    {
        GemBuyOption paidOption = null;
        for (int iBO = 0; iBO < gemBuyOptions.Length; iBO++)
        {
            GemBuyOption b = gemBuyOptions[iBO];
            // Matching uses the product's definition id against InternalId only, so a completed
            // purchase of a Full product finds no option here.
            if (b.InternalId == ev.purchasedProduct.definition.id)
            {
                paidOption = b;
                break;
            }
        }

		SpecialPackBuyOption paidOptionSpecial = null;
		for (int iBO = 0; iBO < specialPackBuyOptions.Length; iBO++)
		{
			SpecialPackBuyOption b = specialPackBuyOptions[iBO];
			if (b.InternalId == ev.purchasedProduct.definition.id)
			{
				paidOptionSpecial = b;
				break;
			}
		}

		// Returning Pending leaves the transaction open in the store, so it can be delivered again
		// later instead of being dropped without a grant.
		if (paidOption == null && paidOptionSpecial == null)
        {
            Debug.LogErrorFormat(this, "Bought item {0} with no matching response int xaction {1}",
                ev.purchasedProduct.definition.storeSpecificId,
                ev.purchasedProduct.transactionID);
            return PurchaseProcessingResult.Pending;
        }


		//Validate the products through Unity
		bool validPurchase = true; // Presume valid for platforms with no R.V.
		// The validator checks the receipt against the Google Play and Apple data classes and this
		// app's bundle identifier.
		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
		// On Google Play, result has a single product ID.
		// On Apple stores, receipts contain multiple products.
		try {
			// On Google Play, result has a single product ID.
			// On Apple stores, receipts contain multiple products.
			var result = validator.Validate(ev.purchasedProduct.receipt);
			// For informational purposes we parse the received data into each store-specific definition, and print it out.
			Debug.Log("Receipt is valid. Contents:");
			// The loop only logs receipt contents; nothing in it affects whether the purchase is
			// granted.
			foreach (IPurchaseReceipt productReceipt in result) {
				Debug.Log(productReceipt.productID);
				Debug.Log(productReceipt.purchaseDate);
				Debug.Log(productReceipt.transactionID);

				GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
				if (null != google) {
					Debug.Log(google.transactionID);
					Debug.Log(google.purchaseState);
					Debug.Log(google.purchaseToken);
				}

				AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
				if (null != apple) {
					Debug.Log(apple.originalTransactionIdentifier);
					Debug.Log(apple.subscriptionExpirationDate);
					Debug.Log(apple.cancellationDate);
					Debug.Log(apple.quantity);
				}
			}
		} catch (IAPSecurityException) {
			Debug.Log("Invalid receipt, not unlocking content");
			validPurchase = false;
			Singleton<BuyDialog>.Shared.buySuccess = false;
		}

		if(validPurchase) {
		Debug.LogFormat(this, "Bought item {0} in xaction {1}",
			ev.purchasedProduct.definition.storeSpecificId,
			ev.purchasedProduct.transactionID);

		Singleton<BuyDialog>.Shared.buySuccess = true;
		// All grants share one save scope, so a special pack's gems, lives and coins are recorded
		// together.
		using (Persistence.ISave save = Persistence.BeginSave())
        {
                // The gem match is checked first; a special pack is granted only when no gem
                // option matched.
                if (paidOption != null)
                {
                    Singleton<Player>.Shared.GainGems(paidOption.GemsGained, Player.EconomyEvents.Buy, save);
                }
				else if ( paidOptionSpecial != null )
				{
					Singleton<Player>.Shared.GainGems(paidOptionSpecial.GemsGained, Player.EconomyEvents.Buy, save );
					Singleton<Player>.Shared.GainLives(paidOptionSpecial.LivesGained, Player.EconomyEvents.Buy, save);
					Singleton<Player>.Shared.GainCoins(paidOptionSpecial.CoinsGained, Player.EconomyEvents.Buy, save);
				}
        }

        // Only gem packs are reported as bought to Analytics.
        if (paidOption != null)
        {
            Analytics.ReportGemsBought(paidOption);
        }
        SoundPlayer.Play(buySound, 1, 1 );
        }

        // Reached whether the receipt validated or not. Listeners get null and the store is then
        // told Complete. Listener exceptions are logged so that the return below still happens.
        try
        {
            if (PurchaseCompleted != null)
                PurchaseCompleted(null);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return PurchaseProcessingResult.Complete;
    }

    #endregion

    public GemBuyOption[] GemBuyOptions
    {
        get
        {
            return gemBuyOptions;
        }
    }

    public CoinBuyOption[] CoinBuyOptions
    {
        get
        {
            return coinBuyOptions;
        }
    }

    public LifeBuyOption[] LifeBuyOptions
    {
        get
        {
            return lifeBuyOptions;
        }
    }

    public JarBuyOption[] JarBuyOptions
    {
        get
        {
            return jarBuyOptions;
        }
    }

	public SpecialPackBuyOption[] SpecialPackBuyOptions
	{
		get
		{
			return specialPackBuyOptions;
		}
	}

    public int PremiumSlotGemCost
    {
        get
        {
            return premiumSlotGemCost;
        }
    }

    public int SkipMainlineQuestGemCost
    {
        get
        {
            return skipMainlineQuestGemCost;
        }
    }

    public States State
    {
        get
        {
            return state;
        }
    }

    public InitializationFailureReason InitFailureReason
    {
        get
        {
            return initFailureReason;
        }
    }

    public PurchaseFailureReason PurchaseFailureReason { get
        {
            return purchaseFailureReason;
        }
    }


    /// <summary>
    /// Base and per-jar increments for the multiplier that favors characters the player does not
    /// own yet.
    /// </summary>
    [SerializeField]
    private int baseNotOwnedUnjarWeighting;
    [SerializeField]
    private int incrementalNotOwnedUnjarWeighting;
    /// <summary>
    /// Count of consecutive jar draws from AttemptBuy that produced a duplicate. It resets to 0 on
    /// a new unlock and is persisted after each draw.
    /// </summary>
    private int jarsSinceLastUnlock;
    /// <summary>
    /// Null when the saved rarity ID matches none of the rarities array, in which case every
    /// character counts as a different rarity in the draw weighting.
    /// </summary>
    private Rarity lastUnlockedRarity;
    public Rarity[] rarities;
    [SerializeField]
    private int repeatedRarityPreventionWeight;
    [SerializeField]
    private AudioClip buySound;

    /// <summary>
    /// Grows linearly with consecutive duplicates. For example, a base of 2, an increment of 1 and
    /// 4 duplicate jars give 2 + 4 * 1 = 6.
    /// </summary>
    public int NotOwnedUnjarWeighting
    {
        get
        {
            return baseNotOwnedUnjarWeighting + jarsSinceLastUnlock * incrementalNotOwnedUnjarWeighting;
        }
    }

    /// <summary>
    /// Order matters: persisted jar state and coin/life values are set up first, then the state is
    /// set to NotLoaded before building the product configuration, so that the final Load call
    /// passes its NotLoaded check.
    /// </summary>
    protected void Awake()
    {
        Register();
        string lastUnlockedRarityID = Persistence.GetString(LastUnlockedRarityKey, string.Empty);
        for (int iR = 0; iR < rarities.Length; iR++)
        {
            Rarity r = rarities[iR];
            if (r.RarityId == lastUnlockedRarityID)
            {
                lastUnlockedRarity = r;
                Debug.LogFormat(this, "Last unlocked rarity was {0}", lastUnlockedRarity);
                break;
            }
        }
        // A missing key reads as 0, and a stored value outside 0 to 100 is clamped into that
        // range.
        jarsSinceLastUnlock = Mathf.Clamp(Persistence.GetInt(JarsSinceLastUnlockKey, 0), 0, JarsSinceLastUnlockSafetyLimit);
        Debug.LogFormat(this, "{0} jars since last unlock", jarsSinceLastUnlock);

        // Coin and life options are priced in gems, so their values need no store data and can be
        // computed here.
        CalculateCoinBuyValues();
        CalculateLifeBuyValues();

        state = States.NotLoaded;

        config = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Every gem and special-pack product, and each optional Full variant, is registered as a
        // consumable under its own ID with separate Apple and Google SKUs.
        for (int iGBO = 0; iGBO < gemBuyOptions.Length; iGBO++)
        {
            GemBuyOption gbo = gemBuyOptions[iGBO];
            config.AddProduct(gbo.InternalId, ProductType.Consumable,
                new IDs()
                {
                    { gbo.AppleAppStoreSKU, AppleAppStore.Name },
                    { gbo.GooglePlayStoreSKU, GooglePlay.Name }
                });
            if ( gbo.InternalIdFull != null && gbo.InternalIdFull.Length > 0 )
            {
                config.AddProduct(gbo.InternalIdFull, ProductType.Consumable,
                    new IDs()
                    {
                        { gbo.AppleAppStoreSKUFull, AppleAppStore.Name },
                        { gbo.GooglePlayStoreSKUFull, GooglePlay.Name }
                    });
            }
        }
        
		for (int iGBO = 0; iGBO < specialPackBuyOptions.Length; iGBO++)
		{
			SpecialPackBuyOption gbo = specialPackBuyOptions[iGBO];
			config.AddProduct(gbo.InternalId, ProductType.Consumable,
				new IDs()
				{
					{ gbo.AppleAppStoreSKU, AppleAppStore.Name },
					{ gbo.GooglePlayStoreSKU, GooglePlay.Name }
				});
			if ( gbo.InternalIdFull != null && gbo.InternalIdFull.Length > 0 )
			{
				config.AddProduct(gbo.InternalIdFull, ProductType.Consumable,
					new IDs()
					{
						{ gbo.AppleAppStoreSKUFull, AppleAppStore.Name },
						{ gbo.GooglePlayStoreSKUFull, GooglePlay.Name }
					});
			}
		}

        Load();
    }

    /// <summary>
    /// Does nothing when the state is unchanged, so StateChanged subscribers only see real
    /// transitions.
    /// </summary>
    public void ChangeState(States state)
    {
        if (this.state == state)
            return;

        this.state = state;

        if (StateChanged != null)
            StateChanged(state);
    }

    /// <summary>
    /// Callable again after a failed initialization, since that failure returns the state to
    /// NotLoaded. While Loading or Loaded it only logs an error.
    /// </summary>
    public void Load()
    {
        if (state != States.NotLoaded)
        {
            Debug.LogErrorFormat(this, "Ignoring store init, since the store is {0}", state);
            return;
        }

        Debug.LogFormat(this, "Initializing store");
        ChangeState(States.Loading);
        UnityPurchasing.Initialize(this, config);
    }

    /// <summary>
    /// Keeps only the digits of a price string and parses them. For example, "$1,234.56" becomes
    /// 123456, and a string with no digits fails TryParse and yields 0.
    /// </summary>
    private int GuessCurrencyCost(string localizedPriceString)
    {
        string costJustNumbers = string.Empty;
        for (int iChar = 0; iChar < localizedPriceString.Length; iChar++)
        {
            char c = localizedPriceString[iChar];

            if (char.IsDigit(c))
                costJustNumbers += c;
        }

        int ret;
        int.TryParse(costJustNumbers, out ret);
        return ret;
    }

    /// <summary>
    /// Only starts the store flow. Credit happens later in ProcessPurchase, and a failure arrives
    /// through OnPurchaseFailed; both are reported through PurchaseCompleted.
    /// </summary>
    public void AttemptBuy(GemBuyOption option)
    {
        if (state != States.Loaded)
        {
            Debug.LogErrorFormat(this, "Ignoring purchase initiation because store is {0}", state);
            return;
        }

        Debug.LogFormat(this, "Initiating purchase {0}", option.InternalId );
        storeController.InitiatePurchase(option.InternalId);
    }

    public void AttemptBuySpecialPack(SpecialPackBuyOption option)
    {
        if (state != States.Loaded)
        {
            Debug.LogErrorFormat(this, "Ignoring purchase initiation because store is {0}", state);
            return;
        }

        Debug.LogFormat(this, "Initiating purchase {0}", option.InternalId );
        storeController.InitiatePurchase(option.InternalId);
    }

    /// <summary>
    /// TrySpendGems is checked before anything is granted, so a refused spend leaves the balances
    /// unchanged and returns the shared Fail result.
    /// </summary>
    public EconomyTradeResult AttemptBuy(CoinBuyOption option)
    {
        using (Persistence.ISave save = Persistence.BeginSave())
        {
            if (Singleton<Player>.Shared.TrySpendGems(option.GemCost, save))
            {
                Singleton<Player>.Shared.GainCoins(option.CoinsGained, Player.EconomyEvents.Buy, save);
                SoundPlayer.Play(buySound, 1, 1);
                Analytics.ReportCoinsBought(option);

                return new EconomyTradeResult()
                {
                    Paid = new EconomyAmount(Currencies.Gems, option.GemCost),
                    Received = new EconomyAmount(Currencies.Coins, option.CoinsGained)
                };
            }

            return EconomyTradeResult.Fail;
        }
    }

    /// <summary>
    /// Same pattern as the coin trade, but no buy sound is played.
    /// </summary>
    public EconomyTradeResult AttemptBuy(LifeBuyOption option)
    {
        using (Persistence.ISave save = Persistence.BeginSave())
        {
            if (Singleton<Player>.Shared.TrySpendGems(option.GemCost, save))
            {
                Singleton<Player>.Shared.GainLives(option.LivesGained, Player.EconomyEvents.Buy, save);
                Analytics.ReportLivesBought(option);

                return new EconomyTradeResult()
                {
                    Paid = new EconomyAmount(Currencies.Gems, option.GemCost),
                    Received = new EconomyAmount(Currencies.Lives, option.LivesGained)
                };
            }

            return EconomyTradeResult.Fail;
        }
    }


    /// <summary>
    /// Picks a rarity by its dropChance weight, then picks a character of that rarity uniformly.
    /// Unlike AttemptBuy(JarBuyOption), it gives no coins for duplicates and does not touch
    /// jarsSinceLastUnlock or lastUnlockedRarity.
    /// </summary>
    public JarBuyResult AttemptBuy_Updated(JarBuyOption option)
    {
		var totalDropChance = 0f;
		foreach (var rarityWithDropChance in option.Rarities) {
			totalDropChance += rarityWithDropChance.dropChance;
		}

		//random number between 0 and the total drop chance
		var resultDropChance = UnityEngine.Random.value * totalDropChance;
		// Running total of drop chances walked so far. The weights only need to be relative,
		// because the roll is scaled to their sum.
		var resultMockTotalDropChanceForRarity = 0f;
		var resultRarityRollIndex = -1;



		//getting the result rarity
		while (resultRarityRollIndex < 0 || resultMockTotalDropChanceForRarity < resultDropChance) {
			// Advances until the running total reaches the roll. For example, with chances 70, 25
			// and 5 and a roll of 80, index 0 gives 70, which is below 80, and index 1 gives 95,
			// so the second rarity is chosen.
			resultRarityRollIndex++;
			resultMockTotalDropChanceForRarity += option.Rarities[resultRarityRollIndex].dropChance;
		}


		var resultRarity = option.Rarities[resultRarityRollIndex].rarity;
		print("random value was " + resultDropChance + " picked rarity is " + resultRarity.DisplayName);



        var charactersInRarity = Shopdex.Main.GetCharactersWithRarity(resultRarity);
        var randomCharacterIndex = UnityEngine.Random.Range (0, charactersInRarity.Length);

		using (Persistence.ISave save = Persistence.BeginSave())
		{
			// The rarity and character are rolled before this spend check, so a refused spend
			// discards the roll.
			if (!Singleton<Player>.Shared.TrySpend(option.Cost, save))
				return JarBuyResult.Fail;

			CharacterRecord characterRecord = Singleton<Player>.Shared.GetRecord (charactersInRarity [randomCharacterIndex]);
			JarBuyResult result = new JarBuyResult () {
				Character = characterRecord.Character,
				Paid = option.Cost
			};

			if (!characterRecord.IsOwned) {
				characterRecord.MakeOwned (save);
				Analytics.ReportJarBought (option, false, characterRecord.Character);
			} else {
				// For an owned character, only the duplicate counter on the record is increased.
				characterRecord.duplicates++;
			}


			print("Picked shopkin " + characterRecord.Character.CharacterId + " with duplicates " + characterRecord.duplicates);
			result.DailyQuest = Singleton<Player>.Shared.DailyQuest.ConsumeUnjarResult(result, save);
			result.MainlineQuest = Singleton<Player>.Shared.MainlineQuest.ConsumeUnjarResult(result, save);

			return result;
		} 
    }

    /// <summary>
    /// Weighted draw over every eligible character of the jar's listed rarities, with one re-roll
    /// when the first pick is already owned. Duplicates pay out coins by rarity and update the
    /// unlock counters that feed NotOwnedUnjarWeighting.
    /// </summary>
    public JarBuyResult AttemptBuy(JarBuyOption option)
    {
        List<CharacterRecord> allRecords = new List<CharacterRecord>();
        for (int iRWDP = 0; iRWDP < option.Rarities.Length; iRWDP++)
        {
            JarBuyOption.RarityWithDropChance rWDP = option.Rarities[iRWDP];

            Rarity r = rWDP.rarity;
            Character[] charsWithR = Shopdex.Main.GetCharactersWithRarity(r);
            for (int iC = 0; iC < charsWithR.Length; iC++)
            {
                Character c = charsWithR[iC];
                CharacterRecord rec = Singleton<Player>.Shared.GetRecord(c);
                // Recipe-only characters enter the pool only after they are revealed; all other
                // availabilities always enter.
                if (c.Availability != CharacterAvailabilities.RecipeOnly || c.Availability == CharacterAvailabilities.RecipeOnly && rec.IsRevealed)
                    allRecords.Add(rec);
            }
        }

        // Checked before the save scope, so an empty pool costs nothing.
        if (allRecords.Count == 0)
            return JarBuyResult.Fail;

        using (Persistence.ISave save = Persistence.BeginSave())
        {
            if (Singleton<Player>.Shared.TrySpend(option.Cost, save))
            {
                Debug.LogFormat(this, "Buying '{0}'", option.Title);
                Debug.LogFormat(this, "Weighting toward not-owned character is {0}", NotOwnedUnjarWeighting);

                // For example, UnjarWeight 10, repeatedRarityPreventionWeight 3 and
                // NotOwnedUnjarWeighting 6 weight an unowned character of a different rarity at 10
                // * 3 * 6 = 180, but an owned character of the last rarity at 10.
                Func<CharacterRecord, int> pickRandomFunc = record =>
                    {
                        int ret = record.Character.Rarity.UnjarWeight;

                        if (record.Character.Rarity != lastUnlockedRarity)
                            ret *= repeatedRarityPreventionWeight;

                        if (!record.IsOwned)
                            ret *= NotOwnedUnjarWeighting;

                        return ret;
                    };

                CharacterRecord randomRecord = RandomUtils.PickRandomWeighted(allRecords.ToArray(), pickRandomFunc);

                // The second pick is kept whatever it is, so a duplicate is still possible.
                if (randomRecord.IsOwned)
                {
                    Debug.LogFormat(this, "Selected character {0} already owned, giving a second chance", randomRecord.Character.CharacterId);
                    randomRecord = RandomUtils.PickRandomWeighted(allRecords.ToArray(), pickRandomFunc);
                    Debug.LogFormat(this, "Second chance produced {0}, is owned {1}", randomRecord.Character.CharacterId, randomRecord.IsOwned);
                }
                JarBuyResult result = new JarBuyResult()
                {
                    Character = randomRecord.Character,
                    Paid = option.Cost
                };
                // Updated on every draw, duplicate or not, and saved so the next session applies
                // the same weighting.
                lastUnlockedRarity = result.Character.Rarity;
                save.SetString(LastUnlockedRarityKey, lastUnlockedRarity.RarityId);

                if (!randomRecord.IsOwned)
                {
                    randomRecord.MakeOwned(save);
                    jarsSinceLastUnlock = 0;
                    save.SetInt(JarsSinceLastUnlockKey, jarsSinceLastUnlock);
                    Analytics.ReportJarBought(option, false, randomRecord.Character);
                }
                else
                {
                    // The coin reward depends on the character's rarity and is stored in Received,
                    // which makes WasDuplicate true.
                    int coinsGained = randomRecord.Character.Rarity.CoinsGainedForDuplicate;
                    Singleton<Player>.Shared.GainCoins(coinsGained, Player.EconomyEvents.DuplicateConsumed, save);
                    jarsSinceLastUnlock++;
                    save.SetInt(JarsSinceLastUnlockKey, jarsSinceLastUnlock);
                    Analytics.ReportJarBought(option, true, randomRecord.Character);
                    result.Received = new EconomyAmount(Currencies.Coins, coinsGained);
                }

                // Quests see the final result, including Received, after ownership and coins are
                // recorded in the same save.
                result.DailyQuest = Singleton<Player>.Shared.DailyQuest.ConsumeUnjarResult(result, save);
                result.MainlineQuest = Singleton<Player>.Shared.MainlineQuest.ConsumeUnjarResult(result, save);

                return result;
            }

            return JarBuyResult.Fail;
        }
    }

    /// <summary>
    /// Returns null, not Fail, when the slot is already unlocked, so callers must check for null
    /// before reading WasSuccessful.
    /// </summary>
    public EconomyBuyResult AttemptBuyPremiumSlot()
    {
        if (Singleton<Player>.Shared.IsPremiumSlotUnlocked)
            return null;
        else
        {
            using (Persistence.ISave save = Persistence.BeginSave())
            {
                if (Singleton<Player>.Shared.TrySpendGems(premiumSlotGemCost, save))
                {
                    Singleton<Player>.Shared.RecordPremiumBonusSlotUnlocked(save);
                    Analytics.ReportPremiumSlotBought(premiumSlotGemCost);

                    return new EconomyBuyResult()
                    {
                        Paid = new EconomyAmount(Currencies.Gems, premiumSlotGemCost)
                    };
                }
                else
                    return EconomyBuyResult.Fail;
            }
        }
    }

    public EconomyBuyResult AttemptSkipMainlineQuest()
    {
        using (Persistence.ISave save = Persistence.BeginSave())
        {
            if (Singleton<Player>.Shared.TrySpendGems(skipMainlineQuestGemCost, save))
            {
                Singleton<Player>.Shared.RecordMainlineQuestSkipped(save);
                Analytics.ReportMainlineQuestSkipBought(skipMainlineQuestGemCost);

                return new EconomyBuyResult()
                {
                    Paid = new EconomyAmount(Currencies.Gems, skipMainlineQuestGemCost)
                };
            }

            return EconomyBuyResult.Fail;
        }
    }

    /// <summary>
    /// Cost and raise amount come from the character's rarity. Quests are updated with the record
    /// after its cap has been raised.
    /// </summary>
    public EconomyBuyResult AttemptRaiseLevelCap(Character character)
    {
        int coinCost = character.Rarity.LevelCapRaiseCoinCost;
        int raiseAmount = character.Rarity.LevelCapRaiseAmount;

        using (Persistence.ISave save = Persistence.BeginSave())
        {
            if (Singleton<Player>.Shared.TrySpendCoins(coinCost, save))
            {
                CharacterRecord record = Singleton<Player>.Shared.GetRecord(character);
                record.RaiseLevelCap(raiseAmount, save);
                Analytics.ReportLevelCapRaised(character, raiseAmount, record.LevelIndexMax);
                Singleton<Player>.Shared.DailyQuest.ConsumeLevelCapIncreaseResult(record, save);
                Singleton<Player>.Shared.MainlineQuest.ConsumeLevelCapIncreaseResult(record, save);
                return new EconomyBuyResult()
                {
                    Paid = new EconomyAmount(Currencies.Coins, coinCost)
                };
            }

            return EconomyBuyResult.Fail;
        }
    }

    /// <summary>
    /// True only on iPhone, the only platform where RestoreTransactions does anything beyond its
    /// state check.
    /// </summary>
    public bool IsRestoreTransactionsFeatureAvailable
    {
        get
        {
            return UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer;
        }
    }

    /// <summary>
    /// On other platforms it returns after the state check without doing anything.
    /// </summary>
    public void RestoreTransactions()
    {
        if (state != States.Loaded)
        {
            Debug.LogErrorFormat(this, "Ignoring call to restore transactions, since store is {0}", state);
            return;
        }

        if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
        {
            IAppleExtensions ae = storeExtensions.GetExtension<IAppleExtensions>();
            ae.RestoreTransactions(OnTransactionsRestored);
        }
    }

    /// <summary>
    /// Only logs the outcome; any restored purchases are delivered through ProcessPurchase.
    /// </summary>
    void OnTransactionsRestored(bool ok)
    {
        if (ok)
        {
            Debug.LogFormat(this, "Transactions restored");
        }
        else
        {
            Debug.LogErrorFormat(this, "Transaction restoration failed");
        }
    }


    /// <summary>
    /// The first available option with a positive cost becomes the reference with value 1, and
    /// later options are scaled against its gems-per-cost ratio. Unavailable options keep their
    /// previous value.
    /// </summary>
    private void CalculateGemBuyValues()
    {
        float? lowestRatio = null;
        for (int iGBO = 0; iGBO < gemBuyOptions.Length; iGBO++)
        {
            GemBuyOption gbo = gemBuyOptions[iGBO];
            if (!gbo.IsAvailable)
                continue;

            if (gbo.CurrencyCost <= 0)
            {
                gbo.ChangeValue(0);
                continue;
            }
            
            // For example, a reference of 100 gems at 9900 and a pack of 550 gems at 49900 give
            // about 0.01010 and 0.01102, so the pack's value is about 1.09.
            float ratio = (float)gbo.GemsGained / gbo.CurrencyCost;

            if (!lowestRatio.HasValue)
            {
                lowestRatio = ratio;
                gbo.ChangeValue(1);
            }
            else
            {
                gbo.ChangeValue(ratio / lowestRatio.Value);
            }
        }
    }

    /// <summary>
    /// Index 0 is the reference with value 1, and each later option's coins-per-gem ratio is
    /// divided by it.
    /// </summary>
    private void CalculateCoinBuyValues()
    {
        float ratioLowest = 1;
        for (int iCBO = 0; iCBO < coinBuyOptions.Length; iCBO++)
        {
            CoinBuyOption cbo = coinBuyOptions[iCBO];

            // This is float division, so a GemCost of 0 gives an infinite ratio, or NaN when
            // CoinsGained is also 0.
            float ratio = (float)cbo.CoinsGained / cbo.GemCost;

            if (iCBO == 0)
            {
                ratioLowest = ratio;
                cbo.Value = 1;
            }
            else
            {
                cbo.Value = ratio / ratioLowest;
            }
        }
    }

    /// <summary>
    /// Same scheme as CalculateCoinBuyValues, using lives per gem with index 0 as the reference.
    /// </summary>
    private void CalculateLifeBuyValues()
    {
        float ratioLowest = 1;
        for (int iLBO = 0; iLBO < lifeBuyOptions.Length; iLBO++)
        {
            LifeBuyOption lbo = lifeBuyOptions[iLBO];

            float ratio = (float)lbo.LivesGained / lbo.GemCost;

            if (iLBO == 0)
            {
                ratioLowest = ratio;
                lbo.Value = 1;
            }
            else
            {
                lbo.Value = ratio / ratioLowest;
            }
        }
    }
}
