using UnityEngine;

/// <summary>
/// At start, deactivates every object in m_EnableForIOS and activates every object in
/// m_EnableNotIOS.
/// </summary>
public class EnableIOS : MonoBehaviour
{
	private void Start ()
	{
		bool enableIOS = false;
		foreach (GameObject go in m_EnableForIOS)
		{
			go.SetActive(enableIOS);
		}
		foreach (GameObject go in m_EnableNotIOS)
		{
			go.SetActive(!enableIOS);
		}
	}

	[SerializeField]
	private GameObject[] m_EnableForIOS;
	[SerializeField]
	private GameObject[] m_EnableNotIOS;
}
