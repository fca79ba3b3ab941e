using UnityEngine;

//Can be added to any transform to make sure it stays within a pair of minimum and maximum value
//constraints (based on the corner transforms). This is useful for making sure UI elements fit
//on the screen by constraining them to the position of the screen edges.
//e.g. useful when not using NGUI anchors
[ExecuteInEditMode]
public sealed class ConstrainPosition : MonoBehaviour
{
	//Bottom-left corner of the constraint
	public Transform m_BottomLeft;
	
	//Top-right corner of the constraint
	public Transform m_TopRight;
	
	//Margins by which to shrink the constrainment rectangle
	public Vector3 m_Margin;

	public Transform m_ConstrainedTransform;

	// Cache self transform
	private Transform m_Transform;

	private void Awake()
	{
		m_Transform = transform;

		// ignore z margin
		m_Margin.z = 0f;
	}

	//Check constraints after all other calculation was done for this frame
	void LateUpdate()
	{
		if (m_Transform == null)
		{
			// In editmode this gets cleared?!
			m_Transform = transform;
		}

		if (m_BottomLeft == null || m_TopRight == null)
		{
			return;
		}

		// The position is read from this object but the correction goes to m_ConstrainedTransform,
		// so this object should move with it or the correction repeats every frame.
		Vector3 pos = m_Transform.position;

		//Check X constraint
		{
			//How far off is the constrained transform?
			Vector3 off = (pos - m_BottomLeft.position) - m_Margin;
		
			//If off by the left amount, move to the right as far as needed
			if (off.x < 0.0f)
			{
				pos.x -= off.x;
			}
		
			//Figure out how far off from the right we are
			off = (m_TopRight.position - pos) - m_Margin;
		
			//If off by the right amount, move to the left as far as needed
			if (off.x < 0.0f)
			{
				pos.x += off.x;
			}
		}

		//Check Y constraint
		{		
			//How far off is the constrained transform?
			Vector3 off = (pos - m_BottomLeft.position) - m_Margin;

			//If off by the bottom amount, move up as far as needed
			if (off.y < 0.0f)
			{
				pos.y -= off.y;
			}

			//Figure out how far off from the top we are
			off = (m_TopRight.position - pos) - m_Margin;

			//If off by the top amount, move down as far as needed
			if (off.y < 0.0f)
			{
				pos.y += off.y;
			}
		}

		// apply difference back to actual constrained transform
		Vector3 correction = pos - m_Transform.position;
		// m_ConstrainedTransform must be assigned whenever both corners are set, or this line
		// throws.
		m_ConstrainedTransform.position += correction;
	}
}
