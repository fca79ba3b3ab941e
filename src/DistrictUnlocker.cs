/*
 * Handles the in-world button that starts unlocking one district. Init stores the district,
 * sequence manager, camera controller and callbacks, moves this object under the district and
 * hooks the button's click. A click either shows an OK popup or opens the district unlock popup
 * with UnlockDistrict as its callback. UnlockDistrict stops further clicks, halves the music
 * volume, gathers the district's destructibles and starts the sequence, whose final action reports
 * the unlock with the purchase funnel.
 */
using System.Collections.Generic;
using UnityEngine;

public class DistrictUnlocker : MonoBehaviour
{
	[SerializeField] private Animation m_FogFadingAnimation;
	[SerializeField] private InWorldButton m_Button;

	// Popups
	[SerializeField] private string m_CannotUnlockPreviousLockedTitleLabel = "Label_District_CannotUnlock_Title";
	[SerializeField] private string m_CannotUnlockPreviousLockedMessageLabel = "Label_District_CannotUnlock_PreviousFirst";
	[SerializeField] private string m_CannotUnlockOKLabel = "Button_OK";

	private District m_District;
	private System.Action<District, AnalyticsPurchaseFunnel> m_UnlockDistrictCallback;
	private System.Action m_UnlockingStarted;
	private System.Action m_UpgradeHeadquarters;
	private BaseEditorCameraController m_CameraController;
	private DistrictUnlockingSequenceManager m_SequenceManager;
	private Vector3 m_FirstUnlockableDistrictCenter;

	private DistrictUnlockPopup DistrictUnlockPopup				{ get { return PopupManager.Get().DistrictUnlockPopup; } }
	private OkCancelPopup PreviousDistrictLockedPopup			{ get { return PopupManager.Get().OkPopup; } }
	public bool IsTutorial { private get; set; }

	public void Init( District a_District, Vector3 a_FirstUnlockableDistrictCenter, DistrictUnlockingSequenceManager a_SequenceManager,
		BaseEditorCameraController a_CameraController, System.Action<District, AnalyticsPurchaseFunnel> a_UnlockDistrictCallback, System.Action a_ViewDistrict,
		System.Action a_UpgradeHeadquarters, System.Action a_UnlockingStarted
	)
	{
		m_District = a_District;
		m_UnlockDistrictCallback = a_UnlockDistrictCallback;
		m_UnlockingStarted = a_UnlockingStarted;
		m_UpgradeHeadquarters = a_UpgradeHeadquarters;

		m_SequenceManager = a_SequenceManager;
		m_CameraController = a_CameraController;

		m_FirstUnlockableDistrictCenter = a_FirstUnlockableDistrictCenter;

		//ignore z location of District
		Vector3 localPosition = transform.localPosition;
		transform.parent = m_District.transform;
		transform.localPosition = localPosition;

		m_Button.OnButtonClicked += OnUnlockClicked;
	}

	private void OnUnlockClicked()
	{
		// Districts unlock in order: a player owning 2 districts can only unlock ID 2, and any
		// other ID gets the previous-district message.
		if ( Player.Get().Districts.Count != m_District.ID )
		{
			PreviousDistrictLockedPopup.ActivateWithTitle( m_CannotUnlockPreviousLockedTitleLabel, m_CannotUnlockPreviousLockedMessageLabel, m_CannotUnlockOKLabel, null );
		}
		else
		{
			DistrictUnlockPopup.Activate( m_District.ID, UnlockDistrict, IsTutorial );
		}
	}

	private void UnlockDistrict( AnalyticsPurchaseFunnel a_PurchaseFunnel )
	{
		// Turning off the collider stops the button taking clicks while the sequence runs.
		m_Button.collider.enabled = false;
		m_UnlockingStarted();

		//pass the destructibles over to the sequence manager, so it can manage them
		List<Structure> destructibleStructures;
		m_District.FindStructures( GameData.EStructureType.Destructible, out destructibleStructures );
		// Items that are not StructureDestructible become null through the as cast.
		List<StructureDestructible> destructibles = destructibleStructures.ConvertAll<StructureDestructible>( delegate( Structure structure )
		{ return structure as StructureDestructible; } );

		// Fade down music
		float currentMusicVolume = AudioController.GetCategoryVolume( "Music" );
		// The volume is halved only when it is above zero, so 0.8 becomes 0.4.
		if ( currentMusicVolume > 0 )
		{
			AudioController.SetCategoryVolume( "Music", currentMusicVolume * 0.5f );
		}

		//start the district unlock sequence
		m_SequenceManager.StartSequence( m_District.DistrictCenter - m_FirstUnlockableDistrictCenter, m_District.DistrictCenter,
			m_CameraController, m_FogFadingAnimation, m_District.ShowUnlockedVisuals,
			destructibles, m_UpgradeHeadquarters, ( ) => m_UnlockDistrictCallback( m_District, a_PurchaseFunnel ) );
	}
}
