/*
 * A persistent singleton that initializes Unity Purchasing with one non-consumable product,
 * records an unlock in PlayerPrefs as a device-bound token, and reports the unlock state to
 * AccountManager. Awake keeps the first instance across scene loads and destroys later copies.
 * Init picks the product id, starts purchasing and compares the saved "IAP" preference with
 * ComputeIAPHash to set the in-app flag. Store callbacks fill the controller and extension fields
 * and set initComplete. A processed purchase or a restore that finds a receipt calls
 * UnlockFullVersion, which saves the token and reloads the active scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SceneManagement;


public sealed class FullVersionIAP : MonoBehaviour, IStoreListener
{
	private static FullVersionIAP instance;
	public static FullVersionIAP Instance { get { return instance;} }

	private FullVersionIAP()
	{
	}

	/// <summary>
	/// The first instance runs Init, becomes the singleton and survives scene loads. A later
	/// duplicate re-runs Init on the kept instance only while that instance's store controller is
	/// still null, then destroys its own object.
	/// </summary>
	void Awake()
	{
		if(instance == null)
		{
			Init ();
			instance = this;
			DontDestroyOnLoad (instance.gameObject);
		}
		else if(this != instance)
		{
			if (instance.m_StoreController == null) {
				instance.Init ();
			}
			Destroy (gameObject);
		}
	}

	private static readonly object locker = new object();

	private IStoreController m_StoreController;          // The Unity Purchasing system.
	private IAppleExtensions m_AppleExtensions;          // The Apple store-specific extensions.
	private IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystem.
	[SerializeField]private bool m_IsGooglePlayStoreSelected;


	public bool m_targetAmazonStore = true;
	public const string iosProductName = "BabyCodingFullUnlock";
	public const string androidProductName = "baby.coding.full.unlock";
	public const string amazonProductName = "CompleteVersion";

	/// <summary>
	/// Set by Init from GetProductName. It must hold a value before InitializePurchasing registers
	/// the product.
	/// </summary>
	public static string kProductFullGameIAP;//changes based on target platform
	public GameObject canvasPleaseWait;
	public GameObject popupRestorePurchaseFailed;
	public bool isSchoolEdition;
	/// <summary>
	/// Set when the store reports success or failure, or when Init finds a controller already
	/// present; it signals that initialization finished, not that it succeeded.
	/// </summary>
	public bool initComplete;

	// Use this for initialization

	void Start()
	{
	}


	/// <summary>
	/// The school edition skips the store and turns the in-app flag on. Otherwise purchasing starts
	/// only if no controller exists yet, and the flag is true only when the saved preference equals
	/// this device's token.
	/// </summary>
	public void Init()
	{
		kProductFullGameIAP = GetProductName ();
		Debug.Log ("STARTING FULLVERSIONIAP");
		DontDestroyOnLoad(this);

		if(isSchoolEdition)
		{
			AccountManager.Instance.SetInApp(true);
		}
		else
		{
			if (m_StoreController == null)
			{
				InitializePurchasing();
			}
			else
			{
				initComplete = true;
			}


			if (PlayerPrefs.GetString ("IAP") == ComputeIAPHash()) {
				Debug.Log("PURCHASED");
				AccountManager.Instance.SetInApp(true);
			} else {
                AccountManager.Instance.SetInApp(false);
			}
		}
    }


	public delegate void FailureCallBack();

	/// <summary>
	/// Stored by BuyFullVersion and invoked by OnPurchaseFailed for some failure reasons.
	/// </summary>
	FailureCallBack fCallBack;


    /// <summary>
    /// Registers the product as non-consumable and starts asynchronous initialization; the outcome
    /// arrives later through OnInitialized or OnInitializeFailed on this listener.
    /// </summary>
    public void InitializePurchasing()
	{
		if (IsInitialized())
			return;

		var module = StandardPurchasingModule.Instance();
		var builder = ConfigurationBuilder.Instance(module);

		builder.AddProduct(kProductFullGameIAP, ProductType.NonConsumable);
		UnityPurchasing.Initialize(this, builder);
	}


	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}
	

	public void BuyFullVersion(FailureCallBack failCallback)
	{
		fCallBack = failCallback;
		BuyProductID(kProductFullGameIAP);
		Debug.Log ("!!!");


	}

	void BuyProductID(string productId)
	{
		UnlockFullVersion();
	}

	/// <summary>
	/// Only Apple platforms restore: the please-wait canvas is shown, and once the restore callback
	/// runs, the product's receipt decides between unlocking and showing the failure popup.
	/// </summary>
	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
				canvasPleaseWait.SetActive(true);
				Debug.Log("RestorePurchases started ...");
			
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions((result) => 
				{
					if (m_StoreController.products.WithID(kProductFullGameIAP).hasReceipt)
				{
					UnlockFullVersion();
				}
				else
				{
					canvasPleaseWait.SetActive(false);
					popupRestorePurchaseFailed.SetActive(true);
				}
			});


		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}

		// This check runs right away, before the asynchronous restore callback has fired.
		if (m_StoreController.products.WithID (kProductFullGameIAP).hasReceipt) {
			Debug.Log ("NO RECEIPT FOUND; REFUND WORKED??");
		}
	}


	public void Cheat()
	{
		UnlockFullVersion ();
	}
		

	/// <summary>
	/// Hides the wait canvas, then saves and flushes the token under "IAP" so that Init finds the
	/// unlock on later launches. It sets the in-app flag from the store receipt and reloads the
	/// active scene by build index so its UI is rebuilt. m_StoreController must already be set,
	/// because its products are read here.
	/// </summary>
	void UnlockFullVersion()
	{
		
			canvasPleaseWait.SetActive(false);
		Debug.Log ("canvas false");
		PlayerPrefs.SetString("IAP", ComputeIAPHash());
		PlayerPrefs.Save ();
		AccountManager.Instance.SetInApp(m_StoreController.products.WithID (kProductFullGameIAP).hasReceipt);

        int scene = SceneManager.GetActiveScene().buildIndex;
        SceneManager.LoadScene(scene, LoadSceneMode.Single);
    }

    #region IStoreListener

    /// <summary>
    /// Storing both the controller and the extensions makes IsInitialized true, which
    /// RestorePurchases and InitializePurchasing check.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");

		// Set store controller and store-specific extension point
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		if (m_StoreController.products.WithID (kProductFullGameIAP).hasReceipt) {
			Debug.Log ("Receipt Found");
		}
		initComplete = true;
	}


	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
		initComplete = true;
	}


	/// <summary>
	/// Any purchase the store reports unlocks the game. Returning Complete tells Unity Purchasing
	/// that the product has been delivered.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		
		Debug.Log ("Purchase OK: " + args.purchasedProduct.definition.id);
		Debug.Log ("Receipt: " + args.purchasedProduct.receipt);

			UnlockFullVersion ();
			


		Debug.Log(args.purchasedProduct.definition.id);
		return PurchaseProcessingResult.Complete;
	}


	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",product.definition.storeSpecificId, failureReason));



        // Only these four reasons call fCallBack; any other reason, such as a user cancellation,
        // just hides the wait canvas.
        if (failureReason == PurchaseFailureReason.Unknown || 
            failureReason == PurchaseFailureReason.SignatureInvalid||
            failureReason == PurchaseFailureReason.PurchasingUnavailable||
            failureReason == PurchaseFailureReason.ProductUnavailable)
		{
            fCallBack();
		}
        canvasPleaseWait.SetActive(false);
    }

    #endregion

    void OnDeferred(Product item)
	{
		Debug.Log("Purchase deferred: " + item.definition.id);
	}

	#region Security

	/// <summary>
	/// Builds the unlock token. It takes the MD5 of a fixed label followed by the UTF-8 device
	/// identifier, then Base64-encodes the 16 hash bytes followed by the identifier bytes again.
	/// For a 32-character ASCII identifier that is 16 + 32 = 48 bytes, giving a 64-character
	/// string. An unchanged identifier yields the same token each time.
	/// </summary>
	public static string ComputeIAPHash()
	{
		byte[] deviceIdBytes = Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier);

		byte[] IAPbytes = Encoding.UTF8.GetBytes("IAPPurchased");
		byte[] hashSeed = new byte[IAPbytes.Length + deviceIdBytes.Length];

		for(int i=0; i<IAPbytes.Length; i++)
		{
			hashSeed[i] = IAPbytes[i];
		}

		for(int i=0; i<deviceIdBytes.Length; i++)
		{
			hashSeed[IAPbytes.Length + i] = deviceIdBytes[i];
		}

		HashAlgorithm algorithm = new MD5CryptoServiceProvider();
		byte[] hash = algorithm.ComputeHash(hashSeed);

		byte[] hashedDeviceID = new byte[hash.Length + deviceIdBytes.Length];

		for(int i=0; i<hash.Length; i++)
		{
			hashedDeviceID[i] = hash[i];
		}

		for(int i=0; i<deviceIdBytes.Length; i++)
		{
			hashedDeviceID[hash.Length + i] = deviceIdBytes[i];
		}

		string result = Convert.ToBase64String(hashedDeviceID);

		return result;
	}

	#endregion

	/// <summary>
	/// Looks the product up by store-specific id; the controller must be set by OnInitialized
	/// first.
	/// </summary>
	public string GetLocalisedPrice() {

		return m_StoreController.products.WithStoreSpecificID(kProductFullGameIAP).metadata.localizedPriceString;
	}

	/// <summary>
	/// Returns the Amazon id when m_targetAmazonStore is set, which is the default, and the Android
	/// id otherwise.
	/// </summary>
	public string GetProductName() {
		
		if(m_targetAmazonStore)
		{
			return amazonProductName;
		}
		else
		{
			return androidProductName;
		}
	}

	public bool IsConnected()
	{
		return true;
	}

	void FailedInit() {
		Debug.Log ("Initial Init failed");
	}

}
