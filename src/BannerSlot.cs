/*
 * Shows a random banner of the configured ad kind that is active at the player's current time, and
 * replaces it with a new random pick once it expires. SetBanner loads the prefab asynchronously,
 * destroys the old banner and places the new one under this slot. It routes the banner's clicks
 * through OnBannerClicked, which records an analytics event and forwards the link type to the
 * callback set by SetClickAction.
 */
using System;
using System.Collections;
using UnityEngine;

public class BannerSlot : MonoBehaviour
{
	[SerializeField]
	string							m_AdKind;

	System.Action<Banner.ELinkTypes> BannerClicked;

	GameData.BannerDefinition		m_BannerDefinition;
	Banner							m_Banner;
	
	void Awake()
	{
		SetRandomBanner();
	}

	void Update()
	{
		// m_BannerDefinition changes only after a replacement banner has finished loading.
		if ( IsBannerExpired(m_BannerDefinition) )
		{
			SetRandomBanner();
		}
	}

	public bool HasBannerToShow()
	{
		return GameData.GetBannerDefinitions(m_AdKind, Player.Get().NowUTC).Length > 0;
	}

	IEnumerator SetBanner( GameData.BannerDefinition a_BannerDefinition )
	{
		AssetManager.AssetLoader<GameObject> loader;

		yield return AssetManager.GetInstance().LoadAsset(a_BannerDefinition.m_Prefab, out loader, LoadLevelUtil.EGamePhase.None);

		GameObject prefab = loader.Result;

		// The old banner is removed only after loading finishes, so the slot is not left empty
		// while the new one loads.
		RemoveBanner();

		GameObject bannerGO = Instantiate(prefab) as GameObject;

		bannerGO.transform.parent		= transform;
		bannerGO.transform.localPosition= Vector3.zero;
		bannerGO.transform.localRotation= Quaternion.identity;
		bannerGO.transform.localScale	= Vector3.one;
		bannerGO.layer					= transform.gameObject.layer;
		Banner banner					= bannerGO.GetComponent<Banner>();
		// Clicks go through this slot's handler rather than straight to the external callback, so
		// analytics tracking runs first.
		banner.BannerClicked				= OnBannerClicked;
		m_Banner						= banner;

		m_BannerDefinition				= a_BannerDefinition;
	}

	void RemoveBanner()
	{
		if ( m_Banner != null ){
			GameObject bannerGO = m_Banner.transform.gameObject;
			// Deactivating hides the banner at once, because Destroy only takes effect at the end
			// of the frame.
			bannerGO.SetActive(false);
			Destroy(bannerGO);
		}
	}

	void SetRandomBanner()
	{
		GameData.BannerDefinition[] banners = GameData.GetBannerDefinitions(m_AdKind, Player.Get().NowUTC);

		if ( banners.Length > 0 )
		{
			// The integer Range excludes its maximum, so three banners give an index of 0, 1 or 2.
			int randomIx		= UnityEngine.Random.Range(0, banners.Length);
			StartCoroutine(SetBanner(banners[randomIx]));
		}
	}

	public void SetClickAction(Action<Banner.ELinkTypes> a_BannerClicked)
	{
		BannerClicked = a_BannerClicked;

		if (m_Banner != null)
		{
			// An already loaded banner is pointed back at OnBannerClicked, which reads the new
			// callback at click time.
			m_Banner.BannerClicked = OnBannerClicked;
		}
	}

	bool IsBannerExpired( GameData.BannerDefinition a_BannerDefinition )
	{
		DateTime nowUTC;
		// With no definition or no valid current time, the banner counts as unexpired and stays.
		if ( a_BannerDefinition != null && Player.TryGetValidNowUTC(out nowUTC) )
		{
			return nowUTC > a_BannerDefinition.EndUTC;
		}
		return false;
	}

	void OnBannerClicked( Banner.ELinkTypes a_LinkType )
	{
		// Track banner clicked
		if(m_BannerDefinition != null)
		{
			AnalyticsManager.Get().Track("om_ad", new System.Collections.Generic.Dictionary<string, string>
	        {
	                { "id", m_BannerDefinition.m_AdId },
	                { "type", "banner" }
	        });
		}

		if (BannerClicked != null)
		{
			BannerClicked(a_LinkType);
		}
	}
}
