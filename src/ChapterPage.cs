/*
 * Shows one chapter page: the chapter name, an end-of-chapter icon that depends on whether the end
 * is unlocked, and a background texture that loads asynchronously onto a renderer.
 */
using UnityEngine;

public class ChapterPage : MonoBehaviour
{
	[SerializeField]
	private UILabel m_ChapterLabel;
	
	[SerializeField]
	private GameObject m_ChapterBGGraphic;
	
	[SerializeField]
	private UITexture m_ChapterBossUnitTexture;
	
	[SerializeField]
	private UILabel m_SwipeToChangeLabel;
	
	private GameData.Chapter m_Chapter;
	
	public void SetChapter(GameData.Chapter a_Chapter, bool a_EndUnlocked, bool a_MissionBriefing = false)
	{
		// Stored first because UpdateChapterEndGraphic reads the chapter from this field.
		this.m_Chapter = a_Chapter;
		
		if (this.m_ChapterLabel != null)
		{
			this.m_ChapterLabel.localize.ReplacekeyWithKey("Replace_ChapterName", this.m_Chapter.ChapterLabel);
		}
		
		this.UpdateChapterEndGraphic(a_EndUnlocked);
		
		if (this.m_ChapterBGGraphic != null)
		{
			// The renderer stays hidden until the texture arrives in the load callback, which
			// enables it again.
			Renderer panelRenderer = this.m_ChapterBGGraphic.renderer;
			panelRenderer.enabled = false;
			AssetManager.GetInstance().LoadAsset<Texture2D>(this.m_Chapter.ChapterBG, 
			(Texture2D texture) =>
			{
				panelRenderer.enabled = true;
				
				// Outside a mission briefing, a new material copied from the shared one receives
				// the texture, so other renderers on the original material keep theirs. In a
				// briefing the texture goes straight into the shared material, which changes it
				// for every renderer that shares it.
				if (a_MissionBriefing == false)
				{
					Material replaceBGMaterial = new Material(Shader.Find("Vanguard/Diffuse VertexColor unlit"));
					replaceBGMaterial.CopyPropertiesFromMaterial(this.m_ChapterBGGraphic.renderer.sharedMaterial);
					replaceBGMaterial.mainTexture = texture;
					this.m_ChapterBGGraphic.renderer.sharedMaterial = replaceBGMaterial;
				}
				else
				{
					this.m_ChapterBGGraphic.renderer.sharedMaterial.mainTexture = texture;
				}
			}, LoadLevelUtil.EGamePhase.None);
		}
	}
	
	private void UpdateChapterEndGraphic(bool a_Unlocked)
	{
		if (this.m_ChapterBossUnitTexture != null)
		{
			string chapterEndGfx = (a_Unlocked == false ? this.m_Chapter.EndChapterLockedIcon : this.m_Chapter.EndChapterUnlockedIcon);
            UICommon.LoadAndSetTexture(this.m_ChapterBossUnitTexture, chapterEndGfx, true);
		}
	}
	
	public void DisableSwipeToChangeHint()
	{
		this.m_SwipeToChangeLabel.gameObject.SetActive(false);
	}
}
