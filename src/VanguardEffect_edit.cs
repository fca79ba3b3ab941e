/*
 * Pushes serialized tint, smoke colour and texture scale and offset values into shader properties
 * of the renderer's material. Initialise picks the material and a random phase, and ApplyValues
 * writes every property. Update raises the m_ApplyValues flag from the Animation state, from an
 * animated colour curve, or after the TextureOffset setter has raised it, and then flushes the
 * values. Without an Animation component the values are written every frame.
 */
using UnityEngine;

public sealed class VanguardEffect_edit : MonoBehaviour 
{
	[SerializeField]
	private Vector2 m_TextureOffset = Vector2.zero;
	[SerializeField]
	private Vector2 m_Scale = Vector2.one;
	[SerializeField]
	private bool m_RandomPhase = true;
	[SerializeField]
	private bool m_Shared;
	[SerializeField]
	private float m_TextureColorMultiplier = 1.0f;
	[SerializeField]
	private float m_TextureColorOffset = 2.0f;
	[SerializeField]
	private float m_TextureAlphaMultiplier = 1.0f;
	[SerializeField]
	private float m_TextureAlphaOffset = 2.0f;
	[SerializeField]
	private float m_VertexColorMultiplier = 2.0f;
	[SerializeField]
	private float m_VertexColorOffset = -1.0f;
	[SerializeField]
	private float m_VertexAlphaMultiplier;
	[SerializeField]
	private float m_VertexAlphaOffset;
	[SerializeField]
	private Color m_Smoke_InnerColor = Color.black;
	[SerializeField]
	private Color m_Smoke_OuterColor = Color.black;
	[SerializeField]
	private AnimationCurve m_ColorMultiplierCurve;
	[SerializeField]
	private float m_ColorCurveFrequency = 1;
	[SerializeField]
	private Animation m_Animation;

	private Material m_Material;
	private float m_TimeCounter;
	private Vector2 m_RandomUVOffset;
	private bool m_HasSmokeColor;
	private float m_LastAnimTime = -1;
	private AnimationState m_LastAnimState;
	private bool m_AnimationWasPlaying;
	/// <summary>
	/// Raised by TextureOffset and Update, cleared by ApplyValues.
	/// </summary>
	private bool m_ApplyValues;

	public Vector2 TextureOffset 
	{
		set
		{
			m_TextureOffset = value;
			m_ApplyValues = true;
		}
	}

	private void Awake() 
	{
		if (m_Animation == null)
		{
			m_Animation = gameObject.GetComponent<Animation>();
		}
	}

	private void Initialise()
	{
		m_TimeCounter = 0;
		m_RandomUVOffset = Vector2.zero;
		// Edit mode or m_Shared writes into sharedMaterial; otherwise play mode uses
		// renderer.material, this renderer's own instance.
		m_Material = m_Shared || !Application.isPlaying ? renderer.sharedMaterial : renderer.material;
		m_HasSmokeColor = m_Material.HasProperty("_SmokeColor");
		if (m_RandomPhase)
		{
			// The random phase starts the curve clock anywhere in [0,1] and adds a random UV
			// offset, desynchronising copies of the effect.
			m_TimeCounter = Random.value;
			m_RandomUVOffset = new Vector2(Random.value, Random.value);
		}
	}

	private void OnEnable()
	{
		Initialise();
		ApplyValues();
	}

	public void ApplyValues() 
	{
		// In edit mode a missing material is looked up here; in play mode OnEnable has already set
		// it.
		if (!Application.isPlaying && m_Material == null)
		{
			Initialise();
		}
		ApplyVertexMultiplierOffset();
		ApplySmokeColor();
		ApplyTextureMultiplierOffset();
		ApplyTextureScale();
		ApplyTextureOffset();
		m_ApplyValues = false;
	}
	
	private void ApplyVertexMultiplierOffset() 
	{
		// A curve with at least two keys scales the vertex colour multiplier by its value at
		// frequency × time; for example, frequency 2 and time 0.3 sample the curve at 0.6.
		if (m_ColorMultiplierCurve.length > 1)
		{
			float curveT = m_ColorCurveFrequency * m_TimeCounter;
			// One colour packs four scalars for the shader: colour multiplier, colour offset,
			// alpha multiplier and alpha offset.
			Color colorMultiplierOffset = new Color(
				m_VertexColorMultiplier * m_ColorMultiplierCurve.Evaluate(curveT), 
				m_VertexColorOffset, 
				m_VertexAlphaMultiplier, 
				m_VertexAlphaOffset);
			m_Material.SetColor("_VertexMultiplierOffset", colorMultiplierOffset);
		}
		else
		{
			Color colorMultiplierOffset = new Color(m_VertexColorMultiplier, m_VertexColorOffset, m_VertexAlphaMultiplier, m_VertexAlphaOffset);
			m_Material.SetColor("_VertexMultiplierOffset", colorMultiplierOffset);
		}
	}

	private void ApplySmokeColor()
	{
		if (m_HasSmokeColor)
		{
			m_Material.SetColor("_SmokeColor", m_Smoke_InnerColor);
			// The shader gets the inner colour and the outer minus inner delta; inner black and
			// outer white give a white delta.
			m_Material.SetColor("_SmokeColorsDelta", m_Smoke_OuterColor - m_Smoke_InnerColor);
		}
	}

	private void ApplyTextureMultiplierOffset()
	{
		// The colour multiplier is sent negated; the channels pack the same multiplier and offset
		// pairs.
		Color textureMultiplierOffset = new Color(-m_TextureColorMultiplier, m_TextureColorOffset, m_TextureAlphaMultiplier, m_TextureAlphaOffset);
		m_Material.SetColor("_TextureMultiplierOffset", textureMultiplierOffset);
	}
	
	private void ApplyTextureScale()
	{
		m_Material.SetTextureScale("_MainTex", m_Scale);
	}
	
	private void ApplyTextureOffset()
	{
		// The random phase offset is added on top of the serialized offset.
		m_Material.SetTextureOffset("_MainTex", m_TextureOffset + m_RandomUVOffset);
	}

	private void Update()
	{
		if (m_Animation == null)
		{
			m_ApplyValues = true;
		}
		else if (m_Animation.isPlaying)
		{
			m_AnimationWasPlaying = true;
			AnimationState animState = m_Animation[m_Animation.clip.name];
			// Clips not clamped forever cause a write every frame; clamped ones write only when
			// the state or its time changes, so a finished clamped clip stops rewriting.
			if (m_Animation.wrapMode != WrapMode.ClampForever && animState.wrapMode != WrapMode.ClampForever)
			{
				m_ApplyValues = true;
			}
			else if (m_LastAnimState == null || !ReferenceEquals(m_LastAnimState, animState) || animState.time != m_LastAnimTime)
			{
				m_LastAnimState = animState;
				m_LastAnimTime = m_LastAnimState.time;
				m_ApplyValues = true;
			}
		}
		else if (m_AnimationWasPlaying)
		{
			// One last write after playback stops captures the final animated values.
			m_ApplyValues = true;
			m_AnimationWasPlaying = false;
		}
		if (m_ColorMultiplierCurve.length > 1)
		{
			// The clock wraps at last key time / frequency, so a last key at 1 with frequency 2
			// wraps every 0.5 s and frequency × time stays inside the keys.
			float curveTimeMax = m_ColorMultiplierCurve.keys[m_ColorMultiplierCurve.length - 1].time / m_ColorCurveFrequency;
			m_TimeCounter += Time.deltaTime;
			m_TimeCounter %= curveTimeMax;
			m_ApplyValues = true;
		}
		if (m_ApplyValues)
		{
			ApplyValues();
		}
	}

	private void OnDestroy()
	{
		if (!m_Shared)
		{
			// Only the per-renderer instance is destroyed here, leaving the shared asset intact.
			Object.Destroy(m_Material);
		}
	}
}
