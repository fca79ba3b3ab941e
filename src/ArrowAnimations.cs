using UnityEngine;

/// <summary>
/// Holds animation references for tutorial arrows so other scripts can play them.
/// </summary>
public class ArrowAnimations : MonoBehaviour
{
	//bits of tutorial arrow have animations when they move in and out
	//( think of it as the thingy at the top of a tape measure
	[SerializeField] private Animation[ ] m_VisualAnimations;
	[SerializeField] private Animation[ ] m_ArrowMovementAnimations;
	[SerializeField] private Animation[ ] m_CircleMovementAnimations;

	public Animation[ ] VisualAnimations
	{
		get { return m_VisualAnimations; }
	}

	public Animation[ ] ArrowMovementAnimations
	{
		get { return m_ArrowMovementAnimations; }
	}

	public Animation[ ] CircleMovementAnimations
	{
		get { return m_CircleMovementAnimations; }
	}
}
