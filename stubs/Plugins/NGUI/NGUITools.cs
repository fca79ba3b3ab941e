// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>NGUI's helpers on game objects.</summary>
public static class NGUITools
{
	/// <summary>Instantiates a_Prefab under a_Parent at its origin, unrotated, unscaled, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject a_Parent, GameObject a_Prefab)
	{
		GameObject go = Object.Instantiate(a_Prefab) as GameObject;
		if (go != null && a_Parent != null)
		{
			Transform t = go.transform;
			t.parent = a_Parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = a_Parent.layer;
		}
		return go;
	}

	/// <summary>The object's path from its root, quoted, e.g. "UIRoot/Panel/Button".</summary>
	public static string GetHierarchy(GameObject a_Obj)
	{
		string path = a_Obj.name;
		Transform parent = a_Obj.transform.parent;
		while (parent != null)
		{
			path = parent.name + "/" + path;
			parent = parent.parent;
		}
		return "\"" + path + "\"";
	}

	/// <summary>The first T on a_Go or up its parents, or null.</summary>
	internal static T FindInParents<T>(GameObject a_Go) where T : Component
	{
		Transform t = a_Go.transform;
		while (t != null)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
			t = t.parent;
		}
		return null;
	}
}
