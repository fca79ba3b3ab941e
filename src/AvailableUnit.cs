/*
 * Models one owned unit: a unit definition supplies the progression and stat curves, and the
 * instance stores its slot, unit points and attack and defense offsets. The Level and UnitPoints
 * setters keep level and unit points in step by converting one into the other with the
 * definition's requirement curve, so the definition must be set before either is assigned. Stats,
 * sell value and fusion cost are read from the definition's curves at the current level, with the
 * offsets added on top. Fusion adds material points, capped at the rarity's max level, and
 * evolution swaps in the next rarity's definition while carrying the offsets over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AvailableUnit
{

    /// <summary>
    /// Kept in step with m_UnitPoints by the Level and UnitPoints setters, so write through those
    /// rather than setting either field alone.
    /// </summary>
    private int m_Level;
    private int m_UnitPoints; // required for all units, level can be derived from this
    private int m_AttackOffset; // offset applies to base-stat
    private int m_DefenseOffset;

    public GameData.UnitDefinition m_UnitDefinition { get; private set; }
    public int m_SlotID { get; private set; }

    /// <summary>
    /// UnitPoints is assigned after the definition because its setter derives the level from the
    /// definition's requirement curve.
    /// </summary>
    public AvailableUnit(GameData.UnitDefinition a_UnitDefinition, int a_UnitPoints, int a_SlotID)
    {
        m_UnitDefinition = a_UnitDefinition;
        m_SlotID = a_SlotID;
        UnitPoints = a_UnitPoints;
    }

    public AvailableUnit(GameData.UnitDefinition a_UnitDefinition, int a_UnitPoints, int a_AttackOffset, int a_DefenseOffset, int a_SlotID)
    {
        m_UnitDefinition = a_UnitDefinition;
        m_SlotID = a_SlotID;
        UnitPoints = a_UnitPoints;
        m_AttackOffset = a_AttackOffset;
        m_DefenseOffset = a_DefenseOffset;
    }

    /// <summary>
    /// Gives a separate instance that in-place methods such as MakeEvolutionExample can change
    /// without touching the source; the level is re-derived from the copied points.
    /// </summary>
    public AvailableUnit(AvailableUnit a_Unit)
    {
        m_UnitDefinition = a_Unit.m_UnitDefinition;
        m_SlotID = a_Unit.m_SlotID;
        UnitPoints = a_Unit.m_UnitPoints;
        m_AttackOffset = a_Unit.m_AttackOffset;
        m_DefenseOffset = a_Unit.m_DefenseOffset;
    }

    /// <summary>
    /// Lets CreateWithLevel fill the fields itself, assigning the definition before the level.
    /// </summary>
    private AvailableUnit()
    {
    }

    /// <summary>
    /// Starts from a level rather than points, so the unit points land exactly on that level's
    /// threshold, with no progress toward the next level.
    /// </summary>
    public static AvailableUnit CreateWithLevel(GameData.UnitDefinition a_UnitDefinition, int a_Level, int a_AttackOffset, int a_DefenseOffset, int a_SlotID)
    {
        AvailableUnit au = new AvailableUnit ();
        au.m_UnitDefinition = a_UnitDefinition;
        au.m_SlotID = a_SlotID;
        au.Level = a_Level;
        au.m_AttackOffset = a_AttackOffset;
        au.m_DefenseOffset = a_DefenseOffset;
        return au;
    }

    public static AvailableUnit CreateWithLevel(GameData.UnitDefinition a_UnitDefinition, int a_Level, int a_SlotID)
    {
        AvailableUnit au = new AvailableUnit ();
        au.m_UnitDefinition = a_UnitDefinition;
        au.m_SlotID = a_SlotID;
        au.Level = a_Level;
        return au;
    }

    public int Level
    {
        get { return m_Level; }
        // Setting the level resets the points to that level's threshold, which drops any progress
        // already made toward the next level.
        set {
            SetLevel (value);
            SetUnitPoints(LevelToUnitPoints (value));
        }
    }

    public int UnitPoints
    {
        get { return m_UnitPoints; }
        // Example: if the curve gives 100 at level 2 and 250 at level 3, assigning 180 stores 180
        // points and derives level 2.
        private set {
            SetUnitPoints (value);
            SetLevel (UnitPointsToLevel (value));
        }
    }

    /// <summary>
    /// Progress through the current level as a fraction. Example: thresholds of 100 and 200 with
    /// 150 points give 0.5. The setter reverses this: 0.5 floors to 150, and 1.0 gives 200, which
    /// the UnitPoints setter turns into the next level.
    /// </summary>
    public float NormalizedUnitPoints
    {
        get {
            int levelUnitPoints = LevelToUnitPoints (Level);
            int nextLevelUnitPoints = LevelToUnitPoints (Level + 1);
            return (UnitPoints - levelUnitPoints) / (float)(nextLevelUnitPoints - levelUnitPoints);
        }
        set {
            int levelUnitPoints = LevelToUnitPoints (Level);
            int nextLevelUnitPoints = LevelToUnitPoints (Level + 1);
            UnitPoints = Mathf.FloorToInt(levelUnitPoints + value * (nextLevelUnitPoints - levelUnitPoints));
        }
    }

    private int LevelToUnitPoints(int a_Level)
    {
        return m_UnitDefinition.m_UPReqCurve.EvaluateToInt(a_Level);
    }

    /// <summary>
    /// Climbs from level 1 while the next level's requirement is still met, so the result is the
    /// highest level whose threshold fits within the points. Points below the level 2 threshold
    /// still give level 1.
    /// </summary>
    private int UnitPointsToLevel(int a_UnitPoints)
    {
        int lvl = 1;
        for (GameData.ProgressionCurve curve = m_UnitDefinition.m_UPReqCurve;
            curve.EvaluateToInt (lvl + 1) <= a_UnitPoints;
            lvl++) {
        }
        return lvl;
    }

    /// <summary>
    /// Points this unit adds when it is used as fusion material, read from a separate curve at its
    /// current level.
    /// </summary>
    public int MaterialUnitPoints
    {
        get { return m_UnitDefinition.m_UPMatCurve.EvaluateToInt(m_Level); }
    }

    /// <summary>
    /// Zero-based rarity, which is used as an index into MaxLevelForRarity; RarityLabel adds the
    /// one back for its key.
    /// </summary>
    public int Rarity
    {
        get { return m_UnitDefinition.m_Rarity - 1; }
    }

    public string RarityLabel
    {
        get { return "Label_Rarity" + (Rarity+1); }
    }

    public string UIAttackBonus
    {
        // Picks an icon name by stats type; any type without a case here keeps the default
        // assigned first.
        get { 
            string attackBonus = "UI3d_BonusIcon_02";
            switch (m_UnitDefinition.m_UnitStatsType) {
                case GameData.UnitStatsTypes.Capricrorn:            attackBonus = "UI3d_BonusIcon_01"; break;
                case GameData.UnitStatsTypes.Pisces:                attackBonus = "UI3d_BonusIcon_03"; break;
                case GameData.UnitStatsTypes.Capricrorn_Scorpio:    attackBonus = "UI3d_BonusIcon_01"; break;
                case GameData.UnitStatsTypes.Capricrorn_Pisces:     attackBonus = "UI3d_BonusIcon_03"; break;
                case GameData.UnitStatsTypes.Scorpio_Capricorn:     attackBonus = "UI3d_BonusIcon_04"; break;
                case GameData.UnitStatsTypes.Pisces_Capricorn:      attackBonus = "UI3d_BonusIcon_03"; break;
                case GameData.UnitStatsTypes.Pisces_Scorpio:        attackBonus = "UI3d_BonusIcon_04"; break;
                default:
                    break;
            }
            return attackBonus;
        }
    }

    public string UIDefenseBonus
    {
        get { 
            string defenseBonus = "UI3d_BonusIcon_02";
            switch (m_UnitDefinition.m_UnitStatsType) {
                case GameData.UnitStatsTypes.Capricrorn:            defenseBonus = "UI3d_BonusIcon_03"; break;
                case GameData.UnitStatsTypes.Pisces:                defenseBonus = "UI3d_BonusIcon_01"; break;
                case GameData.UnitStatsTypes.Capricrorn_Scorpio:    defenseBonus = "UI3d_BonusIcon_04"; break;
                case GameData.UnitStatsTypes.Scorpio_Capricorn:     defenseBonus = "UI3d_BonusIcon_01"; break;
                case GameData.UnitStatsTypes.Scorpio_Pisces:        defenseBonus = "UI3d_BonusIcon_04"; break;
                case GameData.UnitStatsTypes.Pisces_Capricorn:      defenseBonus = "UI3d_BonusIcon_03"; break;
                default:
                    break;
            }
            return defenseBonus;
        }
    }



    public int Health
    {
        get { return HealthBase + HealthBonus; }
    }

    private int HealthBase
    {
        get { return m_UnitDefinition.m_DefCurve.EvaluateToInt(m_Level); }
    }

    public int HealthBonus
    {
        get { return m_DefenseOffset; }
    }

    public int DPS
    {
        get { return DPSBase + DPSBonus; }
    }

    private int DPSBase
    {
        get { return m_UnitDefinition.m_AtkCurve.EvaluateToInt(m_Level); }
    }

    public int DPSBonus
    {
        get { return m_AttackOffset; }
    }

    public int SellValue
    {
        get { return m_UnitDefinition.m_SellValueCurve.EvaluateToInt(m_Level); }
    }

    public int FusionCost
    {
        get { return m_UnitDefinition.m_CostCurve.EvaluateToInt(m_Level); }
    }

    /// <summary>
    /// Defense offset carried into the evolved unit: the current offset plus whatever GetPercent
    /// yields from base health and the configured transfer percentage.
    /// </summary>
    private int EvolutionDefenseOffsetBonus
    {
        get { return HealthBonus + MathFunctions.GetPercent (HealthBase, GameData.GameValues.EvolutionStatTransferPercentage); }
    }

    private int EvolutionAttackOffsetBonus
    {
        get { return DPSBonus + MathFunctions.GetPercent (DPSBase, GameData.GameValues.EvolutionStatTransferPercentage); }
    }

    public int UIDefenseValue
    {
        get { return UICommon.GetUIDefenseValue(Health); }
    }
    public int UIDefenseBaseValue
    {
        get { return UICommon.GetUIDefenseValue(HealthBase); }
    }
    public int UIAttackValue
    {
        get { return UICommon.GetUIAttackValue(DPS); }
    }
    public int UIAttackBaseValue
    {
        get { return UICommon.GetUIAttackValue(DPSBase); }
    }
    public int UIEvolutionDefenseOffsetBonus
    {
        get { return UICommon.GetUIDefenseValue (EvolutionDefenseOffsetBonus); }
    }
    public int UIEvolutionAttackOffsetBonus
    {
        get { return UICommon.GetUIAttackValue (EvolutionAttackOffsetBonus); }
    }

    /// <summary>
    /// If no definition is found for the evolve-to ID, the definition stays unchanged, but callers
    /// still overwrite the offsets.
    /// </summary>
    private void IncreaseRarity()
    {
        int nextRarityUnitID = m_UnitDefinition.m_EvolvesToUnitID;
        GameData.UnitDefinition ud;
        if (GameData.FindUnitDefinitionForUnitID (nextRarityUnitID, out ud)) {
            m_UnitDefinition = ud;
        }
    }

    public void EvolveWith(AvailableUnit a_MaterialUnit)
    {
        // Both bonuses are computed before IncreaseRarity, because swapping the definition changes
        // the base curves they read.
        int newAttack = EvolutionAttackOffsetBonus + a_MaterialUnit.EvolutionAttackOffsetBonus;
        int newDefense = EvolutionDefenseOffsetBonus + a_MaterialUnit.EvolutionDefenseOffsetBonus;

        // evolution takes the level of the previous, so preserve it
        int curLevel = Level;
        IncreaseRarity ();
        // Reassigning the level under the new definition resets the points to that level's
        // threshold on the new curve.
        Level = curLevel;
        m_AttackOffset = newAttack;
        m_DefenseOffset = newDefense;
    }

    /// <summary>
    /// Applies the unit's own evolution bonuses to this instance in place, with no material unit.
    /// Units already at the highest rarity are left untouched.
    /// </summary>
    public void MakeEvolutionExample()
    {
        int rarity = Rarity;
        int maxRarity = GameData.GameValues.NumRarities - 1;
        if (rarity < maxRarity) {
            int newAttack = EvolutionAttackOffsetBonus;
            int newDefense = EvolutionDefenseOffsetBonus;

            // evolution takes the level of the previous, so preserve it
            int curLevel = Level;
            IncreaseRarity ();
            Level = curLevel;
            m_AttackOffset = newAttack;
            m_DefenseOffset = newDefense;
        }
    }

    /// <summary>
    /// Example: 300 points plus two materials worth 50 each gives 400; if the max level's threshold
    /// is 350, the unit ends at 350. An empty list adds nothing and only applies the cap.
    /// </summary>
    public void FuseWith(List<AvailableUnit> a_MaterialUnits)
    {
        int matUP = 0;
        foreach (AvailableUnit au in a_MaterialUnits) {
            matUP += au.MaterialUnitPoints;
        }
        int maxUP = UnitPoints + matUP;
        UnitPoints = Math.Min(maxUP, MaxUnitPoints());
    }

    private int MinUnitPoints()
    {
        return LevelToUnitPoints (1);
    }

    public int MaxUnitPoints()
    {
        return LevelToUnitPoints(MaxLevel ());
    }

    /// <summary>
    /// The level cap comes from a per-rarity table indexed by the zero-based Rarity.
    /// </summary>
    public int MaxLevel()
    {
        return GameData.MaxLevelForRarity[Rarity];
    }

    public void SetSlotID(int a_SlotID)
    {
        m_SlotID = a_SlotID;
    }

    public override bool Equals(object other)
    {
        // Goes through operator==, so the slot must match as well; a non-AvailableUnit argument
        // becomes null and compares unequal.
        return this == other as AvailableUnit;
    }

    public override int GetHashCode()
    {
        // Combines every field that operator== compares, so units it treats as equal share the
        // same unit ID and hash alike.
        int hash = m_UnitDefinition.m_UnitID;
        hash ^= m_SlotID;
        hash ^= m_UnitPoints;
        hash ^= m_AttackOffset;
        hash ^= m_DefenseOffset;
        return hash;
    }

    /// <summary>
    /// Considers units equal if they are either the same reference or share identical properties other than slot id
    /// </summary>
    public static bool UnitsEqualExceptSlot(AvailableUnit a, AvailableUnit b)
    {
        if (object.ReferenceEquals (a, b)) {
            return true;
        } else if ((object)a == null || (object)b == null) {
            return false;
        } else {
            return (a.m_UnitDefinition == b.m_UnitDefinition)
            && (a.m_UnitPoints == b.m_UnitPoints)
            && (a.m_AttackOffset == b.m_AttackOffset)
            && (a.m_DefenseOffset == b.m_DefenseOffset);
        }
    }

    /// <summary>
    /// Example: with a five-entry table, the last index is 4, so rarities 0 to 2 use their own
    /// entry and rarity 3 or above uses entry 4.
    /// </summary>
    private int MaxEnemyLevel()
    {
        int rarity = Rarity;
        int lastMaxLevelIndex = GameData.MaxLevelForRarity.Length - 1;

        if (rarity < (lastMaxLevelIndex - 1)) {
            return GameData.MaxLevelForRarity[rarity];
        } else {
            return GameData.MaxLevelForRarity[lastMaxLevelIndex];
		}
    }

    private int MaxEnemyUnitPoints()
    {
        return LevelToUnitPoints(MaxEnemyLevel());
    }

    private void SetUnitPoints(int a_UnitPoints)
    {
        m_UnitPoints = a_UnitPoints;
    }

    private void SetLevel(int a_Level)
    {
        m_Level = a_Level;
    }

    public override string ToString()
    {
        return string.Format ("Unit - slot: {0}, id: {1}, unit points: {2}, attack offset: {3}, defense offset: {4}, attack base: {5}, defense base: {6}",
            m_SlotID, m_UnitDefinition.m_UnitID, m_UnitPoints, m_AttackOffset, m_DefenseOffset, DPSBase, HealthBase);
    }

    public static bool operator==(AvailableUnit a, AvailableUnit b)
    {
        // Two nulls compare equal. The null check stops the slot comparison from running when a is
        // null, and once UnitsEqualExceptSlot has passed with a non-null a, b is non-null too.
        return UnitsEqualExceptSlot (a, b) && ((object)a == null || (a.m_SlotID == b.m_SlotID));
    }

    public static bool operator!=(AvailableUnit a, AvailableUnit b)
    {
        return !(a == b);
    }
}
