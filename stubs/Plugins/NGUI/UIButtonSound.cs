// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>Marks a button that plays a sound when clicked (the engine stand-in plays no sound).</summary>
public class UIButtonSound : MonoBehaviour
{
}
