/*
 * Stacks help entries vertically. HelpElement reports how far its widget reaches below its
 * parent's origin. On each show, HelpScreen places the entries one after another from the first
 * entry's y, with a gap of m_TextsOffset after each non-category entry.
 */
using UnityEngine;

public class HelpElement : MonoBehaviour
{
	public float Height 
	{
		get
		{
			// This is the widget's downward offset plus its scaled height: at y = -10 with a
			// scaled height of 40, it returns 50.
			return -m_Widget.transform.localPosition.y + m_Widget.relativeSize.y * m_Widget.transform.localScale.y;
		}
	}

#pragma warning disable 0649
	
	[SerializeField] private UIWidget m_Widget;
	
#pragma warning restore 0649
	
	public bool m_IsCategory;
}

public class HelpScreen : ScreenBase
{
	protected override void Awake()
	{
		base.Awake();
	}

    protected override void OnShown() 
    {
        DoLayout();
    }	

    public override void BackPressed()
    {
        OwnerMenu.GoToPreviousScreen();
    }

	#region Private

	void DoLayout()
	{
		// The first entry's y is the anchor, so m_HelpTexts needs a non-null first entry; on the
		// first pass the offset is 0, so that entry stays where it is.
		Transform firstObjectTransform = m_HelpTexts[0].transform;	

		float lastObjectHeight = 0.0f;
        foreach( HelpElement helpText in m_HelpTexts ) 
        {
            // Null entries are skipped and take up no space.
            if( helpText )
            {               
				//reposition object
				helpText.transform.localPosition = new Vector3(helpText.transform.localPosition.x, firstObjectTransform.localPosition.y - lastObjectHeight, helpText.transform.localPosition.z);
				
				//categories don't have offset below them
				if( helpText.m_IsCategory == true )
				{
					lastObjectHeight += helpText.Height;
				}
				else
				{
					// With offset 5, a category of height 20 and then a text of height 30, the
					// second entry sits at y0-20 and the third at y0-55.
					lastObjectHeight += helpText.Height + m_TextsOffset;
				}
            }
		}
	}

	#endregion

	#region Members

#pragma warning disable 0649
    
    [SerializeField] private float		m_TextsOffset 	= 0;
    [SerializeField] private HelpElement[]	m_HelpTexts		= null;
	
#pragma warning restore 0649
		
	#endregion
}
