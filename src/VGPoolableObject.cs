using System;
using UnityEngine;

/// <summary>
/// An object held by an ObjectPool (the pool sits on one of its parents). Enable hands it out,
/// Disable(true) takes it back to its pool. Each instance runs once through OnEnable and then
/// returns itself at its Start, so it starts out disabled and in the pool.
/// </summary>
public class VGPoolableObject : MonoBehaviour
{
	private GameObject m_GameObject;
	private Transform m_Transform;
	private ObjectPool m_Pool;
	private bool m_HasBeenReturned;

	private Transform m_FollowTarget;
	private bool m_Following;
	private Vector3 m_FollowPositionOffset;
	private Quaternion m_FollowRotationOffset;

	/// <summary>
	/// Asked by the pool, when it has nothing queued, whether this used object may be taken back.
	/// </summary>
	public Func<VGPoolableObject, bool> TryReleaseObject { get; set; }

	/// <summary>True while the object waits in its pool's queue.</summary>
	public bool IsInPool { get; set; }

	public GameObject GameObject
	{
		get
		{
			if (m_GameObject == null)
			{
				m_GameObject = gameObject;
			}
			return m_GameObject;
		}
	}

	public Transform Transform
	{
		get
		{
			if (m_Transform == null)
			{
				m_Transform = transform;
			}
			return m_Transform;
		}
	}

	/// <summary>True while the object is active (handed out).</summary>
	public bool Enabled
	{
		get { return GameObject.activeSelf; }
	}

	protected virtual void Awake()
	{
		m_GameObject = gameObject;
		m_Transform = transform;
		m_Pool = TransformExtensions.GetComponentInParent<ObjectPool>(m_Transform);
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDisable()
	{
	}

	private void Start()
	{
		// The first return of a pooled instance, after its first OnEnable.
		if (m_Pool != null && !m_HasBeenReturned)
		{
			Disable(true);
		}
	}

	private void LateUpdate()
	{
		if (m_Following)
		{
			if (m_FollowTarget == null)
			{
				m_Following = false;
				return;
			}
			Transform.position = m_FollowTarget.position + m_FollowTarget.rotation * m_FollowPositionOffset;
			Transform.rotation = m_FollowTarget.rotation * m_FollowRotationOffset;
		}
	}

	/// <summary>
	/// Makes the object follow a_Target, as if parented to it, from the next Enable on; it stays
	/// under its pool.
	/// </summary>
	public void ParentByFollowing(Transform a_Target)
	{
		m_FollowTarget = a_Target;
	}

	/// <summary>Activates the object; a follow target set before keeps the pose it has now relative to that target.</summary>
	public void Enable()
	{
		if (m_FollowTarget != null)
		{
			Quaternion inverseTargetRotation = Quaternion.Inverse(m_FollowTarget.rotation);
			m_FollowPositionOffset = inverseTargetRotation * (Transform.position - m_FollowTarget.position);
			m_FollowRotationOffset = inverseTargetRotation * Transform.rotation;
			m_Following = true;
		}
		GameObject.SetActive(true);
	}

	/// <summary>
	/// Deactivates the object and stops following; with a_ReturnToPool it goes back to its pool's
	/// queue (once: an object already queued is not queued again).
	/// </summary>
	public void Disable(bool a_ReturnToPool)
	{
		m_FollowTarget = null;
		m_Following = false;
		GameObject.SetActive(false);

		if (a_ReturnToPool && !IsInPool && m_Pool != null)
		{
			m_HasBeenReturned = true;
			m_Pool.ReturnToPool(this);
		}
	}

	/// <summary>
	/// Readies the object before its first use: samples its animations once.
	/// </summary>
	public void PreLoad()
	{
		foreach (Animation anim in GetComponentsInChildren<Animation>(true))
		{
			bool isPlaying = anim.isPlaying;
			if (!isPlaying)
			{
				anim.Play();
			}
			anim.Sample();
			if (!isPlaying)
			{
				anim.Stop();
			}
		}
	}
}
