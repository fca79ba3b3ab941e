/*
 * Static helpers for the UI: unit-cap and store-error popups, loading assets into NGUI widgets,
 * shortening label text, showing, hiding and enabling widgets in bulk, and checking usernames. The
 * two BuyItem overloads are layered. The richer one wraps the basic one, which can ask for
 * confirmation, lets a base update provider run first, and then asks the Player for the purchase
 * behind a waiting screen. Buying hard currency runs from the spend popup to the buy popup to
 * RequestHardCurrencyPurchase, and the analytics funnels move forward at each step. Popups come
 * from the PopupManager singleton and player data comes from Player.Get().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// General UI helper functions
public static class UICommon
{
    /// <summary>
    /// FormatForLabel appends this to text it had to shorten, and its three characters count
    /// against the label's space.
    /// </summary>
    private const string m_TruncatedTextSuffix = "...";

    // Loc Strings
    private const string m_ShopConfirmTitleLabel = "Label_BuyConfirmation_Title";
    private const string m_ShopConfirmMessageLabel = "Label_BuyConfirmation";
    private const string m_ShopBuyButton = "Button_Buy";
    private const string m_ShopCancelButton = "Button_Cancel";
    private const string m_OkButton = "Button_OK";
    private const string m_ArsenalAlmostFullTitleLabel = "Label_UnitSoftCap_Title";
    private const string m_ArsenalAlmostFullLabel = "Label_UnitSoftCap";
    private const string m_ArsenalFullTitleLabel = "Label_UnitHardCap_Title";
    private const string m_ArsenalFullLabel = "Label_UnitHardCap";
    private const string m_ArsenalFullNotReceivedLabel = "Label_UnitNotReceived";
    private const string m_UnableToConnectToAppStoreTitleLabel = "Label_UnableToConnectToAppStoreTitle";
    private const string m_UnableToConnectToAppStoreLabel = "Label_UnableToConnectToAppStore";
    private const string m_UnableToConnectToAppStoreSignInNowLabel = "Label_UnableToConnectToAppStoreOKCancel";
    private const string m_OutstandingPurchasesTitleLabel = "Label_PurchasesOutstandingTitle";
    private const string m_OutstandingPurchasesLabel = "Label_PurchasesOutstanding";

    /// <summary>
    /// Result of the string overload of ValidateGunstormUsername; the character overload turns
    /// TooLong into Valid and rejects the character instead.
    /// </summary>
    public enum EUsernameIncompatibility
    {
        Valid,
        TooShort,
        TooLong,
        YourPlayername
    }

    /// <summary>
    /// Character-code ranges a name may contain, built once in the static constructor; a typed
    /// character outside every range is dropped by the character overload of
    /// ValidateGunstormUsername.
    /// </summary>
    private static List<Range> supportedCharacters;

    /// <summary>
    /// Adds the hyphen, the digits, the upper-case letters, the underscore and the lower-case
    /// letters; a one-argument Range covers a single character.
    /// </summary>
    static UICommon()
    {
        List<Range> list = new List<Range>();
        list.Add(new Range((int)'-'));
        list.Add(new Range((int)'0', (int)'9'));
        list.Add(new Range((int)'A', (int)'Z'));
        list.Add(new Range((int)'_'));
        list.Add(new Range((int)'a', (int)'z'));
        UICommon.supportedCharacters = list;
    }

    /// <summary>
    /// The hard cap is tested first, so when both caps are reached only the hard-cap popup appears.
    /// Returns true when either popup was shown.
    /// </summary>
    static public bool TryShowArsenalWarning(OkCancelPopup a_Popup, System.Action a_OnOk = null)
    {
        bool warningShown = false;
        if (Player.Get().HasReachedUnitsHardCap)
        {
            ShowArsenalHardCapWarning(a_Popup, a_OnOk);
            warningShown = true;
        }
        else if (Player.Get().HasReachedUnitsSoftCap)
        {
            ShowArsenalSoftCapWarning(a_Popup, a_OnOk);
            warningShown = true;
        }

        return warningShown;
    }

    // Shows a message explaining that any unit won't be received.
    static public void ShowArsenalHardCapNoReward(OkCancelPopup a_Popup, System.Action a_OnOk = null)
    {
        a_Popup.ActivateWithTitle(m_ArsenalFullTitleLabel, m_ArsenalFullNotReceivedLabel, m_OkButton, a_OnOk);
    }

    // Shows a message explaining that the player has reached their max unit count, meaning any units they have had 'new' status removed.
    static public void ShowArsenalHardCapWarning(OkCancelPopup a_Popup, System.Action a_OnOk = null)
    {
        a_Popup.ActivateWithTitle(m_ArsenalFullTitleLabel, m_ArsenalFullLabel, m_OkButton, a_OnOk);
    }

    // Shows a message explaining that the player has reached units soft cap, meaning any units that are awarded won't be taggable as 'new' for the session
    static private void ShowArsenalSoftCapWarning(OkCancelPopup a_Popup, System.Action a_OnOk = null)
    {
        a_Popup.ActivateWithTitle(m_ArsenalAlmostFullTitleLabel, m_ArsenalAlmostFullLabel, m_OkButton, a_OnOk);
    }

    /// <summary>
    /// Loads the prefab under "UI/Atlases/" and passes its UIAtlas to a_Finished. If a_Requester is
    /// null or destroyed when loading ends, nothing is called. A missing prefab logs an error and
    /// passes null, and so does a prefab without a UIAtlas component.
    /// </summary>
    static public void GetAtlasAtPath(string a_AtlasPath, UnityEngine.Object a_Requester, Action<UIAtlas> a_Finished)
    {
        AssetManager.GetInstance().LoadAsset<GameObject>("UI/Atlases/" + a_AtlasPath, delegate(GameObject a_AtlasObject)
        {
            if (a_Requester != null)
            {
                UIAtlas loadedAtlas = null;

                if (a_AtlasObject != null)
                {
                    loadedAtlas = a_AtlasObject.GetComponent<UIAtlas>();
                }
                else
                {
                    Debug.LogError("Unable to load atlas object " + a_AtlasPath);
                }

                if (a_Finished != null)
                {
                    a_Finished(loadedAtlas);
                }
            }
        });
    }

    // Asynchronously loads a texture and assigns it to this.texture
    static public void LoadAndSetTexture(UITexture a_UITexture, string a_TextureName, bool pixelPerfect = true)
    {
        if (a_UITexture != null)
        {
            // The widget stays hidden until the load finishes, so it does not draw its previous
            // texture in the meantime.
            a_UITexture.enabled = false;

            // create the base texture
            AssetManager.GetInstance().LoadAsset<Texture>(a_TextureName, delegate(Texture textureAsset)
            {
                // Checked again because the widget may have been destroyed while the asset loaded;
                // Unity's null test also catches destroyed objects.
                if (a_UITexture != null)
                {
                    a_UITexture.enabled = true;
                    a_UITexture.mainTexture = textureAsset;

                    if (pixelPerfect)
                    {
                        a_UITexture.MakePixelPerfect();
                    }
                }
            });
        }
    }

    /// <summary>
    /// Returns the text the label can show, ending in "..." when it had to cut. GetProcessedText
    /// reports what the label keeps. If that is shorter, the original is cut to the kept length,
    /// the suffix is added, and one more character is dropped each pass until the label keeps the
    /// whole candidate. Example: the label keeps 10 of 14 characters, so the first candidate is 10
    /// characters plus "..." (13). If only 11 of those fit, the next candidate is 9 characters plus
    /// "...", and so on. Text that already fits comes back unchanged.
    /// </summary>
    static public string FormatForLabel(string a_Original, UILabel a_Label)
    {
        // Shrink-to-fit labels rescale instead of cutting, so the text is returned untouched.
        if (a_Label.shrinkToFit)
        {
            Debug.LogWarning("FormatForLabel: ShrinkToFit functionality is not supported at this stage");
            return a_Original;
        }

        const int charactersRequiredToStartTruncation = 0;
        Vector2 localSize;

        string textToUpdate = a_Original;
        string results = a_Label.GetProcessedText(a_Original, out localSize);

        // Keep shortening the text until the label no longer has to remove anything
        if (textToUpdate.Length != results.Length)
        {
            int numberRemoved = 0;
            string processed = results;
            // The second test ends the loop once the kept prefix reaches zero characters, when the
            // candidate is only the suffix.
            while (processed.Length != textToUpdate.Length && (results.Length - numberRemoved) >= charactersRequiredToStartTruncation)
            {
                int lengthToRemove = Mathf.Max(0, results.Length - numberRemoved);
                textToUpdate = a_Original.Remove(lengthToRemove) + m_TruncatedTextSuffix;
                numberRemoved++;
                processed = a_Label.GetProcessedText(textToUpdate, out localSize);
            }
            results = processed;
        }
        return results;
    }

    // Safely sets the UIWidget.enabled boolean
    static public void SetWidgetVisible(UIWidget a_Widget, bool a_Visible)
    {
        if (a_Widget != null)
        {
            a_Widget.enabled = a_Visible;
            // Runs the widget's Update straight after the change instead of leaving it to the next
            // frame.
            a_Widget.Update();
        }
    }

    // Show / hide all of the renderers and NGUI panels under the object or reenable them if needed
    public static void ShowUIElements(GameObject a_Root, bool a_Show)
    {
        // Both searches include inactive children and a_Root itself, so elements under deactivated
        // objects are toggled too.
        if (a_Root != null)
        {
            //First, we will show or hide the meshes contained in the object (if any)
            Renderer[] renderers = a_Root.GetComponentsInChildren<Renderer>(true);

            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = a_Show;
            }

            //And then all NGUI elements inside the object
            UIWidget[] widgets = a_Root.GetComponentsInChildren<UIWidget>(true);

            foreach (UIWidget widget in widgets)
            {
                UICommon.SetWidgetVisible(widget, a_Show);
            }
        }
    }

    // Show / hide all of the passed array
    public static void ShowUIElements(IEnumerable<GameObject> a_Elements, bool a_Show)
    {
        // A null collection is ignored; each element goes through the single-object overload,
        // which skips null entries.
        if (a_Elements != null)
        {
            foreach (GameObject element in a_Elements)
            {
                ShowUIElements(element, a_Show);
            }
        }
    }

    //Enables/Disables UIButtons
    public static void SetButtonEnabled(GameObject a_Button, bool a_Enabled)
    {
        // Only the first matching component is toggled, checked in this order: toggle image
        // button, UIButton, disableable button, 3D button. An object with none of them is left
        // unchanged.
        if (a_Button != null)
        {
            UIToggleImageButton imageButton = a_Button.GetComponent<UIToggleImageButton>();

            if (imageButton != null)
            {
                imageButton.Enabled = a_Enabled;
            }
            else
            {
                UIButton button = a_Button.GetComponent<UIButton>();

                if (button != null)
                {
                    button.isEnabled = a_Enabled;
                }
                else
                {
                    UIDisableableButton disableableButton = a_Button.GetComponent<UIDisableableButton>();
                    if (disableableButton != null)
                    {
                        disableableButton.isEnabled = a_Enabled;
                    }
                    else
                    {
                        Button3D button3D = a_Button.GetComponent<Button3D>();
                        if (button3D != null)
                        {
                            button3D.isEnabled = a_Enabled;
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// a_OnFinished and a_ErrorCallback are called without a null check, so both must be supplied;
	/// a_OnCancelled is only handed to the confirmation popup.
	/// </summary>
	public static void BuyItem(BaseEditor.BaseUpdateProvider a_BaseUpdateProvider, DateTime a_DateTime, GameData.ShopItem.ECURRENCYTYPE a_CurrencyType, GameData.ShopItem a_ItemToBuy, bool a_RequireConfirmation, Action<List<ItemContent>, List<ChallengeProgress>> a_OnFinished, Action a_OnCancelled, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		// The waiting screen opened here is closed in both the success and the error branch,
		// before the caller's callback runs.
		Action purchase = () =>
		{
			// Show the waiting screen while purchasing, which contains the server communication
			PopupManager.Get().ShowWaitingScreen();

			Player.Get().RequestItemPurchase(a_DateTime, a_CurrencyType, a_ItemToBuy, (List<ItemContent> contentList, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
			{
				// Close the waiting screen
				PopupManager.Get().HideWaitingScreen();
				a_OnFinished(contentList, a_NewlyCompletedChallenges);
			}, (ServerAPI.EErrorCode reason) =>
			{
				// Close the waiting screen
				PopupManager.Get().HideWaitingScreen();
				a_ErrorCallback(reason);
			}); 
		};

		// When a base update provider is given, it runs first and receives the purchase as its
		// continuation; the purchase starts only if the provider invokes it.
		Action confirm = () =>
		{
			if (a_BaseUpdateProvider != null)
			{
				// Process server updates before making the purchase
				a_BaseUpdateProvider(purchase);
			}
			else
			{
				purchase();
			}
		};

		OkCancelPopup shopConfirmationPopup = PopupManager.Get().ShopConfirmationPopup;

		// Confirmation is skipped when it is not requested or when PopupManager has no shop
		// confirmation popup, and the purchase then starts at once.
		if (a_RequireConfirmation && shopConfirmationPopup != null)
		{
			shopConfirmationPopup.ActivateWithTitle(m_ShopConfirmTitleLabel, m_ShopConfirmMessageLabel, m_ShopBuyButton, m_ShopCancelButton, confirm, a_OnCancelled, true);
		}
		else
		{
			confirm();
		}
	}

	/// <summary>
	/// Buys with currency type None and adds the UI follow-up. For gacha items it shows reward
	/// popups, then a unit-cap warning if any new item is a unit, then refreshes the info bar and
	/// calls a_OnFinished. Other items refresh and finish straight away. a_PlayerInfoBar is used
	/// without a null check.
	/// </summary>
	public static void BuyItem(BaseEditor.BaseUpdateProvider a_BaseUpdateProvider, DateTime a_DateTime, RewardPopup a_RewardPopup, OkCancelPopup a_ArsenalWarningPopup, string a_LocalisedTitle, PlayerInfoBar a_PlayerInfoBar, GameData.ShopItem a_ItemToBuy, bool a_RequireConfirmation, Action<GameData.ShopItem, List<ChallengeProgress>> a_OnFinished, System.Action a_OnCancelled, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		// Request the purchase
		BuyItem(a_BaseUpdateProvider, a_DateTime, GameData.ShopItem.ECURRENCYTYPE.None, a_ItemToBuy, a_RequireConfirmation, (List<ItemContent> newItems, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
		{
			// Show a reward popup for the new units
			if (a_ItemToBuy.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.GACHA)
			{
				Popups.ShowRewardPopups(a_RewardPopup, a_LocalisedTitle, newItems, delegate
				{
					// The warning gets no OK callback, so a_OnFinished below runs as soon as the
					// warning is shown, not after it is dismissed.
					if (a_ArsenalWarningPopup != null && ItemContent.ContainsUnit(newItems))
					{
						// If maximum units or maximum new units has been reached, show a warning
						UICommon.TryShowArsenalWarning(a_ArsenalWarningPopup);
					}

					// Update currencies shown in the player info bar
					a_PlayerInfoBar.SetValuesFromPlayer();
					// Trigger the caller finished callback
					if (a_OnFinished != null)
					{
						a_OnFinished(a_ItemToBuy, a_NewlyCompletedChallenges);
					}
				});
			}
			else
			{
				a_PlayerInfoBar.SetValuesFromPlayer();
				// Trigger the caller finished callback
				if (a_OnFinished != null)
				{
					a_OnFinished(a_ItemToBuy, a_NewlyCompletedChallenges);
				}
			}
		}, a_OnCancelled, a_ErrorCallback);

	}

	/// <summary>
	/// a_OnFinished gets true on success and false on failure. If the store is unavailable, it gets
	/// false after the error popup's OK. If billing is not initialised, an account popup is shown,
	/// and its OK reports false and then opens the account picker. If outstanding purchases exist,
	/// they are processed instead and a_OnFinished is not called on that path.
	/// </summary>
	public static void RequestHardCurrencyPurchase( GameData.ShopItem a_Item, Action<GameData.ShopItem, bool> a_OnFinished )
	{
		if (InAppPurchases.Instance.Initialised)
		{
			if (Player.Get().HasOutstandingPurchases())
			{
				ProcessOutstandingPurchases(null);
			}
			else
			{
				// Show the waiting screen while we wait for the platform sign to complete
				PopupManager.Get().ShowWaitingScreen();

				// Shared by the success and failure outcomes, so the waiting screen is closed
				// before the caller hears the result.
				System.Action<bool> hardCurrencyPurchased = a_Success =>
				{
					PopupManager.Get().HideWaitingScreen();
					Utils.SafeCall(a_OnFinished, a_Item, a_Success);
				};

				Player.Get().RequestHardCurrencyPurchase(a_Item,
					() =>
					{
						hardCurrencyPurchased(true);
					},
					() =>
					{
						PopupManager.Get().HideWaitingScreen();
						ErrorPopupStoreUnavailable(() => Utils.SafeCall(a_OnFinished, a_Item, false));
					},
					() =>
					{
						hardCurrencyPurchased(false);
					}
				);
			}
		}
		else
		{
			ErrorPopupAccountUnavailable(() =>
			{
				Utils.SafeCall(a_OnFinished, a_Item, false);
				Unibiller.showAccountPicker();
			});
		}
	}

    // a_SourcePurchaseFunnel will only be completed if the player proceeds to buy hard currency
    public static void ShowSpendHardCurrencyPopup( AnalyticsPurchaseFunnel a_SourcePurchaseFunnel, SpendHCPopup a_SpendHCPopup, BuyHCPopup a_BuyHCPopup, int a_CreditCost, Action a_OnSuccess, Action a_OnNotEnoughCapacity, Action a_OnCancel, bool a_ShowCancelButton = true )
    {
        // The capacity check runs only when a handler is given; a cost above the player's
        // MaxCredits then calls that handler and shows no popup.
        if (a_OnNotEnoughCapacity != null)
        {
            bool notEnoughCapacity = a_CreditCost > Player.Get().MaxCredits;
            if (notEnoughCapacity)
            {
                a_OnNotEnoughCapacity();
                return;
            }
        }

        int credits;
        int coins;
        int coinCost;
        // Fills credits, coins and coinCost from the player's balances and the cost; only credits
        // and coins are used below.
        CurrencyHelpers.CalculatePaymentCurrency(Player.Get().Credits, Player.Get().Coins, a_CreditCost, out credits, out coins, out coinCost);

        // The upsell funnel copies the source funnel's Source and is used only if the player goes
        // on to buy hard currency.
        AnalyticsPurchaseFunnel upsellFunnel = new AnalyticsPurchaseFunnel( a_SourcePurchaseFunnel.Source, /*upsell*/true );

        a_SpendHCPopup.Activate( coins, credits, 
            () => 
            {
                // The player's coins are read when the button is pressed, not when the popup
                // opened. If the player is still short, the source funnel is marked complete and
                // the buy popup opens while the spend popup stays up, and a_OnSuccess is not
                // called.
                if (coins > Player.Get().Coins)
                {
                    a_SourcePurchaseFunnel.MarkCompleted();
                    ShowBuyHardCurrencyPopup( upsellFunnel, a_BuyHCPopup );
                }
                else
                {
                    a_SpendHCPopup.Deactivate();
                    a_OnSuccess();
                }
            },
            a_OnCancel,
            a_ShowCancelButton);
    }

    /// <summary>
    /// Tracks Enter_Shop when the popup opens and Select_Item with the bundle's ID when one is
    /// picked. A successful purchase tracks Complete_Purchase; a failed purchase or closing the
    /// popup marks the funnel cancelled.
    /// </summary>
    public static void ShowBuyHardCurrencyPopup( AnalyticsPurchaseFunnel a_PurchaseFunnel, BuyHCPopup a_Popup )
    {
        a_PurchaseFunnel.TrackStep( AnalyticsPurchaseFunnel.EStep.Enter_Shop );
        a_Popup.Activate( Player.Get().NowUTC, 
            bundleItem => 
            {
                a_PurchaseFunnel.SetItemID( bundleItem.m_ItemID );
                a_PurchaseFunnel.TrackStep( AnalyticsPurchaseFunnel.EStep.Select_Item );

                RequestHardCurrencyPurchase(bundleItem, (GameData.ShopItem a_PurchasedItem, bool a_Success) =>
                {
                    if (a_Success)
                    {
                        a_PurchaseFunnel.TrackStep( AnalyticsPurchaseFunnel.EStep.Complete_Purchase );
                    }
                    else
                    {
                        a_PurchaseFunnel.MarkCancel();
                    }
                });
    
            },
            () => 
            {
                a_PurchaseFunnel.MarkCancel();
            });
    }

	private static void ErrorPopupStoreUnavailable(Action a_Continue)
	{
		OkCancelPopup OkPopup = PopupManager.Get().OkPopup;
		OkPopup.ActivateWithTitle(m_UnableToConnectToAppStoreTitleLabel, m_UnableToConnectToAppStoreLabel, m_OkButton, a_Continue);
	}

	private static void ErrorPopupAccountUnavailable(Action a_Continue)
	{
		OkCancelPopup okCancelPopup = PopupManager.Get().OkCancelPopup;
		// Only the OK button carries a_Continue; the cancel action is null.
		okCancelPopup.ActivateWithTitle(m_UnableToConnectToAppStoreTitleLabel, m_UnableToConnectToAppStoreSignInNowLabel, m_OkButton, m_ShopCancelButton, a_Continue, null, true);
	}

    /// <summary>
    /// Shows the outstanding-purchases notice first, and nothing is processed until the player
    /// presses OK. The Player then calls back for each item with a continuation. The waiting screen
    /// is hidden and, for a non-null item, a gold-purchased popup is shown; once it closes, the
    /// waiting screen returns and processing continues. a_OnFinished runs in the final onFinished
    /// callback, after hiding the waiting screen.
    /// </summary>
    public static void ProcessOutstandingPurchases(Action a_OnFinished)
    {
        Action purchaseOutstanding = () =>
        {
            PopupManager.Get().ShowWaitingScreen();

            Action onFinished = () =>
            {
                PopupManager.Get().HideWaitingScreen();
                Utils.SafeCall(a_OnFinished); // Call after server response recieved
            };

            Player.Get().ProcessOutstandingPurchases((GameData.ShopItem processedItem, Action continueAction) =>
            {
                PopupManager.Get().HideWaitingScreen();

                System.Action beginPcHardCashPurchase = () =>
                {
                    // Show the waiting screen while continue processing pc purchases
                    PopupManager.Get().ShowWaitingScreen();
                    continueAction();
                };
                // A null item skips the popup and processing continues immediately.
                if (processedItem != null)
                {
                    DateTime nowUtc;
                    Player.TryGetValidNowUTC(out nowUtc);
                    PopupManager.Get().GoldPurchasedPopup.Activate(processedItem, nowUtc, () =>
                    {
                        beginPcHardCashPurchase();
                    });
                }
                else
                {
                    beginPcHardCashPurchase();
                }
            }, onFinished);
        };

        // Only one outstanding purchase for now so show the outstanding purchase popup
        PopupManager.Get().OkPopup.ActivateWithTitle( m_OutstandingPurchasesTitleLabel, m_OutstandingPurchasesLabel, m_OkButton, purchaseOutstanding );
    }

    static public int GetUIDefenseValue(float a_Health)
    {
        // Health is divided by the configured ratio and rounded; with a ratio of 10, health 254
        // shows as 25. RoundToInt sends exact halves to the even integer, so 12.5 gives 12.
        return Mathf.RoundToInt(a_Health / GameData.GameValues.UIHPToHealthRatio);
    }

    static public int GetUIAttackValue(float a_DPS)
    {
        return Mathf.RoundToInt(a_DPS);
    }

    static public void ReplaceKeyInLabel(UILabel a_Label, string a_KeyToReplace, string a_RepacementText)
    {
        if (a_Label != null)
        {
            a_Label.localize.ReplacekeyWithString(a_KeyToReplace, a_RepacementText);
        }
    }

    //Adds a + if needed and formats numbers
    public static string GetSignedStringForValue(int a_Value)
    {
        string result;

        // Only positive values get "+"; zero stays "0" and negatives keep the minus from
        // formatting. "N0" adds the current culture's group separators and no decimals, so 1234
        // becomes "+1,234" in English.
        if (a_Value > 0)
        {
            result = "+" + a_Value.ToString("N0");
        }
        else
        {
            result = a_Value.ToString("N0");
        }

        return result;
    }

    static public void SetLabelToSignedValue(UILabel a_Label, int a_Value)
    {
        if (a_Label != null)
        {
            a_Label.text = GetSignedStringForValue(a_Value);
        }
    }

    static public void SetSignedValueInLabel(UILabel a_Label, string a_KeyToReplace, int a_Value)
    {
        if (a_Label != null)
        {
            a_Label.localize.ReplacekeyWithString(a_KeyToReplace, GetSignedStringForValue(a_Value));
        }
    }

    /// <summary>
    /// TotalHours is truncated, not wrapped, so hours can pass 23: 1 day, 2 h, 5 min and 7 s fill
    /// the keys with "26", "05" and "07". a_Label must not be null.
    /// </summary>
    static public void SetTimespanLabel(UILabel a_Label, TimeSpan a_TimeSpan)
    {
        int hours = (int)a_TimeSpan.TotalHours;
        a_Label.localize.ReplacekeyWithString("Replace_Hours", hours.ToString());
        a_Label.localize.ReplacekeyWithString("Replace_Minutes", a_TimeSpan.Minutes.ToString("D2"));
        a_Label.localize.ReplacekeyWithString("Replace_Seconds", a_TimeSpan.Seconds.ToString("D2"));
    }

    static public void UpdateColor(UILabel a_Label, Color a_Color, bool a_UseSpecifiedColor)
    {
        if (a_UseSpecifiedColor)
        {
            a_Label.color = a_Color;
        }
        else
        {
            // The label must carry an ElementStyle for this branch.
            a_Label.GetComponent<ElementStyle>().ApplyStyle();
        }
    }

	/// <summary>
	/// Filters one keystroke for a name field and returns the character to accept, or '\0' to
	/// reject it. Unsupported characters are rejected, and character code 8 removes the last
	/// character from the trial text. The trial text is then checked: a name that would be too long
	/// rejects the key but reports Valid, while any other reason is reported and the character is
	/// still returned.
	/// </summary>
	public static char ValidateGunstormUsername(string a_CurrentPlayerName, string a_CurrentText, char a_NextCharacter, out UICommon.EUsernameIncompatibility a_Reason)
	{
		int modifier = 1;

		if (a_NextCharacter == 8)
		{
			modifier = -1;
		}
		else if (!UICommon.supportedCharacters.Exists((Range range) => range.IsWithin((int)a_NextCharacter)))
		{
			modifier = 0;
		}

		string str = a_CurrentText;

		// A null current text skips the trial edit and is checked as null, which reports TooShort.
		if (str != null)
		{
			if (modifier == 1)
			{
				str += a_NextCharacter;
			}
			else if (modifier == -1 && str.Length > 0)
			{
				str = str.Substring(0, str.Length - 1);
			}
		}

		a_Reason = UICommon.ValidateGunstormUsername(a_CurrentPlayerName, str);

		// Example: if the text is already at the maximum length, adding a letter gives TooLong, so
		// '\0' is returned with reason Valid. Code 8 on the same text shortens it and is accepted.
		if (a_Reason == UICommon.EUsernameIncompatibility.TooLong)
		{
            a_Reason = UICommon.EUsernameIncompatibility.Valid;
			modifier = 0;
		}

		return modifier == 0 ? '\0' : a_NextCharacter;
	}

	/// <summary>
	/// Checks run in order. Null or shorter than the minimum is TooShort, and longer than the
	/// maximum is TooLong. Then comes a case-insensitive match with the current name, so "Bob"
	/// against "bob" gives YourPlayername. Characters are not checked here.
	/// </summary>
	public static UICommon.EUsernameIncompatibility ValidateGunstormUsername(string a_CurrentPlayerName, string a_NewPlayerName)
	{
		UICommon.EUsernameIncompatibility result;

		if (a_NewPlayerName == null)
		{
			result = UICommon.EUsernameIncompatibility.TooShort;
		}
		else
		{
			int length = a_NewPlayerName.Length;

			if (length < GameData.GameValues.PlayerNameLengthMin)
			{
				result = UICommon.EUsernameIncompatibility.TooShort;
			}
			else if (length > GameData.GameValues.PlayerNameLengthMax)
			{
				result = UICommon.EUsernameIncompatibility.TooLong;
			}
			else if (a_NewPlayerName.Equals(a_CurrentPlayerName, StringComparison.OrdinalIgnoreCase))
			{
                result = UICommon.EUsernameIncompatibility.YourPlayername;
			}
            else
            {
                result = UICommon.EUsernameIncompatibility.Valid;
            }
        }

        return result;
    }

    /// <summary>
    /// Projects the button's position to the screen with its layer's UI camera and raycasts there.
    /// Returns true only when the hit collider belongs to the button's own object, so a covered
    /// button, or one whose collider is on a child, gives false. No camera also gives false.
    /// </summary>
    public static bool IsButtonPressable( GameObject a_Button )
    {
        if (a_Button != null)
        {
            UICamera camera = UICamera.FindCameraForLayer(a_Button.layer);
            if (camera != null)
            {
                Vector3 point = camera.cachedCamera.WorldToScreenPoint(a_Button.transform.position);
                RaycastHit hit = new RaycastHit();
                if (UICamera.Raycast(point, ref hit) && hit.collider.gameObject == a_Button)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
