/*
 * Loads a bundle by a fixed asset name through DLCManager and keeps its main asset as a texture.
 * It unloads the bundle but keeps loaded objects, then draws the texture once it is set.
 */
using UnityEngine;

public class DLCTest : MonoBehaviour 
{
	Texture2D m_testTexture;

	void Start () 
	{
		DLCManager.GetInstance().LoadAsset( "fireStreak01_orange_32b", (AssetBundle a_Bundle) => 
		{
			if( a_Bundle != null )
			{
				m_testTexture = a_Bundle.mainAsset as Texture2D;
				a_Bundle.Unload( false );
			}
		});
	}

	void OnGUI()
	{
		if( m_testTexture )
		{
			GUI.DrawTexture( new Rect( 30, 30, 130, 130 ), m_testTexture );
		}
	}

	void OnDestroy()
	{
	}
}
