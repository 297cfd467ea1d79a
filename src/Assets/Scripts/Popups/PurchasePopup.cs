/*
 * Shows the premium-currency store popup, fills each purchase button with an amount and a price,
 * and runs an in-app purchase through Amazon or Google billing depending on SaveController flags.
 * Start wires the button delegates and the age-gate event once, and Init restyles the buttons each
 * time the popup is shown. A tap goes through PurchaseDelegate to HandlePurchaseClicked, which
 * subscribes to the store's events before requesting the product. Amazon success grants patties at
 * once, while on Google the success event or a pause/resume after the awaiting-verification event
 * starts GoogleTransactionCompleted, which consumes the product and grants after a delay. The
 * buttonLocked flag gates every input path.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Globalization;
using DeltaDNA;

public class PurchasePopup : MonoBehaviour
{
	[SerializeField]
	private UIButton3D[] PurchaseButtons;

	[SerializeField]
	private UIButton3D CloseButton;
	
	[SerializeField]
	private SpriteText Header;

	[SerializeField]
	private Sprite ActiveButton;
	
	[SerializeField]
	private Sprite PendingButton;

	[SerializeField]
	private Sprite[] ActivePatty;

	[SerializeField]
	private Sprite PendingPatty;
	
	[SerializeField]
	private TextAsset font1;
	
	[SerializeField]
	private TextAsset font2;
	
	[SerializeField]
	private Material material1;

	[SerializeField]
	private Material material2;

    /// <summary>
    /// Rows are indexed by purchaseIndex - 1. Column 0 is the patty amount with a thousands
    /// separator and column 1 is the displayed price. Start replaces these defaults with
    /// SaveController's prices.
    /// </summary>
    private string[,] purchaseData = new string[,] {{"2,000", "$5.99"},
	                                                {"4,000", "$5.99"}, 
	                                                {"10,000", "$5.99"},
													{"25,000","$5.99"},
													{"50,000","$5.99"}};
    /// <summary>
    /// Rest scales are captured in Start so a pressed button can shrink to 80% and then be restored
    /// exactly.
    /// </summary>
    private Vector3 PurchaseButtonScale;
    private Vector3 CloseButtonScale;

    private string currentCurrency = "USD";
    private string currentCountry = string.Empty;

    /// <summary>
    /// Blocks all button input and Escape while a purchase or close sequence runs; each handler
    /// that ends a flow sets it back to false.
    /// </summary>
    private bool buttonLocked;
	/// <summary>
	/// Set on PRESS so that only a release or tap that follows a press acts. The purchase and close
	/// buttons share it.
	/// </summary>
	private bool buttonPressed;
	/// <summary>
	/// One-based and parsed from the tapped button's GameObject name. It is used both as the
	/// product id suffix and, minus one, as the purchaseData row.
	/// </summary>
	private int purchaseIndex = 0;

    private bool  Google = false;
    private bool Amazon = false;
    /// <summary>
    /// True from the Google purchase request until GoogleTransactionCompleted or a Google failure;
    /// it keeps Escape from closing the popup mid-purchase.
    /// </summary>
    private bool doingGoogleIAP = false;
    /// <summary>
    /// Set by the awaiting-verification event. Whichever of the success event or OnApplicationPause
    /// sees it first clears it and starts the reward, so the patties are granted once.
    /// </summary>
    private bool rewardInProgress = false;

    [SerializeField]
    private GameObject LoadingSpinner;
	
    void Start()
	{
        Amazon = SaveController.Instance.GetAmazon();
        Google = SaveController.Instance.GetGoogle();
        ScreenManager.Instance.AgeGateConfirmed += AgeGatePopupConfirmed;
		// Prices are read before labelling, so each button index i needs a row i in the returned
		// array; fewer rows make GetValue throw.
		purchaseData = SaveController.Instance.GetPrices();
	    for (int i = 0; i < PurchaseButtons.Length; i++)
	    {
			PurchaseButtons[i].transform.Find("Amount").GetComponent<SpriteText>().Text = (string)purchaseData.GetValue(i, 0);
			PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().Text = (string)purchaseData.GetValue(i, 1);
		}
        
        for(int i = 0; i < PurchaseButtons.Length; i++)
            PurchaseButtons[i].AddInputDelegate(PurchaseDelegate);
        
        PurchaseButtonScale = PurchaseButtons[0].transform.localScale;
        CloseButton.AddInputDelegate(CloseDelegate);
        CloseButtonScale = this.CloseButton.transform.localScale;
        // Enlarges the close button's hit box by half in each dimension without changing how it
        // looks, e.g. a 1×1 collider becomes 1.5×1.5.
        this.CloseButton.GetComponent<BoxCollider>().size *= 1.5f;

        // The analytics currency is decided from the first button's label alone: any label other
        // than "$1.99" switches it to EUR, otherwise it stays USD.
        if (PurchaseButtons[0].transform.Find("Cost").GetComponent<SpriteText>().Text != "$1.99")
            this.currentCurrency = "EUR";
	}

    /// <summary>
    /// Unity calls this on both pause and resume. Because pauseStatus is not checked, the first
    /// call after the awaiting-verification event starts the reward.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // rewardInProgress is cleared first so that a later success event does not start
        // GoogleTransactionCompleted a second time.
        if (doingGoogleIAP && rewardInProgress)
        {
            rewardInProgress = false;
            StartCoroutine(GoogleTransactionCompleted());
        }
        Debug.Log("Testing if this works");
    }

	/// <summary>
	/// Called each time the popup is shown, after Start has read the prices. It refreshes the
	/// labels, picks the header text and restyles every button as pending or active.
	/// </summary>
	public void Init() 
	{
        // A visible spinner means a Google completion was under way, so the completion routine
        // starts again, consuming and granting for the current purchaseIndex.
        if (LoadingSpinner.activeSelf)
        {
            StartCoroutine(GoogleTransactionCompleted());
        }

        Amazon = SaveController.Instance.GetAmazon();
        Google = SaveController.Instance.GetGoogle();
		for(int i = 0; i < PurchaseButtons.Length; i++)
		{
			PurchaseButtons[i].transform.Find("Amount").GetComponent<SpriteText>().Text = (string)purchaseData.GetValue(i,0);
			PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().Text = (string)purchaseData.GetValue(i,1);
		}
        
		// The KP menu flag picks the plain store header. It is reset so that a later opening from
		// elsewhere shows the "notenough" header instead.
		if(ScreenManager.Instance.GetKPMenuClicked())
		{
            Header.Text = SaveController.Instance.GetText("purchase_header");
            ScreenManager.Instance.SetKPMenuClicked(false);
        }
		else
		{
			Header.Text = SaveController.Instance.GetText("notenough");
		}
		
        SaveController.Instance.CheckInternetInits();
        
        for (int i = 0; i < PurchaseButtons.Length; i++)
		{
			// A button whose cost label holds the localized pending text gets the pending sprites
			// and font. HandlePurchaseClicked checks the same text and shows the Pending popup
			// instead of buying.
			if(PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().Text == SaveController.Instance.GetText("pending_header"))
			{
				PurchaseButtons[i].GetComponent<SpriteRenderer>().sprite = PendingButton;
				PurchaseButtons[i].transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = PendingPatty;
				PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().Color = new Color(255f, 255f, 255f);
				PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().SetFont(font1, material1);
				PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().CharacterSpacing = 1.05f;
                PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().SetCharacterSize(0.35f);
                // Only the third button's patty child sits at a different x offset in each style,
                // so only that one is moved.
                if (i == 2)
                {
                    PurchaseButtons[i].transform.GetChild(2).localPosition =
                        new Vector3(-1.564046f, PurchaseButtons[i].transform.GetChild(2).transform.localPosition.y,
                            PurchaseButtons[i].transform.GetChild(2).transform.localPosition.z);
                }
			}
			else
			{
				PurchaseButtons[i].GetComponent<SpriteRenderer>().sprite = ActiveButton;
				// ActivePatty is indexed by button position, so it needs at least as many entries
				// as PurchaseButtons.
				PurchaseButtons[i].transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = ActivePatty[i];
				PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().Color = new Color(37f, 119f, 36f);
				PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().SetFont(font2, material2);
				PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().CharacterSpacing = 1.3f;
                PurchaseButtons[i].transform.Find("Cost").GetComponent<SpriteText>().SetCharacterSize(0.5f);
                if (i == 2)
                {
                    PurchaseButtons[i].transform.GetChild(2).localPosition =
                        new Vector3(-1.699754f, PurchaseButtons[i].transform.GetChild(2).transform.localPosition.y,
                            PurchaseButtons[i].transform.GetChild(2).transform.localPosition.z);
                }
            }
        }
    }
	
	void Update()
    {
        // Escape closes the popup like the close button does, but not while input is locked or a
        // Google purchase is running.
        if (!buttonLocked && !doingGoogleIAP && Input.GetKeyDown(KeyCode.Escape))
        {
            buttonLocked = true;
            StartCoroutine(HandleCloseClicked());
        }
    }
	
	/// <summary>
	/// On press, shrinks the button. On a release or tap that follows a press, it locks input and
	/// starts the purchase. Both RELEASE and TAP restore the scale.
	/// </summary>
	void PurchaseDelegate(ref POINTER_INFO ptr) 
	{
		if(!buttonLocked)
		{
            switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				ptr.targetObj.transform.localScale = (PurchaseButtonScale * 0.8f);
				AudioController.Play("sfx_general_button");
				buttonPressed = true;
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			   if(buttonPressed)
			   {
				   buttonPressed = false;
				   // Button names must be integers. For example, a button named "3" gives
				   // purchaseIndex 3, product suffix 3 and purchaseData row 2; a non-numeric name
				   // throws here.
				   purchaseIndex = int.Parse(ptr.targetObj.name);
				   buttonLocked = true;
				   StartCoroutine(HandlePurchaseClicked());
			   }
				ptr.targetObj.transform.localScale = PurchaseButtonScale;
				break;
			}
		}
    }

	/// <summary>
	/// When the age gate is confirmed from the purchase screen, the purchase starts again using the
	/// last stored purchaseIndex.
	/// </summary>
	void AgeGatePopupConfirmed()
	{
		string location = ScreenManager.Instance.GetAgeGateLocation();
		if(location == "Purchase")
		{
			buttonLocked = true;
			StartCoroutine(HandlePurchaseClicked());
		}
	}
	
	IEnumerator HandlePurchaseClicked() 
	{
		// The short wait moves the work out of the input callback into a later frame.
		yield return new WaitForSeconds(0.001f);
		
        // A pending button skips the store entirely; it only unlocks input and opens the Pending
        // popup.
        if (PurchaseButtons[purchaseIndex - 1].transform.Find("Cost").GetComponent<SpriteText>().Text != SaveController.Instance.GetText("pending_header"))
		{
            // Handlers are added on every request and removed in the success and failure handlers,
            // so each request is matched by one removal.
            if (Amazon)
            {
               
                AmazonIAPManager.purchaseSuccessfulEvent += PurchaseSuccessful;
                AmazonIAPManager.purchaseFailedEvent += PurchaseFailed;
                AmazonIAP.initiatePurchaseRequest("com.brimevex.BubbleParty.krabbypattypack" + purchaseIndex);
            }
            else if (Google)
            {
                GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseCompleteAwaitingVerification;
                GoogleIABManager.purchaseSucceededEvent += PurchaseSuccessful;
                GoogleIABManager.purchaseFailedEvent += PurchaseFailedGoogle;

                // Pack 1 uses a separately named Google product id, while every other pack appends
                // purchaseIndex to the common prefix. The same split is repeated wherever a Google
                // product is consumed.
                if (purchaseIndex != 1) 
                {
                    GoogleIAB.purchaseProduct("com.brimevex.bubbleparty.krabbypattypack" + purchaseIndex);
                }
                else 
                {
                    GoogleIAB.purchaseProduct("com.brimevex.bubbleparty.krabbypattiespack1");
                }
                // On Google, input is unlocked right away, and doingGoogleIAP alone marks the
                // running purchase until a callback ends it.
                doingGoogleIAP = true;
                buttonLocked = false;
            }
        }
		else
		{
            yield return new WaitForSeconds(0.001f);
            buttonLocked = false;
			ScreenManager.Instance.ShowPopup("Pending");
		}

	}

    /// <summary>
    /// Handles Amazon success: it sends a transaction event through the DeltaDNA SDK, removes the
    /// Amazon handlers, adds the pack's patties and closes the popup.
    /// </summary>
    private void PurchaseSuccessful(AmazonReceipt transaction)
    {
        int allTime;
        int weekly;
        int monthly; 

        SaveController.Instance.GetHighScores(out weekly, out monthly, out allTime);
        // Real currency spent is the price with every non-digit removed, so "$5.99" becomes 599.
        // The received amount is parsed with thousands separators, so "2,000" gives 2000. A price
        // with no digits makes int.Parse throw.
        EventBuilder transactionEvent = new EventBuilder()
                    .AddParam("productsSpent",
                                new ProductBuilder().AddRealCurrency(this.currentCurrency,
                                                                        int.Parse(new string((from c in this.purchaseData[this.purchaseIndex - 1, 1] 
                                                                                                where char.IsDigit(c)
                                                                                                select c).ToArray<char>()
                                                                            ))
                                                                    ))
                    .AddParam("productsReceived", 
                                new ProductBuilder().AddVirtualCurrency("krabby_patties", "PREMIUM", 
                                                                        int.Parse(this.purchaseData[this.purchaseIndex - 1, 0],
                                                                                                        NumberStyles.AllowThousands)
                                                                        )
                                )
                    .AddParam("transactionServer", "AMAZON")
                    .AddParam("transactionType", "PURCHASE")
                    .AddParam("paymentCountry", this.currentCountry)
                    .AddParam("productID", transaction.sku)
                    .AddParam("transactionID", transaction.type)
                    .AddParam("transactionName", "IAP")
                    .AddParam("userScore", allTime)
                    .AddParam("userLevel", SaveController.Instance.GetLevel())
                    .AddParam("userXP", SaveController.Instance.GetCurrentPatties())
                    .AddParam("transactionReceipt", transaction.token);
        Singleton<SDK>.Instance.TriggerEvent("transaction", transactionEvent);


        if (Amazon) 
        {
            AmazonIAPManager.purchaseSuccessfulEvent -= PurchaseSuccessful;
            AmazonIAPManager.purchaseFailedEvent -= PurchaseFailed;
        }

        SaveController.Instance.FinishedIAP();
        // The grant reads the same purchaseData row as the analytics event, so the amount reported
        // and the amount added match.
        SaveController.Instance.SetCurrentPatties(SaveController.Instance.GetCurrentPatties() + int.Parse((string)purchaseData.GetValue(purchaseIndex-1,0),NumberStyles.AllowThousands));

        ScreenManager.Instance.HandlePurchaseYes();

        GetComponent<Animator>().SetBool("easeIn", false);
        ScreenManager.Instance.PopupClosed();
        buttonLocked = false;
    }

    /// <summary>
    /// Handles Google success: it sends the transaction event and removes all three Google
    /// handlers. Patties are granted only through GoogleTransactionCompleted, and only if the
    /// awaiting-verification event came first.
    /// </summary>
    private void PurchaseSuccessful(GooglePurchase transaction)
    {
        int allTime;
        int weekly;
        int monthly;

        SaveController.Instance.GetHighScores(out weekly, out monthly, out allTime);
        EventBuilder transactionEvent = new EventBuilder()
                    .AddParam("productsSpent",
                                new ProductBuilder().AddRealCurrency(this.currentCurrency,
                                                                        int.Parse(new string((from c in this.purchaseData[this.purchaseIndex - 1, 1]
                                                                                              where char.IsDigit(c)
                                                                                              select c).ToArray<char>()
                                                                            ))))
                    .AddParam("productsReceived",
                                new ProductBuilder().AddVirtualCurrency("krabby_patties", "PREMIUM",
                                                                        int.Parse(this.purchaseData[this.purchaseIndex - 1, 0],
                                                                                                        NumberStyles.AllowThousands)
                                                                        )
                                )
                    .AddParam("transactionServer", "GOOGLE")
                    .AddParam("transactionType", "PURCHASE")
                    .AddParam("paymentCountry", this.currentCountry)
                    .AddParam("productID", transaction.productId)
                    .AddParam("transactionID", transaction.orderId)
                    .AddParam("transactionName", "IAP")
                    .AddParam("userScore", allTime)
                    .AddParam("userLevel", SaveController.Instance.GetLevel())
                    .AddParam("userXP", SaveController.Instance.GetCurrentPatties())
                    .AddParam("transactionReceipt", transaction.purchaseToken);
        Singleton<SDK>.Instance.TriggerEvent("transaction", transactionEvent);


        if (Google)
        {
            GoogleIABManager.purchaseSucceededEvent -= PurchaseSuccessful;
            GoogleIABManager.purchaseFailedEvent -= PurchaseFailedGoogle;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= PurchaseCompleteAwaitingVerification;
        }
        
        if (rewardInProgress)
        {
            rewardInProgress = false;
            StartCoroutine(GoogleTransactionCompleted());
        }
    }
	
	/// <summary>
	/// Closes the popup after a purchase that did not go through, restoring input and requesting an
	/// internet check.
	/// </summary>
	void PurchaseCancelled(string transaction)
	{
		SaveController.Instance.FinishedIAP();
		ScreenManager.Instance.HandlePurchaseNo();
		GetComponent<Animator>().SetBool("easeIn", false);
		ScreenManager.Instance.PopupClosed();
        SaveController.Instance.CheckForInternet(true);
        buttonLocked = false;
	}

    /// <summary>
    /// On Amazon failure, removes the Amazon handlers, ends the IAP in SaveController and closes
    /// the popup without granting anything.
    /// </summary>
    void PurchaseFailed(string transaction)
    {
        if (Amazon)
        {
            AmazonIAPManager.purchaseSuccessfulEvent -= PurchaseSuccessful;
            AmazonIAPManager.purchaseFailedEvent -= PurchaseFailed;
        }

        SaveController.Instance.FinishedIAP();
        ScreenManager.Instance.HandlePurchaseNo();
        GetComponent<Animator>().SetBool("easeIn", false);
        ScreenManager.Instance.PopupClosed();
        SaveController.Instance.CheckForInternet(true);
        buttonLocked = false;
    }

    /// <summary>
    /// On Google failure, clears the reward flag, removes every Google handler, consumes the
    /// product id for purchaseIndex and closes the popup without granting anything.
    /// </summary>
    private void PurchaseFailedGoogle(string transaction, int transactionID) 
    {
        rewardInProgress = false;
        GoogleIABManager.purchaseSucceededEvent -= PurchaseSuccessful;
        GoogleIABManager.purchaseFailedEvent -= PurchaseFailedGoogle;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= PurchaseCompleteAwaitingVerification;
        if (purchaseIndex != 1)
        {
            GoogleIAB.consumeProduct("com.brimevex.bubbleparty.krabbypattypack" + purchaseIndex);
        }
        else
        {
            GoogleIAB.consumeProduct("com.brimevex.bubbleparty.krabbypattiespack1");
        }
        doingGoogleIAP = false;
        SaveController.Instance.FinishedIAP();
        ScreenManager.Instance.HandlePurchaseNo();
        GetComponent<Animator>().SetBool("easeIn", false);
        ScreenManager.Instance.PopupClosed();
        SaveController.Instance.CheckForInternet(true);
        buttonLocked = false;
    }

    /// <summary>
    /// Only records that a reward is owed; the grant waits for the success event or the next pause
    /// or resume.
    /// </summary>
    private void PurchaseCompleteAwaitingVerification(string responseData, string signature)
    {
        rewardInProgress = true;
    }

    /// <summary>
    /// Follows the same press-then-release pattern as PurchaseDelegate and shares buttonPressed and
    /// buttonLocked with it. Here the scale is restored only when the close goes ahead.
    /// </summary>
    void CloseDelegate(ref POINTER_INFO ptr) 
	{
		if(!buttonLocked)
		{
            switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				CloseButton.transform.localScale = (CloseButtonScale * 0.8f);
				buttonPressed = true;
				AudioController.Play("sfx_close_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if(buttonPressed)
				{
					buttonPressed = false;
					buttonLocked = true;
					CloseButton.transform.localScale = CloseButtonScale;
					StartCoroutine(HandleCloseClicked());
				}
				break;
			}
		}
    }

    /// <summary>
    /// Tells ScreenManager the purchase was declined and starts the ease-out animation. It then
    /// waits 0.15 s before reporting the popup closed and unlocking input.
    /// </summary>
    IEnumerator HandleCloseClicked() 
	{
		yield return new WaitForSeconds(0.001f);
		
		ScreenManager.Instance.HandlePurchaseNo();
		GetComponent<Animator>().SetBool("easeIn", false);
		yield return new WaitForSeconds(0.15f);
		ScreenManager.Instance.PopupClosed();
		buttonLocked = false;
    }

    /// <summary>
    /// Consumes the Google product so it can be bought again and hides the close button and the
    /// first three purchase buttons behind the spinner. After 3 s it grants the patties for
    /// purchaseIndex, then restores the UI.
    /// </summary>
    IEnumerator GoogleTransactionCompleted()
    {
        if (purchaseIndex != 1)
        {
            GoogleIAB.consumeProduct("com.brimevex.bubbleparty.krabbypattypack" + purchaseIndex);
        }
        else
        {
            GoogleIAB.consumeProduct("com.brimevex.bubbleparty.krabbypattiespack1");
        }
        
        LoadingSpinner.SetActive(true);
        CloseButton.gameObject.SetActive(false);
        PurchaseButtons[0].gameObject.SetActive(false);
        PurchaseButtons[1].gameObject.SetActive(false);
        PurchaseButtons[2].gameObject.SetActive(false);

        // WaitForSeconds runs on scaled time, so a zero timeScale would keep the spinner up.
        yield return new WaitForSeconds(3.0f);

        SaveController.Instance.FinishedIAP();
        SaveController.Instance.SetCurrentPatties(SaveController.Instance.GetCurrentPatties() + int.Parse((string)purchaseData.GetValue(purchaseIndex - 1, 0), NumberStyles.AllowThousands));
        ScreenManager.Instance.HandlePurchaseYes();
        GetComponent<Animator>().SetBool("easeIn", false);
        yield return new WaitForSeconds(0.15f);

        LoadingSpinner.SetActive(false);
        CloseButton.gameObject.SetActive(true);
        PurchaseButtons[0].gameObject.SetActive(true);
        PurchaseButtons[1].gameObject.SetActive(true);
        PurchaseButtons[2].gameObject.SetActive(true);
        ScreenManager.Instance.PopupClosed();
        buttonLocked = false;
        // Cleared last so that Escape stays blocked until the UI is fully restored.
        doingGoogleIAP = false;
    }
}
