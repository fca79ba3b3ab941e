using UnityEngine;

/// <summary>
/// IStructureContextUI component of the Utility Structure Contextual Button System
/// </summary>
public interface IStructureContextUI : IContextUI
{
    void SetLevelLabelColor(Color a_Color);
    /// <summary>
    /// Overloads the parameterless Show from IContextUI, so implementers must provide both.
    /// </summary>
    void Show(UIPanel a_Panel, Structure a_Target, BaseEditorHudScreen.EBaseMode a_BaseMode);
    void ResetLevelLabelStyle();
    /// <summary>
    /// a_NumberFormat is optional and is false when callers omit it.
    /// </summary>
    void SetLabels(int a_Level, int a_Stat1, int a_Stat2, bool a_NumberFormat = false);
    void SetCountDownSeconds(float a_SecondsToCountDown);
    void SetUnitStatsAndRarity(string a_AttackBonus, string a_DefenseBonus, string a_AbilityIcon);
}
