// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>NGUI's bounds of the widgets under a transform (each widget a rectangle of relativeSize centred on it).</summary>
public static class NGUIMath
{
	/// <summary>World bounds of the active widgets under a_Trans (empty at its position when none).</summary>
	public static Bounds CalculateAbsoluteWidgetBounds(Transform a_Trans)
	{
		return Calculate(a_Trans, null, a_Trans.position);
	}

	/// <summary>Bounds, in a_Root's local space, of the active widgets under a_Child.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform a_Root, Transform a_Child)
	{
		return Calculate(a_Child, a_Root, Vector3.zero);
	}

	private static Bounds Calculate(Transform a_Trans, Transform a_Space, Vector3 a_Empty)
	{
		UIWidget[] widgets = a_Trans.GetComponentsInChildren<UIWidget>(false);
		if (widgets.Length == 0)
		{
			return new Bounds(a_Empty, Vector3.zero);
		}
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (UIWidget w in widgets)
		{
			Vector2 half = w.relativeSize * 0.5f;
			Transform wt = w.cachedTransform;
			for (int corner = 0; corner < 4; corner++)
			{
				Vector3 v = wt.TransformPoint(new Vector3((corner & 1) == 0 ? -half.x : half.x, (corner & 2) == 0 ? -half.y : half.y, 0f));
				if (a_Space != null)
				{
					v = a_Space.InverseTransformPoint(v);
				}
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
