/*
 * Holds the inspector-assigned references for a spinning building blueprint, its appear and vanish
 * animations plus skinned and static meshes, and exposes them read-only to other code.
 */
using UnityEngine;

public class BlueprintAnimations : MonoBehaviour
{
	//animations for building blueprint spinning
	[SerializeField] private Animation[ ] m_AppearAnimations;
	[SerializeField] private Animation m_VanishAnimation;

	[SerializeField] private GameObject m_SkinnedMesh;
	[SerializeField] private GameObject m_StaticMesh;

	public Animation[ ] AppearAnimations
	{
		get { return m_AppearAnimations; }
	}

	public Animation VanishAnimation
	{
		get { return m_VanishAnimation; }
	}

	public GameObject SkinnedMesh
	{
		get { return m_SkinnedMesh; }
	}

	public GameObject StaticMesh
	{
		get { return m_StaticMesh; }
	}
}
