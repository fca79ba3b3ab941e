/*
 * Scene-wide registry of popups and waiting screens assigned in the inspector, exposed through
 * read-only properties. Awake stores this component in a static field that Get returns, so callers
 * reach the popups through PopupManager.Get() without a scene reference. It also holds an
 * InputManager that one caller sets and others read back, and it toggles the two waiting overlays.
 */
using UnityEngine;

public sealed class PopupManager : MonoBehaviour
{
	[SerializeField]
	private AdvertisementPopup m_AdvertisementPopUp;

	[SerializeField]
	private EnergyPopup m_EnergyPopup;

	[SerializeField]
	private RewardPopup m_RewardPopup;

	[SerializeField]
	private GameObject m_InvisibleWaitingScreen;

	[SerializeField]
	private GameObject m_WaitingScreen;

	[SerializeField]
	private MissionCompletePopup m_MissionCompletePopup;

	[SerializeField]
	private ChapterRewardsPopup m_ChapterRewardPopup;

	[SerializeField]
	private RankUpPopup m_RankUpPopup;

	[SerializeField]
	private OkCancelPopup m_OkCancelPopup;

	[SerializeField]
	private OkCancelPopup m_OkPopup;

	[SerializeField]
	private SpendHCPopup m_SpendHCPopup;

	[SerializeField]
	private BuyHCPopup m_BuyHCPopup;

	[SerializeField]
	private ShopItemPurchasedPopup m_GoldPurchasedPopup;

	[SerializeField]
	private ShopItemPurchasedPopup m_SteelPurchasedPopup;

	[SerializeField]
	private DistrictUnlockPopup m_DistrictUnlockPopup;

	[SerializeField]
	private UnlockPopup m_UnlockPopup;

	[SerializeField]
	private RewardPopup m_RankUpRewardPopup;

	[SerializeField]
	private LoginPopup m_LoginPopup;

	[SerializeField]
	private DefenseResultsPopup m_DefenseResultsPopup;

	[SerializeField]
	private AllyPopup m_NewAllyPopup;

	[SerializeField]
	private NewInvitesPopup m_NewInvitesPopup;

	[SerializeField]
	private ChallengeCompletePopup m_ChallengeCompletePopup;

	[SerializeField]
	private ChallengeCompletePopup m_ChallengeClaimPopup;

	[SerializeField]
	private QuitPopup m_QuitPopup;

	private InputManager m_InputManager;

	/// <summary>
	/// Every Awake overwrites this field, so with several instances Get returns the last one
	/// awakened, and before any Awake it returns null.
	/// </summary>
	private static PopupManager m_Instance;

	public AdvertisementPopup AdvertisementPopUp
	{
		get
		{
			return m_AdvertisementPopUp;
		}
	}

	public EnergyPopup EnergyPopup
	{
		get
		{
			return m_EnergyPopup;
		}
	}

	public RewardPopup RewardPopup
	{
		get
		{
			return m_RewardPopup;
		}
	}

	public GameObject InvisibleWaitingScreen
	{
		get
		{
			return m_InvisibleWaitingScreen;
		}
	}

	public GameObject WaitingScreen
	{
		get
		{
			return m_WaitingScreen;
		}
	}

	public MissionCompletePopup MissionCompletePopup
	{
		get
		{
			return m_MissionCompletePopup;
		}
	}

	public ChapterRewardsPopup ChapterRewardPopup
	{
		get
		{
			return m_ChapterRewardPopup;
		}
	}

	public RankUpPopup RankUpPopup
	{
		get
		{
			return m_RankUpPopup;
		}
	}

	public OkCancelPopup OkCancelPopup
	{
		get
		{
			return m_OkCancelPopup;
		}
	}

	public OkCancelPopup OkPopup
	{
		get
		{
			return m_OkPopup;
		}
	}

	/// <summary>
	/// Returns the same object as OkCancelPopup, so shop confirmations and other OK/Cancel prompts
	/// share one instance and its current state.
	/// </summary>
	public OkCancelPopup ShopConfirmationPopup
	{
		get
		{
			return m_OkCancelPopup;
		}
	}

	public SpendHCPopup ConfirmSpendHCPopup
	{
		get
		{
			return m_SpendHCPopup;
		}
	}

	public BuyHCPopup BuyHCPopup
	{
		get
		{
			return m_BuyHCPopup;
		}
	}

	public ShopItemPurchasedPopup GoldPurchasedPopup
	{
		get
		{
			return m_GoldPurchasedPopup;
		}
	}

	public ShopItemPurchasedPopup SteelPurchasedPopup
	{
		get
		{
			return m_SteelPurchasedPopup;
		}
	}

	public DistrictUnlockPopup DistrictUnlockPopup
	{
		get
		{
			return m_DistrictUnlockPopup;
		}
	}

	public RewardPopup RankUpRewardPopup
	{
		get
		{
			return m_RankUpRewardPopup;
		}
	}

	public UnlockPopup UnlockPopup
	{
		get
		{
			return m_UnlockPopup;
		}
	}

	public LoginPopup LoginPopup
	{
		get
		{
			return m_LoginPopup;
		}
	}

	public DefenseResultsPopup DefenseResultsPopup
	{
		get
		{
			return m_DefenseResultsPopup;
		}
	}

	public AllyPopup NewAllyPopup
	{
		get
		{
			return m_NewAllyPopup;
		}
	}

	public NewInvitesPopup NewInvitesPopup
	{
		get
		{
			return m_NewInvitesPopup;
		}
	}

	public ChallengeCompletePopup ChallengeCompletePopup
	{
		get
		{
			return m_ChallengeCompletePopup;
		}
	}

	public ChallengeCompletePopup ChallengeClaimPopup
	{
		get
		{
			return m_ChallengeClaimPopup;
		}
	}

	public QuitPopup QuitPopup
	{
		get
		{
			return m_QuitPopup;
		}
	}

	private void Awake()
	{
		m_Instance = this;
	}

	/// <summary>
	/// PauseScreen calls this on every ConfirmationPopup access rather than caching the result.
	/// </summary>
	public static PopupManager Get()
	{
		return m_Instance;
	}

	/// <summary>
	/// Stored only so GetInputManager can return it; nothing else in this class uses it.
	/// </summary>
	public void SetInputManager(InputManager a_InputManager)
	{
		m_InputManager = a_InputManager;
	}

	public InputManager GetInputManager()
	{
		return m_InputManager;
	}

	/// <summary>
	/// SetActive keeps no count, so one Hide call closes the overlay however many Show calls came
	/// before.
	/// </summary>
	public void ShowWaitingScreen()
	{
		WaitingScreen.SetActive(true);
	}

	public void HideWaitingScreen()
	{
		WaitingScreen.SetActive(false);
	}

	/// <summary>
	/// The invisible overlay is a separate object, toggled the same way and independently of the
	/// visible waiting screen.
	/// </summary>
	public void ShowInvisibleWaitingScreen()
	{
		InvisibleWaitingScreen.SetActive(true);
	}

	public void HideInvisibleWaitingScreen()
	{
		InvisibleWaitingScreen.SetActive(false);
	}
}
