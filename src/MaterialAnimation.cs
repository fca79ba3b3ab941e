/*
 * Writes one serialized float to a named property of the renderer's material, or its shared
 * material, on enable and every frame, so animating that field drives the material.
 */
using UnityEngine;

public sealed class MaterialAnimation : MonoBehaviour
{
	[SerializeField]
	private bool m_UseSharedMaterial;
	[SerializeField]
	private string m_PropertyToAnimateName;
	[SerializeField]
	private float m_PropertyToAnimateValue;

	private Material m_Material;

	private void OnEnable()
	{
		FindMaterial();
		ApplyValues();
	}

	private void Update()
	{
		ApplyValues();
	}

	public void FindMaterial()
	{
		m_Material = m_UseSharedMaterial ? renderer.sharedMaterial : renderer.material;
	}

	private void ApplyValues()
	{
		// Outside play mode the material is fetched again on each call.
		if (!Application.isPlaying || m_Material == null)
		{
			FindMaterial();
		}
		m_Material.SetFloat(m_PropertyToAnimateName, m_PropertyToAnimateValue);
	}
}
