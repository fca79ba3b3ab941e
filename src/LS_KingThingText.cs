/*
 * Reuses LS_Artisan12_Text unchanged under a new component type.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KingThingText : LS_Artisan12_Text
{
  public LS_KingThingText() { }
}
