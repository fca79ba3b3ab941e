/*
 * Keeps one lazily created component alive across scene loads, created by Get on first use.
 */
using UnityEngine;

public class CoroutineExecutor : MonoBehaviour
{
	private static CoroutineExecutor m_Instance;
	
	public static CoroutineExecutor Get()
	{
		if (m_Instance == null)
		{
			m_Instance = new GameObject( "CoroutineExecutor", typeof( CoroutineExecutor ) ).GetComponent<CoroutineExecutor>();
		}
		return m_Instance;
	}
	
    /// <summary>
    /// Detaching to the root lets DontDestroyOnLoad apply.
    /// </summary>
    private void Awake()
    {
        transform.parent = null;
		m_Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
