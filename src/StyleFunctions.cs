/*
 * Loads a font prefab from Resources and returns its UIFont, and finds a component on a child by
 * relative path; both return null when the lookup fails.
 */
using UnityEngine;

public static class StyleFunctions
{
	public static UIFont GetFontAtPath(string a_FontPath)
	{
		Object l_FontObj = Resources.Load(a_FontPath, typeof(GameObject));
		if(l_FontObj != null)
		{
			return (l_FontObj as GameObject).GetComponent<UIFont>();
		}
		else
		{
			Debug.LogError("Unable to load font object " + a_FontPath);
			return null;
		}
	}

	public static C GetComponentOnChild<C>(Transform a_Transform, string a_ChildPath, bool a_ErrorIfNotFound)
		where C : Component
	{
		C l_Component = null;

		Transform l_Child = a_Transform.Find(a_ChildPath);
		if(l_Child != null)
		{
			l_Component = l_Child.GetComponent<C>();

			if(l_Component == null)
				Debug.LogError(string.Format("Unable to find Component '{0}'", typeof(C)), l_Child);
		}

		else if(a_ErrorIfNotFound)
		{
			Debug.LogError("Unable to find child object at path " + a_ChildPath, a_Transform);
		}

		// Null when the child is missing, with a log only if a_ErrorIfNotFound is set; a missing
		// component on a found child is always logged.
		return l_Component; 
	}
}
