/*
 * Loads the game's static design data from a series of XML text assets, turns it into typed
 * definitions, and answers lookups about it for the rest of the game. LoadGameData is a Unity
 * coroutine that fetches each asset in a fixed order. It deserializes each one with XmlSerializer
 * through LoadDeserializedXML and hands the result to a Process or Load method, which stores
 * arrays in static properties and builds lookup maps and tables. The order matters: the unit list
 * fills the route map, classes, abilities and progression tables that missions, bosses and curve
 * evaluation use later, and shop costs are registered with Costs before shop items read them back.
 * All state is static and shared, accessors assume loading has finished, and ResetState clears
 * most of it so loading can run again. Special event helpers scale or replace rewards and costs
 * using per-event override strings.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton helper class that acts as an interface to the game data xml, as well as providing other tools
/// to deal with the data
/// </summary>
public static class GameData
{
	// classes

	/// <summary>
	/// An abstraction of a unit's class as loaded from the data xml.
	/// </summary>
	[XmlTypeAttribute(TypeName = "Class")]
	public sealed class UnitClass
	{
		/// <summary>
		/// Units and boss units find their class by exact match on this name in ProcessUnitList and
		/// LoadBosses; with duplicate names the first class in the file wins.
		/// </summary>
		[XmlElementAttribute("Name")]
		public string m_Name;
		
		[XmlElementAttribute("Speed")]
		public float m_Speed;
		
		/// <summary>
		/// Kept as raw text; nothing in this file converts it to a number.
		/// </summary>
		[XmlElementAttribute("RateOfFire")]
		public string m_RateOfFire;
		
		[XmlElementAttribute("Range")]
		public string m_Range;
		
		[XmlElementAttribute("PlayerTargetingBehaviour")]
		public string m_PlayerTargetingBehaviour;
		
		[XmlElementAttribute("EnemyTargetingBehaviour")]
		public string m_EnemyTargetingBehaviour;
		
		[XmlElementAttribute("HPPerLvl")]
		public float m_HPPerLvl;
		
		[XmlElementAttribute("DPSPerLvl")]
		public float m_DPSPerLvl;
		
		/// <summary>
		/// Deserialized from the enum member name, such as UNIT_TRACKED, and used as the column
		/// index into DamageMultipliers by GetDamageMultiplier.
		/// </summary>
		[XmlElementAttribute("ShieldingType")]
		public EShieldingType m_ShieldingType;
		
		/// <summary>
		/// The four icon fields and the four background fields hold one value per rarity;
		/// GetRarityIcon and GetRarityBG map a zero-based rarity 0 to 3 onto the fields numbered 1
		/// to 4.
		/// </summary>
		[XmlElementAttribute("IconRarity1")]
		public string m_IconRarity1;
		
		[XmlElementAttribute("IconRarity2")]
		public string m_IconRarity2;
		
		[XmlElementAttribute("IconRarity3")]
		public string m_IconRarity3;
		
		[XmlElementAttribute("IconRarity4")]
		public string m_IconRarity4;

		[XmlElementAttribute("BGClassRarity1")]
		public string m_BGClassRarity1;
		
		[XmlElementAttribute("BGClassRarity2")]
		public string m_BGClassRarity2;
		
		[XmlElementAttribute("BGClassRarity3")]
		public string m_BGClassRarity3;
		
		[XmlElementAttribute("BGClassRarity4")]
		public string m_BGClassRarity4;

		/// <summary>
		/// Has no XML attribute, so it would only be read from an element named m_ClassIndex;
		/// ProcessUnitList overwrites it with the class's position in the Classes array after
		/// loading.
		/// </summary>
		public int m_ClassIndex;

		// default constructor required for deserialization
		public UnitClass()
		{
		}

		public string GetRarityIcon (int a_Rarity)
		{
	        // Rarity is zero-based: 0 returns IconRarity1 and 3 returns IconRarity4. Any other
	        // value, negatives included, returns an empty string rather than throwing.
	        switch( a_Rarity )
	        {
	            case 0:
	                return m_IconRarity1;
	            case 1:
	                return m_IconRarity2;
	            case 2:
	                return m_IconRarity3;
	            case 3:
	                return m_IconRarity4;
	            default:
	                return string.Empty;
	        }
		}

		public string GetRarityBG (int a_Rarity)
		{
			// Uses the same zero-based mapping as GetRarityIcon, for the class background;
			// out-of-range rarities give an empty string.
			switch ( a_Rarity )
			{
				case 0:
					return m_BGClassRarity1;
				case 1:
					return m_BGClassRarity2;
				case 2:
					return m_BGClassRarity3;
				case 3:
					return m_BGClassRarity4;
				default:
					return string.Empty;
			}
		}
	}

	/// <summary>
	/// Each object is one row of a lookup table. ProcessUnitList groups consecutive rows that share
	/// a Base into one int array of their Calc values, in file order. Level is not read there, so
	/// row order alone decides which level each value belongs to.
	/// </summary>
	[XmlTypeAttribute(TypeName = "ProgressionTables")]
	public sealed class ProgressionTables
	{
		[XmlElementAttribute("Level")]
		public int m_Level;
		
		[XmlElementAttribute("Base")]
		public int m_Base;

		[XmlElementAttribute("Calc")]
		public int m_Calc;
	}

	/// <summary>
	/// A stat curve that UnitDefinition references by id. EvaluateToInt gives Initial + LinearMul ×
	/// (level − 1), plus an exponential part looked up in the shared progression tables.
	/// </summary>
	[XmlTypeAttribute(TypeName = "ProgressionCurve")]
	public sealed class ProgressionCurve
	{
		[XmlElementAttribute("Id")]
		public string m_CurveId;
	
		[XmlElementAttribute("Initial")]
		public int m_Initial;
		
		[XmlElementAttribute("LinearMul")]
		public int m_LinearMul;
		
		[XmlElementAttribute("ExponentialMul")]
		public int m_ExponentialMul;
		
		[XmlElementAttribute("ExponentialBase")]
		public int m_ExponentialBase;

		public int CalcExponentialPart(int a_Level)
		{
			// A base of 0 means no table is used: ExponentialMul is added as a flat amount at
			// every level.
			if(m_ExponentialBase == 0)
			{
				return m_ExponentialMul;
			}
			else
			{
				// The index is level − 1, so level 1 reads the first Calc row for this base. A
				// level of 0 or past the table's end throws, and so does a base with no table
				// (KeyNotFoundException). This depends on ProcessUnitList having filled
				// m_ProgressionMap.
				long value = m_ProgressionMap[m_ExponentialBase][a_Level - 1];
				// The product is computed in long so a large table value times the multiplier
				// cannot overflow int before the division. The result is then scaled down by 10000
				// with truncation. Example: table value 25000 with ExponentialMul 3 gives 75000 /
				// 10000 = 7.
				value *= (long)m_ExponentialMul;
				value /= 10000;
				return (int)value;
			}
		}

		public int EvaluateToInt(int a_Level)
		{
			// Worked example with ExponentialBase 0: Initial 100, LinearMul 10 and ExponentialMul
			// 5 at level 3 give 100 + 10 × 2 + 5 = 125. At level 1 the linear term is 0.
			int level = a_Level - 1;
			return m_Initial + ((m_LinearMul * level)) + CalcExponentialPart(a_Level);
		}
	}

	/// <summary>
	/// One unit as read from Game.xml. The fields without XML attributes next to each id string
	/// (class and curves) are resolved by ProcessUnitList after deserialization.
	/// </summary>
	[XmlTypeAttribute(TypeName = "Unit")]
	public class UnitDefinition
	{
		[XmlElementAttribute("ID")]
		public int m_UnitID;
		
		/// <summary>
		/// Resolved to m_Class by name after loading; an unknown name logs an error and leaves
		/// m_Class null.
		/// </summary>
		[XmlElementAttribute("Class")]
		public string m_ClassName;
		
		public UnitClass m_Class;
		
		[XmlElementAttribute("LocalisedLabel")]
		public string m_LocalisedLabel;
		
		[XmlElementAttribute("Atlas")]
		public string m_Atlas;
		
		[XmlElementAttribute("Icon")]
		public string m_Icon;

		[XmlElementAttribute("UnitStatsType")]
		public int m_UnitStatsType;
		
		[XmlElementAttribute("BaseHealth")]
		public float m_BaseHealth;

		/// <summary>
		/// The abilities are specified as a comma separated list
		/// </summary>
		[XmlElementAttribute("Ability")]
		public string m_AbilityName;

		/// <summary>
		/// Each ...Id string names a ProgressionCurve. ProcessUnitList stores the matching curve in
		/// the field below it, or leaves that field null when no curve has that id.
		/// </summary>
		[XmlElementAttribute("UPReqId")]
		public string m_UPReqId;

		public ProgressionCurve m_UPReqCurve;

		[XmlElementAttribute("UPMatId")]
		public string m_UPMatId;

		public ProgressionCurve m_UPMatCurve;

		[XmlElementAttribute("AtkId")]
		public string m_AtkId;

		public ProgressionCurve m_AtkCurve;

		[XmlElementAttribute("DefId")]
		public string m_DefId;

		public ProgressionCurve m_DefCurve;

		[XmlElementAttribute("CostId")]
		public string m_CostId;

		public ProgressionCurve m_CostCurve;

		[XmlElementAttribute("SellValueId")]
		public string m_SellValueId;

		public ProgressionCurve m_SellValueCurve;

		[XmlElementAttribute("Weapon")]
		public string m_Weapon;

		[XmlElementAttribute("BaseDPS")]
		public float m_BaseDPS;
		
		[XmlElementAttribute("RateOfFire")]
		public float m_RateOfFire;
		
		[XmlElementAttribute("ProjectileSpeed")]
		public float m_ProjectileSpeed;

		[XmlElementAttribute("ProjectileSplashRadius")]
		public float m_ProjectileSplashRadius;
		
		[XmlElementAttribute("MinRange")]
		public int m_MinRange;
		
		[XmlElementAttribute("MaxRange")]
		public int m_MaxRange;
		
		[XmlElementAttribute("TargetingSpeed")]
		public int m_TargetingSpeed;
		
		[XmlElementAttribute("Model")]
		public string m_Model;
		
		[XmlElementAttribute("TextureColor")]
		public string m_TextureColor;
		
		[XmlElementAttribute("DecalTexture")]
		public string m_DecalTexture;
		
		[XmlElementAttribute("EvolvesTo")]
		public int m_EvolvesToUnitID;
		
		[XmlElementAttribute("Rarity")]
		public int m_Rarity;
		
		[XmlElementAttribute("ShieldPrefab")]
		public string m_ShieldPrefab;
		
		[XmlElementAttribute("EvolveCreditsCost")]
		public int m_EvolveCreditsCost;

		[XmlElementAttribute("FactionID")]
		public int m_FactionID;

		[XmlElementAttribute("FactionDPSMultiplier")]
		public float m_FactionDPSMultiplier;
		
		/// <summary>
		/// For regular units this stays null when the Ability text names no known ability;
		/// ProcessUnitList logs the name it could not find.
		/// </summary>
		[XmlIgnore]
		/// <summary>
		/// GameData caches this ability definition as this is the primary ability
		/// </summary>
		public AbilityDefinition m_AbilityDefinition;
	}
	
	/// <summary>
	/// Has its own XML type name, since .NET refuses a subclass that shares UnitDefinition's;
	/// BossListData still reads its elements as "Unit".
	/// </summary>
	[XmlTypeAttribute(TypeName = "BossUnit")]
	public sealed class BossUnitDefinition : UnitDefinition
	{
		[XmlElementAttribute("AbilityDelayMin")]
		public float m_AbilityDelayMin;
		
		[XmlElementAttribute("AbilityDelayMax")]
		public float m_AbilityDelayMax;
		
		[XmlElementAttribute("AbilityTargetingTimeMin")]
		public float m_AbilityTargetingTimeMin;
		
		[XmlElementAttribute("AbilityTargetingTimeMax")]
		public float m_AbilityTargetingTimeMax;

		[XmlElementAttribute("ShieldMaxHealthPercentageThreshold")]
		public float m_ShieldMaxHealthPercentageThreshold;

		[XmlElementAttribute("ShieldDurationTime")]
		public float m_ShieldDurationTime;
		
		[XmlElementAttribute("ShieldCooldownTime")]
		public float m_ShieldCooldownTime;

		/// <summary>
		/// LoadBosses fills this from the comma-separated Ability text, one entry per name in the
		/// same order; a name that matches no ability leaves a null entry.
		/// </summary>
		[XmlIgnore]
		public AbilityDefinition[] m_BossAbilityDefinitions;
	}

	/// <summary>
	/// See AvailableUnitDefinition for why we can't use this class to serialize.
	/// </summary>
	[XmlTypeAttribute(TypeName = "AvailableUnit")]
	public sealed class InitialUnitDefinition
	{
		/// <summary>
		/// The element is named UnitDefinition but holds a unit ID, which PopulateInitialPlayerData
		/// resolves through m_UnitDefinitionMap.
		/// </summary>
		[XmlElementAttribute("UnitDefinition")]
		public int m_UnitID;
		
		[XmlElementAttribute("Level")]
		public int m_Level;
	}
	
	/// <summary>
	/// Aggregator class used when parsing xml data
	/// </summary>
	[XmlRootAttribute("StructureList")]
	public sealed class StructureListData
	{
		/// <summary>
		/// Root of the Structures asset. ProcessStructureList keys every entry of this array by its
		/// (type, level) pair.
		/// </summary>
		[XmlArrayAttribute("Structures")]
		public StructureDefinition[]	m_Structures;

		[XmlArrayAttribute("StructureLevels")]
		public StructureLevel[]			m_StructureLevels;

		[XmlArrayAttribute("ModelSwapPoints")]
		public ModelSwapPoint[]			m_ModelSwapPoints;
	}
	
	/// <summary>
	/// Aggregator class used when parsing xml data
	/// </summary>
	[XmlRootAttribute("DistrictList")]
	public sealed class DistrictMetaDataList
	{
		[XmlArrayAttribute("Districts")]
		public DistrictMetaData[] m_Districts;
	}

	/// <summary>
	/// UnlockRank, UnlockTitle, UnlockLabel and UnlockIcon feed the district part of
	/// GetUnlockInfoElementsBetweenRanks.
	/// </summary>
	[XmlTypeAttribute(TypeName = "District")]
	public sealed class DistrictMetaData
	{
		[XmlElementAttribute("DistrictID")]
		public int m_DistrictID;

		[XmlElementAttribute("Cost")]
		public int m_Cost;

		[XmlElementAttribute("UnlockRank")]
		public int m_UnlockRank;

		[XmlElementAttribute("UnlockIcon")]
		public string m_UnlockIcon;

		[XmlElementAttribute("UnlockTitle")]
		public string m_UnlockTitle;

		[XmlElementAttribute("UnlockLabel")]
		public string m_UnlockLabel;
	}

	/// <summary>
	/// GetStructureLevelIcon looks these rows up by level.
	/// </summary>
	[XmlTypeAttribute(TypeName = "StructureLevel")]
	public sealed class StructureLevel
	{
		[XmlElementAttribute("Level")]
		public int m_Level;

		[XmlElementAttribute("LevelIcon")]
		public string m_LevelIcon;
	}
	
	[XmlTypeAttribute(TypeName = "ModelSwapPoint")]
	public sealed class ModelSwapPoint
	{
		[XmlElementAttribute("SwapPoint")]
		public float m_SwapPoint;
	}

	/// <summary>
	/// Immutable grid position and level of one destructible, built from a
	/// DestructiblePlacementData row once that row's IDs are parsed.
	/// </summary>
	public sealed class DestructiblePlacement
	{
		public DestructiblePlacement(int a_Level, int a_X, int a_Y)
		{
			Level = a_Level;
			X = a_X;
			Y = a_Y;
		}

		public int Level { get; private set; }
		public int X { get; private set; }
		public int Y { get; private set; }
	}

	public sealed class DestructiblePreset
	{
		/// <summary>
		/// Placements starts empty and is appended to while consecutive rows with the same preset
		/// and district are read.
		/// </summary>
		public DestructiblePreset(int a_PresetID, int a_District)
		{
			PresetID = a_PresetID;
			DistrictID = a_District;
			Placements = new List<DestructiblePlacement>();
		}

		public int PresetID { get; private set; }
		public int DistrictID { get; private set; }
		public List<DestructiblePlacement> Placements { get; private set; }
	}

	[XmlRootAttribute("DestructiblePlacementList")]
	public sealed class DestructiblePlacementDataList
	{
		[XmlArrayAttribute("DestructiblePlacements")]
		public DestructiblePlacementData[] m_DestructiblePlacements;
	}

	[XmlTypeAttribute(TypeName = "DestructiblePlacement")]
	public sealed class DestructiblePlacementData
	{
		/// <summary>
		// The ID of the district were the preset needs to be deployed
		/// </summary>
		[XmlElementAttribute("DistrictID")]
		public string m_DistrictID;

		/// <summary>
		/// The set id for the placements
		/// </summary>
		[XmlElementAttribute("PresetID")]
		public string m_PresetID;

		/// <summary>
		/// Preset and district IDs arrive as text and are parsed with int.TryParse in
		/// ProcessDestructiblePlacementDataList, while Level, X and Y are read as integers
		/// directly.
		/// </summary>
		[XmlElementAttribute("Level")]
		public int m_Level;

		[XmlElementAttribute("X")]
		public int m_X;

		[XmlElementAttribute("Y")]
		public int m_Y;
	}

	[XmlTypeAttribute(TypeName = "Structure")]
	public sealed class StructureDefinition
	{
		/// <summary>
		/// Type and Level together form the key in m_StructureDefinitionMap; two entries that share
		/// both make ProcessStructureList throw on Dictionary.Add.
		/// </summary>
		[XmlElementAttribute("StructureType")]
		public EStructureType m_StructureType;
		
		[XmlElementAttribute("Level")]
		public int m_Level;
		
		[XmlElementAttribute("Prefab")]
		public string m_Prefab;
		
		[XmlElementAttribute("Width")]
		public int m_StructureWidth;
		
		[XmlElementAttribute("Height")]
		public int m_StructureHeight;
		
		/// <summary>
		/// GetMaxUnitSlotsPerDistrict reads this from the level 1 UnitSlot entry as the
		/// per-district cap.
		/// </summary>
		[XmlElementAttribute("MaxInstances")]
		public int m_MaxAllowedPerDistrict;

		[XmlElementAttribute("HitPoints")]
		public float m_HitPoints;
		
		[XmlElementAttribute("CreditsReward")]
		public int m_CreditsReward;

		/// <summary>
		/// Damage (for defensive structures) or disruption (for steel producers) per hit
		/// </summary>
		[XmlElementAttribute("Damage")]
		public int m_Damage;

		[XmlElementAttribute("Capacity")]
		public int m_Capacity;
		
		[XmlElementAttribute("SecondsPerSteel")]
		public int m_SecondsPerSteel;
		
		/// <summary>
		/// Checked against a rank range in GetUnlockInfoElementsBetweenRanks to decide whether this
		/// structure is reported as newly unlocked.
		/// </summary>
		[XmlElementAttribute("UnlockRank")]
		public int m_UnlockRank;
		
		[XmlElementAttribute("CostDistrict1")]
		public int m_CostDistrict1;
		
		[XmlElementAttribute("CostDistrict2")]
		public int m_CostDistrict2;
		
		[XmlElementAttribute("CostDistrict3")]
		public int m_CostDistrict3;
		
		[XmlElementAttribute("CostDistrict4")]
		public int m_CostDistrict4;
		
		[XmlElementAttribute("LocalisedLabel")]
		public string m_LocalisedLabel;
		
		[XmlElementAttribute("LocalisedDescription")]
		public string m_LocalisedDescription;
		
		[XmlElementAttribute("Icon")]
		public string m_Icon;

		[XmlElementAttribute("UnlockLabel")]
		public string m_UnlockLabel;

		public override string ToString()
		{
			// Example: a level 2 Turret prints as "Turret, Level: 2".
			return string.Format("{0}, Level: {1}",m_StructureType, m_Level);
		}

		public int GetCostForDistrict( int a_District )
		{
			int cost = 0;
			
			switch( a_District )
			{
			case 0:
				cost = m_CostDistrict1;
				break;
			case 1:
				cost = m_CostDistrict1;
				break;
			case 2:
				cost = m_CostDistrict2;
				break;
			case 3:
				cost = m_CostDistrict3;
				break;
			case 4:
				cost = m_CostDistrict4;
				break;
			// An index outside 0 to 4 logs an error and returns int.MaxValue / 2, which is
			// 1073741823. That cost sits far above normal prices, and two such values can still be
			// added as int without overflowing.
			default:
				Debug.LogError( "GameData.GetCostForDistrict: Tried to get cost in non existent District" );
				cost = int.MaxValue / 2;
				break;
			}
			
			return cost;
		}
	}
	
	[XmlTypeAttribute(TypeName = "Ability")]
	public sealed class AbilityDefinition
	{
		/// <summary>
		/// Units and bosses find their abilities by exact, case-sensitive match on this name.
		/// </summary>
		[XmlElementAttribute("Name")]
		public string m_Name;
		
		[XmlElementAttribute("AbilityPrefab")]
		public string m_Prefab;
		
		[XmlElementAttribute("LocalisedLabel")]
		public string m_LocalisedLabel;
		
		[XmlElementAttribute("AttackType")]
		public EAttackType m_AttackType;
	}
	
	[XmlTypeAttribute(TypeName = "Bonus")]
	public sealed class BonusDefinition
	{
		/// <summary>
		/// These are filled by XML deserialization.
		/// </summary>
		[XmlElementAttribute("LocalisedName")]	
		public string m_LocalisedName;
		
		[XmlElementAttribute("NumUnitsPerClass")]	
		public int m_NumUnitsPerClass;
		
		[XmlElementAttribute("NumClasses")]
		public int m_NumClasses;
		
		[XmlElementAttribute("HPBonusPercentage")]
		public float m_HPBonusFactor;
		
		[XmlElementAttribute("DPSBonusPercentage")]
		public float m_DPSBonusFactor;
	}

	[XmlTypeAttribute(TypeName = "Credits")]
	public sealed class CreditsDefinition
	{
		[XmlElementAttribute("LocalisedCreditsBlock")]
		public string m_LocalisedCreditsBlock;
	}

	[XmlTypeAttribute(TypeName = "Mission")]
	public sealed class MissionDefinition
	{
		/// <summary>
		/// The order of missions in the Missions asset matters: GetChapterForMission counts the
		/// CHAPTEREND entries before a mission to find its chapter.
		/// </summary>
		[XmlElementAttribute("ID")]
		public int	MissionID;
		
		[XmlElementAttribute("LocalisedMapName")]
		public string	LocalisedMapName;

		[XmlElementAttribute("LocalisedIcon")]
		public string	LocalisedIcon;
		
		[XmlElementAttribute("LocalisedDescription")]
		public string	LocalisedDescription;

		[XmlElementAttribute("EnemySquadUnit01ID")]
		public int	EnemySquadUnit01ID;
	
		[XmlElementAttribute("EnemySquadUnit01Level")]
		public int	EnemySquadUnit01Level;

		[XmlElementAttribute("EnemySquadUnit02ID")]
		public int	EnemySquadUnit02ID;
	
		[XmlElementAttribute("EnemySquadUnit02Level")]
		public int	EnemySquadUnit02Level;

		[XmlElementAttribute("EnemySquadUnit03ID")]
		public int	EnemySquadUnit03ID;
	
		[XmlElementAttribute("EnemySquadUnit03Level")]
		public int	EnemySquadUnit03Level;
					
		[XmlElementAttribute("RecommendedLevel")]
		public int RecommendedLevel;
				
		[XmlElementAttribute("MissionIndexes")]
		public int	RouteMissionIndexes;
		
		/// <summary>
		/// Must match a Route from Game.xml, or ProcessLoadMissions drops the mission from
		/// MissionDescriptions.
		/// </summary>
		[XmlElementAttribute("RouteID")]
		public int	RouteID;

		[XmlElementAttribute("MissionType")]
		public EMissionType MissionType;
		
		/// <summary>
		/// XP for a defeat and for each medal; GetCampaignXP picks one of these before any special
		/// event scaling.
		/// </summary>
		[XmlElementAttribute("XPDefeat")]
		public int XPDefeat;
		
		[XmlElementAttribute("XPBronze")]
		public int XPBronze;
		
		[XmlElementAttribute("XPSilver")]
		public int XPSilver;
		
		[XmlElementAttribute("XPGold")]
		public int XPGold;
	}
	
	[XmlTypeAttribute(TypeName = "MissionType")]
	public sealed class MissionType
	{
		/// <summary>
		/// GetMissionType returns the first row with a given Type, so later rows with the same Type
		/// are never read.
		/// </summary>
		[XmlElementAttribute("Type")]
		public EMissionType	m_Type;
		
		[XmlElementAttribute("EnergyCost")]
		public int				m_EnergyCost;
	}
		
	[XmlTypeAttribute(TypeName = "Chapter")]
	public sealed class Chapter
	{
		/// <summary>
		/// Chapters are matched to missions by position, not by ID: the n-th chapter covers the
		/// missions up to and including the n-th CHAPTEREND mission.
		/// </summary>
		[XmlElementAttribute("ChapterLabel")]
		public string 		ChapterLabel;
		
		[XmlElementAttribute("ChapterDescription")]			
		public string 		ChapterDescription;
		
		[XmlElementAttribute("ChapterBG")]				
		public string 		ChapterBG;
		
		[XmlElementAttribute("EndChapterLockedIcon")]					
		public string 		EndChapterLockedIcon;
		
		[XmlElementAttribute("EndChapterUnlockedIcon")]					
		public string		EndChapterUnlockedIcon;
	}

	[XmlTypeAttribute(TypeName = "Route")]
	public sealed class Route
	{
		/// <summary>
		/// Keys m_RouteMap, so route IDs must be unique; a duplicate makes ProcessUnitList throw.
		/// </summary>
		[XmlElementAttribute("RouteID")]
		public int m_RouteID;
		
		[XmlElementAttribute("SceneName")]
		public string m_SceneName;
	}

	[XmlRootAttribute("BossList")]
	public sealed class BossListData
	{
		[XmlArrayAttribute("Events")]
		public BossEvent[] m_Events;

		[XmlArrayAttribute("Stages")]
		public BossEventStage[] m_Stages;

		/// <summary>
		/// Array items are read from elements named Unit but deserialized as BossUnitDefinition, so
		/// that class keeps its own XML type name without clashing with UnitDefinition.
		/// </summary>
		[XmlArrayAttribute("BossUnitDefinitions"), XmlArrayItemAttribute("Unit")]
		public BossUnitDefinition[] m_BossUnits;
	}
	
	[XmlTypeAttribute(TypeName = "Event")]
	public sealed class BossEvent
	{
		[XmlElementAttribute("EventID")]
		public int m_EventID;
		
		[XmlElementAttribute("BossID")]
		public int m_BossID;
		
		/// <summary>
		/// Start and end arrive as text and are converted once by LoadBosses, through
		/// Costs.ParseStartEndTimes, into m_StartUTC and m_EndUTC.
		/// </summary>
		[XmlElementAttribute("StartUTC")]
		public string m_StartUTCString;

		[XmlElementAttribute("EndUTC")]
		public string m_EndUTCString;
		
		/// <summary>
		/// Length in seconds of each stage-reset cycle, counted from the event start by
		/// GetTimeLeftUntilReset, where it is used as a divisor.
		/// </summary>
		[XmlElementAttribute("StageResetSeconds")]
		public int m_StageResetSeconds;

		[XmlElementAttribute("RouteID")]
		public int m_RouteID;
				
		[XmlElementAttribute("LocalisedDescription")]
		public string m_LocalisedDescription;
		
		[XmlElementAttribute("Icon")]
		public string m_Icon;

		[XmlElementAttribute("NotificationTitleLabel")]
		public string m_NotificationTitleLabel;

		[XmlElementAttribute("NotificationBodyLabel")]
		public string m_NotificationBodyLabel;

		[XmlIgnore()]
		public DateTime m_StartUTC;

		[XmlIgnore()]
		public DateTime m_EndUTC;

		/// <summary>
		/// LoadBosses fills this with the stages whose BossID matches this event's BossID, sorted
		/// by StageID.
		/// </summary>
		[XmlIgnore()]
		public BossEventStage[] m_Stages;

		public BossEventStage GetEventStage(int a_StageID)
		{
			// Stage IDs are 1-based, so stage 1 is index 0. With 3 stages, IDs 1 to 3 succeed,
			// while 0 or 4 log an error and return null. m_Stages must have been set by
			// LoadBosses, or reading Length throws.
			if (a_StageID > 0 && a_StageID <= m_Stages.Length)
			{
				return m_Stages[a_StageID - 1];
			}
			
			Debug.LogError(string.Format("Invalid stage {0} specified for boss event {1} with {2} stages", a_StageID, m_BossID, m_Stages.Length));

			return null;
		}
	}
	
	[XmlTypeAttribute(TypeName = "Faction")]
	public sealed class Faction
	{
		[XmlElementAttribute("FactionID")]
		public int m_FactionID;

		[XmlElementAttribute("AtlasUnit")]
		public string m_AtlasUnit;

		[XmlElementAttribute("IconUnit")]
		public string m_IconUnit;

		[XmlElementAttribute("AtlasBoss")]
		public string m_AtlasBoss;

		[XmlElementAttribute("IconBoss")]
		public string m_IconBoss;
	}
	
	[XmlTypeAttribute(TypeName = "Stage")]
	public sealed class BossEventStage
	{
		/// <summary>
		/// Stages are joined to events through BossID, not EventID, so two events for the same boss
		/// receive the same stage objects.
		/// </summary>
		[XmlElementAttribute("BossID")]
		public int m_BossID;

		[XmlElementAttribute("StageID")]
		public int m_StageID;

		[XmlElementAttribute("RequiredEnergy")]
		public int m_RequiredEnergy;

		/// <summary>
		/// Matched against the unit IDs in BossUnitDefinitions from the same Boss asset, not
		/// against the regular unit list.
		/// </summary>
		[XmlElementAttribute("BossUnitID")]
		public int m_BossUnitID;

		[XmlElementAttribute("LocalisedDescription")]
		public string m_LocalisedDescription;

		[XmlElementAttribute("RecommendedLevel")]
		public int m_RecommendedLevel;

		[XmlElementAttribute("CreditsReward")]
		public int m_CreditsReward;
		
		[XmlElementAttribute("XPDefeat")]
		public int m_XPDefeat;
		
		[XmlElementAttribute("XPVictory")]
		public int m_XPVictory;
		
		[XmlElementAttribute("PickupDropRate")]
		public float m_PickupDropRate;

		[XmlElementAttribute("NumRewards")]
		public int m_NumRewards;
		
		[XmlElementAttribute("NumRewards1")]
		public int m_NumRewards1;
		
		[XmlElementAttribute("NumRewards2")]
		public int m_NumRewards2;
		
		[XmlElementAttribute("NumRewards3")]
		public int m_NumRewards3;

		/// <summary>
		/// LoadBosses sets both back-references only for stages that pass the contiguity check and
		/// whose boss unit is found; otherwise they stay null.
		/// </summary>
		[XmlIgnore()]
		public BossEvent m_BossEvent;

		[XmlIgnore()]
		public BossUnitDefinition m_BossUnitDefinition;
	}

	[XmlRootAttribute("ShopList")]
	public sealed class ShopListData
	{
		[XmlArrayAttribute("CreditCosts")]		
		public Cost[] m_CreditCosts;
		
		[XmlArrayAttribute("CoinCosts")]		
		public Cost[] m_CoinCosts;
		
		[XmlArrayAttribute("Shop")]		
		public ShopItem[] m_ShopItems;

		[XmlArrayAttribute("CoinsToCredits")]
		public CoinToCredit[] m_CoinsToCredits;
	}

	[XmlTypeAttribute(TypeName = "CostItem")]
	public sealed class Cost
	{
		/// <summary>
		/// Each row offers up to four price windows for one item ID. The prices arrive as text, and
		/// Init converts them into the Cost1 to Cost4 properties.
		/// </summary>
		[XmlElementAttribute("ItemID")]		public string m_ItemID;
		[XmlElementAttribute("StartUTC1")]	public string m_StartUTC1;
		[XmlElementAttribute("EndUTC1")]	public string m_EndUTC1;
		[XmlElementAttribute("Cost1")]		public string m_Cost1Str;
		[XmlElementAttribute("DiscountText1")]	public string m_Cost1DiscountText;
		
		[XmlElementAttribute("StartUTC2")]	public string m_StartUTC2;
		[XmlElementAttribute("EndUTC2")]	public string m_EndUTC2;
		[XmlElementAttribute("Cost2")]		public string m_Cost2Str;
		[XmlElementAttribute("DiscountText2")]	public string m_Cost2DiscountText;
		
		[XmlElementAttribute("StartUTC3")]	public string m_StartUTC3;
		[XmlElementAttribute("EndUTC3")]	public string m_EndUTC3;
		[XmlElementAttribute("Cost3")]		public string m_Cost3Str;
		[XmlElementAttribute("DiscountText3")]	public string m_Cost3DiscountText;
		
		[XmlElementAttribute("StartUTC4")]	public string m_StartUTC4;
		[XmlElementAttribute("EndUTC4")]	public string m_EndUTC4;
		[XmlElementAttribute("Cost4")]		public string m_Cost4Str;
		[XmlElementAttribute("DiscountText4")]	public string m_Cost4DiscountText;

		/// <summary>
		/// Not serialized; Init fills these, and LoadShop calls Init on every row before handing
		/// the rows to Costs.
		/// </summary>
		[XmlIgnore]
		public int Cost1 { get; private set; }
		[XmlIgnore]
		public int Cost2 { get; private set; }
		[XmlIgnore]
		public int Cost3 { get; private set; }
		[XmlIgnore]
		public int Cost4 { get; private set; }

		public void Init()
		{
			// A missing or empty price becomes -1. Any other text must be a valid integer, or
			// int.Parse throws FormatException and nothing in this file catches it. Example: "250"
			// gives 250 and "" gives -1.
			Cost1 = string.IsNullOrEmpty( m_Cost1Str ) ? (-1) : int.Parse(m_Cost1Str);
			Cost2 = string.IsNullOrEmpty( m_Cost2Str ) ? (-1) : int.Parse(m_Cost2Str);
			Cost3 = string.IsNullOrEmpty( m_Cost3Str ) ? (-1) : int.Parse(m_Cost3Str);
			Cost4 = string.IsNullOrEmpty( m_Cost4Str ) ? (-1) : int.Parse(m_Cost4Str);
		}
	}

	[XmlRootAttribute("SpecialEventsList")]
	public sealed class SpecialEventsList
	{
		[XmlArrayAttribute("SpecialEvents")]
		public SpecialEvent[] m_Events;
	}
	
	[XmlTypeAttribute(TypeName = "SpecialEvent")]
	public sealed class SpecialEvent
	{
		[XmlElementAttribute("ID")]		
		public int m_ID;
		
		[XmlElementAttribute("StartUTC")]		
		public string m_StartUTCString;

		[XmlElementAttribute("EndUTC")]		
		public string m_EndUTCString;

		[XmlElementAttribute("EventLabel")]
		public string m_EventLabel;

		[XmlElementAttribute("NotificationTitleLabel")]
		public string m_NotificationTitleLabel;

		[XmlElementAttribute("NotificationBodyLabel")]
		public string m_NotificationBodyLabel;


		/// <summary>
		/// Every Fuel, XP, Credits and Gacha field is optional text, and an empty value means the
		/// event leaves that cost or reward alone. Fuel values replace the energy cost outright,
		/// while XP and Credits values go through OverridePercentage.
		/// </summary>
		[XmlElementAttribute("FuelMission")]		
		public string m_FuelMission;
		
		[XmlElementAttribute("FuelPVP")]		
		public string m_FuelPVP;

		[XmlElementAttribute("FuelEvent")]		
		public string m_FuelEvent;
		
		[XmlElementAttribute("XPMission")]		
		public string m_XPMission;

		[XmlElementAttribute("XPPVP")]		
		public string m_XPPVP;

		[XmlElementAttribute("XPEvent")]		
		public string m_XPEvent;

		[XmlElementAttribute("CreditsMission")]		
		public string m_CreditsMission;

		[XmlElementAttribute("CreditsPVP")]		
		public string m_CreditsPVP;

		[XmlElementAttribute("CreditsEvent")]		
		public string m_CreditsEvent;

		[XmlElementAttribute("GachaMission")]		
		public string m_GachaMission;

		[XmlElementAttribute("GachaPVP")]		
		public string m_GachaPVP;

		[XmlElementAttribute("GachaEvent")]		
		public string m_GachaEvent;
		
		/// <summary>
		/// These are override values to Gacha, so that we can show (BONUS) in the UI for campaigns.
		/// These overrides might throw off the math a bit, but since these are used for (BONUS) labels showing,
		/// they're not going to be used in game core for anything these anyways.
		/// </summary>
		[XmlElementAttribute("UIGachaValueMission")]		
		public string m_UIGachaValueMission;

		[XmlElementAttribute("UIGachaValuePVP")]
		public string m_UIGachaValuePVP;

		[XmlElementAttribute("UIGachaValueEvent")]		
		public string m_UIGachaValueEvent;

		[XmlIgnore()]
		public DateTime m_StartUTC;

		[XmlIgnore()]
		public DateTime m_EndUTC;

		/// <summary>
		/// True when the event changes anything for campaign missions, PVP or boss events.
		/// </summary>
		public bool HasAnyMissionEffect()
		{
			return HasCampaignEffect() || HasPVPEffect() || HasBossEventEffect();
		}

		public bool HasCampaignEffect()
		{
			// Any non-empty override for the category counts as an effect, the UI-only gacha label
			// included, even if the text would not parse as a number.
			return !string.IsNullOrEmpty(m_CreditsMission) ||
					!string.IsNullOrEmpty(m_FuelMission) ||
					!string.IsNullOrEmpty(m_XPMission) || 
					!string.IsNullOrEmpty(m_GachaMission) || 
					!string.IsNullOrEmpty(m_UIGachaValueMission);
		}

		public bool HasPVPEffect()
		{
			return !string.IsNullOrEmpty(m_CreditsPVP) ||
					!string.IsNullOrEmpty(m_FuelPVP) ||
					!string.IsNullOrEmpty(m_XPPVP) ||
					!string.IsNullOrEmpty(m_GachaPVP) ||
					!string.IsNullOrEmpty(m_UIGachaValuePVP);
		}

		public bool HasBossEventEffect()
		{
			return !string.IsNullOrEmpty(m_CreditsEvent) ||
					!string.IsNullOrEmpty(m_FuelEvent) ||
					!string.IsNullOrEmpty(m_XPEvent) ||
					!string.IsNullOrEmpty(m_GachaEvent) ||
					!string.IsNullOrEmpty(m_UIGachaValueEvent);
		}
	}
	
	/// <summary>
	/// Has no XML attributes, so XmlSerializer matches child elements by the exact field names,
	/// such as MaxPlayerUnits.
	/// </summary>
	public sealed class GameValueList
	{
		/// <summary>
		/// These are filled by XML deserialization, which sets only writable fields.
		/// </summary>
		public int		NumRarities;
		public int		SecondsPerEnergy;
		public int		MaxEnergy;
		public int		EnergyAttackCampaign;
		public int		EnergyAttackDefender;
		public int		CreditCostForEvolution;

		public float 	CostPerUnitPointToFuse;
		public float 	FusionPenalty;
		public float 	FusionCriticalHitChance;
		public float 	FusionCriticalHitBonus;
		public float 	CreditValuePerUnitPointSold;
		public float	EnemyHPMultiplier;
		public float	EnemyRangeMultiplier;
		public float	StandoffHPMultiplier;
		public float	PVPHPMultiplier;
		public int		PVPHQStealPercentage;
		public int		PVPFoundryStealPercentage;
		/// <summary>
		/// MaxPlayerUnits and NumDistricts are combined with the per-district unit slot cap in
		/// TotalNumPlayerUnitSlots.
		/// </summary>
		public int		MaxPlayerUnits;
		public int		MaxUnitsSoftcapOffset;
		public int		NumAllySlots;
		public int		NumDistricts;
		public int		RaidTimeout;
		public int		UserSessionTimeout;
		public float	UIHPToHealthRatio;
		public float	EnemySplineDPSMultiplier;
		public float	EnemyStandoffDPSMultiplier;
		public float 	EnemyPVPDPSMultiplier;
		public float	SpeedupSpeedMultiplier;
		public int		SteelToXPPercentage;
		public int		EvolutionStatTransferPercentage;
		public int	PlayerNameLengthMin;
		public int	PlayerNameLengthMax;
		public int	AttackLostCreditsPercentage;
		public int	FusionBaseUnitCostPercentage;
		public float	Chapter1HPFactor;
		public int		MinimumMissionForRatePrompt;
	}

	/// <summary>
	/// Like GameValueList, the child elements are matched by the exact field names.
	/// </summary>
	public sealed class NotificationValueList
	{
		public int		InactivityNotificationSeconds;
		public int 	MinimalFuelNotificationSeconds;
		public int 	MinimalSteelNotificationSeconds;
		public int 	GachaNotificationThreshold;
	}

	public sealed class OptionsScreenURLList
	{
		public string	CustomerSupportURL;
		public string	PrivacyPolicyURL;
	}
	
	/// <summary>
	/// GetMedalTreshold looks these rows up by mission type; a type with no row gets thresholds of
	/// 0.
	/// </summary>
	[XmlTypeAttribute(TypeName = "MedalTreshold")]
	public sealed class MedalTresholdData
	{
		[XmlElementAttribute("MissionType")]
		public EMissionType m_MissionType;
		
		[XmlElementAttribute("SilverMedalTreshold")]
		public int m_SilverMedalTreshold;

		[XmlElementAttribute("GoldMedalTreshold")]
		public int m_GoldMedalTreshold;
	}

	/// <summary>
	/// Aggregator class used when parsing xml data
	/// </summary>
	[XmlRootAttribute("BannersList")]
	public sealed class BannersListData
	{
		[XmlArrayAttribute("Banners")]
		public BannerDefinition[] m_Banners;
	}
	
	/// <summary>
	/// Init parses the dates once for every banner in ProcessBanners, and GetBannerDefinitions
	/// filters on the parsed values.
	/// </summary>
	[XmlTypeAttribute(TypeName = "Banner")]
	public sealed class BannerDefinition
	{
		/// <summary>
		/// GetBannerDefinitions compares this with exact string equality.
		/// </summary>
		[XmlElementAttribute("AdId")]
		public string m_AdId;

		[XmlElementAttribute("AdKind")]
		public string m_AdKind;
		
		[XmlElementAttribute("StartUTC")]		
		public string m_StartUTCString;

		[XmlElementAttribute("EndUTC")]		
		public string m_EndUTCString;
		
		[XmlElementAttribute("Prefab")]
		public string m_Prefab;

		[XmlIgnore()]
		public DateTime StartUTC;

		[XmlIgnore()]
		public DateTime EndUTC;

		/// <summary>
		/// Must run before StartUTC and EndUTC are read; until then both hold default(DateTime).
		/// </summary>
		public void Init()
		{
			Costs.ParseStartEndTimes( m_StartUTCString, m_EndUTCString, out StartUTC, out EndUTC );
		}
	}

	/// <summary>
	/// ProcessUnitList spreads these rows into an int array indexed by Level.
	/// </summary>
	[XmlTypeAttribute(TypeName = "CreditsRewardPerLevel")]
	public sealed class CreditsRewardPerLevel
	{
		[XmlElementAttribute("Level")]
		public int m_Level;

		[XmlElementAttribute("Reward")]
		public int m_Reward;
	}

	/// <summary>
	/// Each row holds one attack type's multipliers against the four shielding types.
	/// ProcessUnitList stores the rows by their position in the file, not by the AttackType
	/// element.
	/// </summary>
	[XmlTypeAttribute(TypeName = "AttackMultipliers")]
	public sealed class AttackMultipliers
	{
		[XmlElementAttribute("AttackType")]
		public EAttackType m_AttackType;

		[XmlElementAttribute("NEUTRAL")]
		public float m_Neutral;

		[XmlElementAttribute("UNIT_TRACKED")]
		public float m_UnitTracked;

		[XmlElementAttribute("UNIT_WHEELED")]
		public float m_UnitWheeled;

		[XmlElementAttribute("UNIT_HOVERING")]
		public float m_UnitHovering;
	}

	/// <summary>
	/// Aggregator class used when parsing unit xml data
	/// </summary>
	[XmlRootAttribute("UnitList")]
	public sealed class UnitListData
	{
		[XmlArrayAttribute("Classes")]		
		public UnitClass[]				m_Classes;

		[XmlArrayAttribute("Units")]		
		public UnitDefinition[]			m_Units;
		
		[XmlArrayAttribute("ProgressionCurves")]
		public ProgressionCurve[]		m_ProgressionCurves;

		/// <summary>
		/// Must hold at least one row, because ProcessUnitList reads the first row's Base directly.
		/// </summary>
		[XmlArrayAttribute("ProgressionTables")]
		public ProgressionTables[]		m_ProgressionTables;
		
		/// <summary>
		/// A list of the unit ids that are available to all new users
		/// </summary>
		[XmlArrayAttribute("AvailableUnits")]		
		public InitialUnitDefinition[]	m_InitialUnits;

		/// <summary>
		/// The unit type that we require for triggering the tutorial in PVP
		/// </summary>
		[XmlElementAttribute("PVPTutorialRewardUnitType")]
		public int						m_PVPTutorialRewardUnitType;

		/// <summary>
		/// The data used when setting up for a new player account
		/// </summary>
		[XmlElementAttribute("PlayerData")]
		public PlayerDataXML			m_InitialPlayerData;

		[XmlArrayAttribute("Abilities")]		
		public AbilityDefinition[]		m_Abilities;
		
		[XmlArrayAttribute("Bonuses")]		
		public BonusDefinition[]		m_Bonuses;

		[XmlElementAttribute("GameValues")]		
		public GameValueList			m_GameValues;

		[XmlArrayAttribute("MedalTresholds")]
		public MedalTresholdData[]		m_MedalTresholds;

		/// <summary>
		/// Read as a bare int array and stored in MaxLevelForRarity without any checks.
		/// </summary>
		[XmlArrayAttribute("MaxLevelForRarities")]
		public int[]					m_MaxLevelForRarity;

		[XmlArrayAttribute("Routes")]
		public Route[]					m_Routes;

		[XmlArrayAttribute("Credits")]		
		public CreditsDefinition[]		m_CreditsBlocks;

		[XmlArrayAttribute("Factions")]		
		public Faction[]				m_Factions;
		
		[XmlArrayAttribute("CreditsRewardPerLevel")]
		public CreditsRewardPerLevel[]	m_CreditsRewardsPerLevel;

		/// <summary>
		/// Row order must follow EAttackType order, because the i-th entry becomes row i of
		/// DamageMultipliers.
		/// </summary>
		[XmlArrayAttribute("RockPaperScissor")]		
		public AttackMultipliers[]		m_AttackMultipliers;

		[XmlElementAttribute("NotificationValues")]		
		public NotificationValueList	m_NotificationValues;

		[XmlElementAttribute("OptionsScreenURLs")]		
		public OptionsScreenURLList		m_OptionsScreenURLs;
	}
	
	/// <summary>
	/// Aggregator class used when parsing mission xml data
	/// </summary>
	[XmlRootAttribute("MissionList")]
	public sealed class MissionListData
	{
		[XmlArrayAttribute("Missions")]		
		public MissionDefinition[]		m_Missions;
		
		[XmlArrayAttribute("MissionTypes")]		
		public MissionType[]			m_MissionTypes;
		
		[XmlArrayAttribute("Chapters")]		
		public Chapter[]				m_Chapters;

	}
	
	/// <summary>
	/// Used for parsing the slot unlock xml.
	/// </summary>
	[XmlRootAttribute("RankUnlocksTable")]
	public sealed class RankUnlocksData
	{
		[XmlArrayAttribute("RankUnlocksArray")]
		public RankUnlocks[] m_RankUnlocks;
	}
	
	/// <summary>
	/// A price that applies from StartUTC to EndUTC inclusive, as tested in ShopItem.GetCost.
	/// </summary>
	public class CostPerTime
	{
		public readonly DateTime	StartUTC;
		public readonly DateTime	EndUTC;
		public readonly int			Cost;
		public readonly string		DiscountText;
		
		public CostPerTime( DateTime a_StartUTC, DateTime a_EndUTC, int a_Cost, string a_DiscountText )
		{
			StartUTC = a_StartUTC;
			EndUTC = a_EndUTC;
			Cost = a_Cost;
			DiscountText = a_DiscountText;
		}
	}

	[XmlTypeAttribute(TypeName = "ShopItem")]
	public sealed class ShopItem
	{
		/// <summary>
		/// Holds either one ID of the form type_amount or type_x_amount, or a comma-separated list
		/// of such IDs that makes the item a PACK; ProcessShopItem parses it.
		/// </summary>
		[XmlElementAttribute("ItemID")]		
		public string m_ItemID; 

		[XmlElementAttribute("LocalisedLabel")]		
		public string m_LocalisedLabel;
		
		[XmlElementAttribute("LocalisedDescription")]		
		public string m_LocalisedDescription;
		
		[XmlElementAttribute("Atlas")]		
		public string m_Atlas;
		
		[XmlElementAttribute("Icon")]		
		public string m_Icon;
		
		[XmlElementAttribute("Category")]		
		public int m_Category;
		
		[XmlElementAttribute("HardCurrencyPopupItem")]		
		public bool m_HardCurrencyPopupItem;

		/// <summary>
		/// Not serialized; ProcessShopItem sets m_Amount, m_ShopItemType and m_ContainedItems from
		/// the item ID.
		/// </summary>
		[XmlIgnore()]
		public int		m_Amount;
		[XmlIgnore()]
		public ESHOPITEMTYPE m_ShopItemType;
		[XmlIgnore()]
		public ShopItem[] m_ContainedItems;
		[XmlIgnore()]
		public ItemContent m_ItemContent;
		/// <summary>
		/// True when both coin and credit costs exist, which forces callers of GetCost to name the
		/// currency.
		/// </summary>
		[XmlIgnore()]
		public bool HasMultipleCosts { get; private set; }
		[XmlIgnore()]
		public List<GameData.CostPerTime> CoinCosts { get; private set; }
		[XmlIgnore()]
		public List<GameData.CostPerTime> FriendpointCosts { get; private set; }
		[XmlIgnore()]
		public List<GameData.CostPerTime> CreditCosts { get; private set; }
		[XmlIgnore()]
		public List<GameData.CostPerTime> EventpointCosts { get; private set; }
		[XmlIgnore()]
		public ECURRENCYTYPE CurrencyType { get; private set; }
		
		
		/// <summary>
		/// Sorts the given lists in place, cheapest first, and ORs a currency flag into
		/// CurrencyType for each list that is present, so a second call keeps flags set by the
		/// first. Fails only when both lists are null.
		/// </summary>
		public bool Init(List<GameData.CostPerTime> a_CoinCosts, List<GameData.CostPerTime> a_CreditCosts)
		{
			bool success = true;
			int numCurrencies = 0;

			CoinCosts = a_CoinCosts;
			CreditCosts = a_CreditCosts;
			
			// Sorts ascending by Cost. GetCost returns the first window covering a date, so when
			// windows overlap it yields the cheapest one.
			Comparison<GameData.CostPerTime> compareByCost = 
				delegate(GameData.CostPerTime l, GameData.CostPerTime r) 
			{ 
				return l.Cost - r.Cost;
			};

			if(CoinCosts != null)
			{
				CurrencyType |= ECURRENCYTYPE.Coins;
				numCurrencies++;

				CoinCosts.Sort(compareByCost);
			}

			if(CreditCosts != null)
			{
				CurrencyType |= ECURRENCYTYPE.Credits;
				numCurrencies++;

				CreditCosts.Sort(compareByCost);
			}

			HasMultipleCosts = numCurrencies > 1;

			// An item with neither list can never be priced, and ProcessShopData drops it.
			if( numCurrencies <= 0 )
			{
				Debug.LogError( "Couldn't find cost for item '" + this.m_ItemID + "'" );
				success = false;
			}

			return success;
		}

		public string GetInAppPurchaseID()
		{
			// Example: item ID hc_100 becomes the bundle identifier followed by ".hc_100", which
			// is the ID passed to InAppPurchases.
			return ApplicationSettings.BundleIdentifier + "." + m_ItemID;
		}

		public string GetHardCurrencyCost()
		{
			if( m_ShopItemType == ESHOPITEMTYPE.COINS ) // Coin items are bought using hard currency
			{
				string localCurrency = InAppPurchases.GetItemCostString(GetInAppPurchaseID());
				return localCurrency;
			}

			// Every item type other than COINS returns null here.
			return null;
		}

		/// <summary>
		/// Convenience overload that discards the discount text.
		/// </summary>
		public bool GetCost(DateTime a_DateTime, ECURRENCYTYPE a_CurrencyType, out int a_Cost )
		{
			string discount;
			return GetCost( a_DateTime, a_CurrencyType, out a_Cost, out discount );
		}

		public bool GetCost(DateTime a_DateTime, ECURRENCYTYPE a_CurrencyType, out int a_Cost, out string a_Discount)
		{
			// Coin items have no in-game cost lists, so they report failure with a cost of 0.
			if (m_ShopItemType == ESHOPITEMTYPE.COINS)
			{
				a_Cost = 0;
				a_Discount = string.Empty;
				return false;
			}
			
			List<CostPerTime> costs = null;			
			// From here on, a_Cost stays -1 on every failure path.
			a_Cost = -1;
			a_Discount = string.Empty;
			
			// None means "the item's only currency": it is allowed when the item has one currency
			// and is an error when it has two.
			if( a_CurrencyType == ECURRENCYTYPE.None )
			{
				if( HasMultipleCosts )
				{
					Debug.LogError( "GameData.GetCost(): Must specify a currency type for items that support multiple currencies!" );
					return false;
				}
				else
				{
					a_CurrencyType = CurrencyType;
				}
			}

			// Rejects combined flags such as Coins | Credits. It also rejects None, which is what
			// remains when an item has no currency at all.
			if( !IsOneFlagSet(a_CurrencyType) )
			{
				Debug.LogError( "GameData.GetCost(): Must specify only one currency!" );
				return false;
			}

			switch( a_CurrencyType )
			{
				case ECURRENCYTYPE.Coins:
					costs = CoinCosts;
					break;
				case ECURRENCYTYPE.Credits:
					costs = CreditCosts;
					break;
			}
			
			if( costs != null )
			{
				foreach( GameData.CostPerTime currentCost in costs )
				{
					// Both window ends are inclusive, so a price ending at 12:00:00 still applies
					// at exactly 12:00:00.
					bool match = ( currentCost.StartUTC <= a_DateTime && 
									a_DateTime <= currentCost.EndUTC );
					
					if( match )
					{
						// A cost of 0 is valid for credits, a cost of -1 might be valid for friendpoints
						// but a cost of 0 for coins is invalid
						if( currentCost.Cost <= 0 && a_CurrencyType == ECURRENCYTYPE.Coins )
						{
							Debug.LogError( string.Format( "GameData.ShopItem.GetCost(): A cost <= 0 for the item {0} is invalid for Coins currency", m_ItemID) );
							return false;
						}
						
						a_Cost = currentCost.Cost;
						a_Discount = currentCost.DiscountText;
						return true;	
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Fails when either date has no price. Otherwise it is true when the new date's price is
		/// at most the old one. Example: 100 then 80 is true, and 80 then 100 is false.
		/// </summary>
		public bool IsNewTimeEqualOrCheaper( DateTime a_OldDateTime, DateTime a_NewDateTime, ECURRENCYTYPE a_Currency )
		{
			int oldDateCost;
			int newDateCost;
			if( !GetCost( a_OldDateTime, a_Currency, out oldDateCost ) || !GetCost( a_NewDateTime, a_Currency, out newDateCost ) )
			{
				// If either of the cost were missing (i.e. -1) return false
				return false;
			}
			
			return (newDateCost <= oldDateCost);
		}
		
		private bool IsOneFlagSet( ECURRENCYTYPE a_Currency )
		{
			if (a_Currency == ECURRENCYTYPE.None)
			{
				// no flags are set
				return false;
			}
			
			// Clearing the lowest set bit leaves zero only when exactly one bit was set. Example:
			// Credits is 2, and 2 & 1 = 0, so the result is true. Coins | Credits is 3, and 3 & 2
			// = 2, so the result is false.
			return (a_Currency & (a_Currency-1)) == 0;
		}
		
		/// <summary>
		/// Each value is a single bit, so CurrencyType can hold both currencies at once.
		/// </summary>
		[Flags]
		public enum ECURRENCYTYPE
		{
			None = 0,
			Coins = 1,
			Credits = 1<<1
		}

		/// <summary>
		/// ProcessShopItem sets this from the ID prefix. gacha, energy, hc and credits map to
		/// GACHA, ENERGY, COINS and CREDITS, a comma-separated list maps to PACK, and an
		/// unrecognised prefix maps to UNKNOWN.
		/// </summary>
		public enum ESHOPITEMTYPE
		{
			UNKNOWN = 0,
			GACHA = 1,
			ITEM = 2,
			PACK = 3,
			ENERGY = 4,
			COINS = 5,
			CREDITS = 6,
		}
	}
	
	/// <summary>
	/// Plain public properties with no attributes, so the elements are named Coins and Credits.
	/// </summary>
	[XmlTypeAttribute(TypeName = "CoinToCredit")]
	public sealed class CoinToCredit
	{
		public int Coins { get; set; }

		public int Credits { get; set; }
	}
	
	/// <summary>
	/// Used to store the available unit slots/level mapping for a specific rank.
	/// </summary>
	[XmlTypeAttribute(TypeName = "RankUnlocks")]
	public sealed class RankUnlocks
	{
		/// <summary>
		/// GetRankUnlocks expects rows ordered so that rank n sits at index n − 1, and checks this
		/// Rank against the requested one.
		/// </summary>
		[XmlElementAttribute("Rank")]
		public int m_Rank;
		
		[XmlElementAttribute("RankUpExperienceCost")]
		public int m_RankUpExperienceCost;

		/// <summary>
		/// GetPVPXP reads these XP values from the defender's rank row.
		/// </summary>
		[XmlElementAttribute("XPDefeat")]
		public int m_XPDefeat;
		
		[XmlElementAttribute("XPBronze")]
		public int m_XPBronze;
		
		[XmlElementAttribute("XPSilver")]
		public int m_XPSilver;
		
		[XmlElementAttribute("XPGold")]
		public int m_XPGold;
	}

	[XmlTypeAttribute(TypeName = "Challenge")]
	public sealed class ChallengeDefinition
	{
		[XmlElementAttribute("Type")]
		public EChallengeType m_Type;

		[XmlElementAttribute("Goal")]
		public int m_Goal;

		[XmlElementAttribute("Tier")]
		public int m_Tier;

		[XmlElementAttribute("Icon")]
		public string m_Icon;

		[XmlElementAttribute("LocalisedLabel")]
		public string m_LocalisedLabel;

		[XmlElementAttribute("RewardAmount")]
		public int m_RewardAmount;
	}

	/// <summary>
	/// Three challenge lists kept exactly as deserialized; ProcessChallengeTable stores the object
	/// unchanged.
	/// </summary>
	[XmlTypeAttribute(TypeName = "ChallengeTable")]
	public sealed class ChallengeTable
	{
		[XmlArrayAttribute("Daily")]
		public ChallengeDefinition[] m_Daily;
		
		[XmlArrayAttribute("Weekly")]		
		public ChallengeDefinition[] m_Weekly;
		
		[XmlArrayAttribute("AllTime")]
		public ChallengeDefinition[] m_AllTime;
	}

	/// <summary>
	/// Produced by GetUnlockInfoElementsBetweenRanks, where a level of -1 marks unit slots and
	/// districts, which have no level to show.
	/// </summary>
	public sealed class UnlockInfoElement
	{
		public readonly string	m_UnlockTitle;
		public readonly string	m_UnlockLabel;
		public readonly string	m_UnlockIcon;
		public readonly int		m_UnlockLevel;

		public UnlockInfoElement( string a_UnlockTitle, string a_UnlockLabel, string a_UnlockIcon, int a_UnlockLevel )
		{
			m_UnlockTitle = a_UnlockTitle;
			m_UnlockLabel = a_UnlockLabel;
			m_UnlockIcon = a_UnlockIcon;
			m_UnlockLevel = a_UnlockLevel;
		}
	}
	
	/// <summary>
	/// Values of a unit's UnitStatsType in Game.xml (which of attack and defence the unit leans to);
	/// 0 is the even type, which shows the default bonus icons.
	/// </summary>
	public static class UnitStatsTypes
	{
		public const int Capricrorn = 1;
		public const int Pisces = 2;
		public const int Capricrorn_Scorpio = 3;
		public const int Capricrorn_Pisces = 4;
		public const int Scorpio_Capricorn = 5;
		public const int Scorpio_Pisces = 6;
		public const int Pisces_Capricorn = 7;
		public const int Pisces_Scorpio = 8;
	}

	// enums
	public enum EMissionType
	{
		/// <summary>
		/// XmlEnum maps XML text such as BossEvent to the enum member. Any other text fails
		/// deserialization of the file that contains it, which stops LoadGameData.
		/// </summary>
		[XmlEnum("Campaign")]
		CAMPAIGN,
		[XmlEnum("ChapterEnd")]
		CHAPTEREND,
		[XmlEnum("PVP")]
		PVP,
		[XmlEnum("BossEvent")]
		BOSSEVENT,
		[XmlEnum("Tutorial")]
		TUTORIAL,
	}
	
	/// <summary>
	/// Forms the structure lookup key together with the level. Values are fixed explicitly, and the
	/// XML text uses the member names.
	/// </summary>
	public enum EStructureType
	{
		Generator = 1,
		Roadblock = 2,
		Silo = 3,
		UnitSlot = 4,
		Wall = 5,
		Turret = 6,
		Destructible = 7
	}
	
	/// <summary>
	/// Member order fixes the column index into DamageMultipliers, and NUM_TYPES sizes that
	/// dimension, so real types must come before NUM_TYPES.
	/// </summary>
	public enum EShieldingType
	{
		NEUTRAL,
		UNIT_TRACKED,
		UNIT_WHEELED,
		UNIT_HOVERING,
		NUM_TYPES
	}

	/// <summary>
	/// Member order fixes the row index into DamageMultipliers, and NUM_TYPES sizes that dimension;
	/// the RockPaperScissor rows must follow this order.
	/// </summary>
	public enum EAttackType
	{
		NEUTRAL,
		TRACKED_ABILITY,
		WHEELED_ABILITY,
		HOVERING_ABILITY,
		NUM_TYPES
	}

	/// <summary>
	/// Challenge XML uses these member names as the Type text.
	/// </summary>
	public enum EChallengeType
	{
		WinXBattles,
		WinXCampaigns,
		WinXRaids,
		WinXComboRaids,
		WinXEvent,
		WinStageX,
		GoldXRaids,
		DestroyXVehicles,
		DestroyXMinions,
		StealXCredits,
		CollectXCredits,
		SpendXCredits,
		SpendGold,
		BuyItemInShop,
		ObtainXRare,
		ObtainXEpic,
		ObtainXLegendary,
		CollectDaily,
		UnlockDistrictX,
		UpgradeXStructure,
		FuseXUnits,
		EvolveXUnits,
		EvolveMaxCommon,
		EvolveMaxRare,
		EvolveMaxEpic,
		SignUp,
		UsedAlly,
		GetXAlly,
		ReachRankX,
		GiveXGift,
		GoldChapter1,
		GoldChapter2,
		GoldChapter3,
		GoldChapter4,
		GoldChapter5,
		GoldChapter6,
		GoldAllChapters,
		WinXDefense,
		GetXMedals,
		SetXLev5Units,
		SetXLev10Units,
		SetXLev15Units,
		SetXLev20Units,
		SetXLev25Units,
		SetXLev30Units,
		SetXLev35Units,
		SetXLev40Units,
	}

	/// <summary>
	/// Unit IDs that GetRandomUnitDef draws from; each must exist in m_UnitDefinitionMap, or the
	/// lookup throws KeyNotFoundException.
	/// </summary>
	public static readonly int[] localGachaRandomUnitID = new int[] { 0, 1, 2, 400, 401, 402, 800, 801, 802 };

	#region GameData consts

	/// <summary>
	/// Name of the asset container that holds every data file; the names below are asset names
	/// inside it, loaded in the order listed in LoadGameData.
	/// </summary>
	public static string m_GameDataContainerName = "TextAssetContainer";
	private static string m_UnitListFileLocation = "Game";
	private static string m_MissionsFileLocation = "Missions";
	private static string m_RankUnlocksFileLocation = "RankUnlocks";
	private static string m_DistrictsFileLocation = "Districts";
	private static string m_StructuresFileLocation = "Structures";
	private static string m_DestructiblePresetsFileLocation = "DestructiblePresets";
	private static string m_ShopFileLocation = "Shop";
	private static string m_BannersFileLocation = "Banners";
	private static string m_BossFileLocation = "Boss";
	private static string m_ChallengeTableFileLocation = "Challenges";
	private static string m_SpecialEventsFileLocation = "SpecialEvents";

	public static readonly EChallengeType[]			ChallengeTypesThatCanBeCompletedOffline = new EChallengeType[] { EChallengeType.GetXMedals, EChallengeType.WinXDefense };

	/// <summary>
	/// Gives the unit level each SetXLevNUnits challenge requires. Other challenge types have no
	/// entry, and indexing with one throws KeyNotFoundException.
	/// </summary>
	public static readonly Dictionary<EChallengeType, int> MinimumUnitLevelPerChallengeType = new Dictionary<EChallengeType, int>()
	{
		{ EChallengeType.SetXLev5Units,  5 },
		{ EChallengeType.SetXLev10Units, 10 },
		{ EChallengeType.SetXLev15Units, 15 },
		{ EChallengeType.SetXLev20Units, 20 },
		{ EChallengeType.SetXLev25Units, 25 },
		{ EChallengeType.SetXLev30Units, 30 },
		{ EChallengeType.SetXLev35Units, 35 },
		{ EChallengeType.SetXLev40Units, 40 },
	};

	#endregion

	#region data loaded from the xml

	/// <summary>
	/// Every property in this region is null until LoadGameData has processed its file, and
	/// ResetState sets most of them back to null.
	/// </summary>
	public static StructureDefinition[]		StructureDefinitions { get; private set; }
	
	public static UnitClass[]				Classes { get; private set; }
	public static UnitDefinition[]			UnitDefinitions { get; private set; }

	/// <summary>
	/// This contains a list of units that are always available
	/// </summary>
	public static InitialUnitDefinition[]	InitialUnitDefinitions { get; private set; }

	/// <summary>
	/// This is used when setting up a new user
	/// </summary>
	public static PlayerDataXML				InitialPlayerData { get; private set; }

	/// <summary>
	/// The unit type that we require for triggering the tutorial in PVP
	/// </summary>
	public static int						PVPTutorialRewardUnitType{ get; private set; }

	public static AbilityDefinition[]		AbilityDefinitions { get; private set; }
	public static BonusDefinition[]			BonusDefinitions { get; private set; }

	/// <summary>
	/// A list rather than an array: ProcessLoadMissions keeps only missions whose route exists, in
	/// file order.
	/// </summary>
	public static List<MissionDefinition>	MissionDescriptions { get; private set; }
	public static MissionType[]				MissionTypes  { get; private set; }
	public static Chapter[]					Chapters  { get; private set; }
	public static Route[]					Routes  { get; private set; }

	public static GameValueList				GameValues { get; private set; }
	public static NotificationValueList		NotificationValues { get; private set;}
	public static OptionsScreenURLList		OptionsScreenURLs { get; private set;}
	public static int[]						MaxLevelForRarity { get; private set; }
	/// <summary>
	/// Indexed by rank − 1 and private, so reads go through GetRankUnlocks and GetMaximumRank.
	/// </summary>
	private static RankUnlocks[]			UnlocksForRank { get; set; }

	public static ShopItem[]				ShopItems { get; private set; }
	public static CoinToCredit[]			CoinsToCredits { get; private set; }

	private static BossEvent[]				BossEvents { get; set; }
	private static BannerDefinition[]		BannerDefinitions { get; set; }
	private static Faction[] 				Factions { get; set; }
	
	public static List<CreditsDefinition>	CreditsBlocks { get; private set; }
	/// <summary>
	/// Index is the unit level; ProcessUnitList decides how levels without a row are filled.
	/// </summary>
	private static int[] 					CreditsRewardsPerLevel { get; set; }

	/// <summary>
	/// Game world related
	/// </summary>
	/// 
	public static DistrictMetaData[]			DistrictsMetaData { get; private set; }
	
	public static List<DestructiblePreset>		DestructiblePresets { get; private set; }
	
	public static StructureLevel[] 				StructureLevels { get; private set; }
	public static GameData.ModelSwapPoint[] 	ModelSwapPoints { get; private set; }

	public static ChallengeTable Challenges { get; private set; }

	public static SpecialEvent[] SpecialEvents { get; private set; }

	/// <summary>
	/// Rows are attack types and columns are shielding types, each dimension sized by its enum's
	/// NUM_TYPES.
	/// </summary>
	private static float[,]					DamageMultipliers;
	private static MedalTresholdData[]		MedalTresholds;
	#endregion
	
	#region data live time

	/// <summary>
	/// Set only after every file in LoadGameData has loaded. A failed file leaves it false, so a
	/// later call starts over from the first file.
	/// </summary>
	private static bool m_Loaded = false;
	public static bool Loaded
	{
		get { return m_Loaded; }
	}

	/// <summary>
	/// Keyed by unit ID; duplicate IDs in Game.xml make ProcessUnitList throw.
	/// </summary>
	private static Dictionary<int, UnitDefinition>									m_UnitDefinitionMap;
	/// <summary>
	/// Keyed by (structure type, level), using KeyValuePair's default equality, which compares both
	/// parts.
	/// </summary>
	private static Dictionary<KeyValuePair<EStructureType, int>, StructureDefinition>	m_StructureDefinitionMap;
	private static Dictionary<int,Route>			m_RouteMap;

	/// <summary>
	/// Maps a table Base to its Calc values in level order, for
	/// ProgressionCurve.CalcExponentialPart.
	/// </summary>
	private static Dictionary<int, int[]> m_ProgressionMap  = null; //<--- This is a crucial optimization for our progression curve evaluation

	/// <summary>
	/// Fixed at false, so the shop dump in ProcessShopData does not run.
	/// </summary>
	private static readonly bool m_VerboseShopData = false;

	/// <summary>
	/// The current game version as dictated by the server, to handle corruption.
	/// </summary>
	public static int GameVersion
	{
		// Read from ServerAPI on every access rather than stored here.
		get { return ServerAPI.Get().Version; }
	}
	#endregion
	
	#region public data accessors

	/// <summary>
	/// Collects everything unlocked by moving from a_OldRank to a_NewRank: ranks strictly above the
	/// old rank and up to the new one. Example: old 3 and new 5 include ranks 4 and 5 but not 3.
	/// Structures come first, in file order, followed by districts.
	/// </summary>
	public static List<UnlockInfoElement> GetUnlockInfoElementsBetweenRanks(int a_OldRank, int a_NewRank)
	{
		List<UnlockInfoElement> result = new List<UnlockInfoElement>();
		
		// Buildings & Slots
		foreach (StructureDefinition structureDef in StructureDefinitions)
		{
			int rank = structureDef.m_UnlockRank;
			if ( rank > a_OldRank && rank <= a_NewRank)
			{
				// unit slots are not upgradeable so always show -1
				int level = structureDef.m_StructureType == EStructureType.UnitSlot ? -1 : structureDef.m_Level;
				result.Add(new UnlockInfoElement(string.Empty, structureDef.m_UnlockLabel, structureDef.m_Icon, level));
			}
		}
		
		// Districts
		foreach (DistrictMetaData districtInfo in DistrictsMetaData)
		{
			int rank = districtInfo.m_UnlockRank;
			if ( rank > a_OldRank && rank <= a_NewRank)
			{
				int level = -1; // districts are not upgradeable
				result.Add(new UnlockInfoElement(districtInfo.m_UnlockTitle, districtInfo.m_UnlockLabel,
				                                 districtInfo.m_UnlockIcon, level));
			}
		}

		return result;
	}
	/// <summary>
	/// Picks the mission's defeat XP or its XP for the earned medal, then scales it by the event's
	/// campaign XP override when an event is passed. A victory with any medal other than Bronze,
	/// Silver or Gold gives 0.
	/// </summary>
	public static int GetCampaignXP(MissionDefinition a_MissionDefinition, bool a_Victory, SpecialEvent a_SpecialEvent, EMedalType a_Medal)
	{
		int result = 0;
		if (!a_Victory)
		{
			result = a_MissionDefinition.XPDefeat;
		}
		else
		{
			switch( a_Medal )
			{
				case EMedalType.Bronze:
					result = a_MissionDefinition.XPBronze;
					break;
				case EMedalType.Silver:
					result = a_MissionDefinition.XPSilver;
					break;
				case EMedalType.Gold:
					result = a_MissionDefinition.XPGold;
					break;
				default:
					result = 0;
					break;
			}
		}
			
		if (a_SpecialEvent != null)
		{
			result = OverridePercentage(result, a_SpecialEvent.m_XPMission);
		}
		
		return result;
	}
	
	/// <summary>
	/// Works like GetCampaignXP, but the XP comes from the defender's rank row instead of the
	/// mission, and the PVP override is used.
	/// </summary>
	public static int GetPVPXP(int a_DefenderRank, bool a_Victory, SpecialEvent a_SpecialEvent, EMedalType a_Medal)
	{
		RankUnlocks defenderRankUnlocks;
		int result = 0;
		
		GetRankUnlocks(a_DefenderRank, out defenderRankUnlocks);
		if (!a_Victory)
		{
			result = defenderRankUnlocks.m_XPDefeat;
		}
		else
		{
			switch( a_Medal )
			{
				case EMedalType.Bronze:
					result = defenderRankUnlocks.m_XPBronze;
					break;
				case EMedalType.Silver:
					result = defenderRankUnlocks.m_XPSilver;
					break;
				case EMedalType.Gold:
					result = defenderRankUnlocks.m_XPGold;
					break;
				default:
					result = 0;
					break;
			}
		}
		
		if (a_SpecialEvent != null)
		{
			result = OverridePercentage(result, a_SpecialEvent.m_XPPVP);
		}
		
		return result;
	}
	
	/// <summary>
	/// Boss events have no medals, so only victory or defeat decides the XP before the event
	/// override.
	/// </summary>
	public static int GetEventXP(BossEventStage a_BossEventStage, bool a_Victory, SpecialEvent a_SpecialEvent)
	{
		int result = a_Victory ? a_BossEventStage.m_XPVictory : a_BossEventStage.m_XPDefeat;
		if (a_SpecialEvent != null)
		{
			result = OverridePercentage(result, a_SpecialEvent.m_XPEvent);
		}
		
		return result;
	}
	
	/// <summary>
	/// Leaves both thresholds at 0 when no row matches; otherwise the first matching row wins.
	/// </summary>
	public static void GetMedalTreshold(EMissionType a_MissionType, out int a_SilverMedalTreshold, out int a_GoldMedalTreshold)
	{
		a_SilverMedalTreshold = 0;
		a_GoldMedalTreshold = 0;

		foreach (MedalTresholdData td in MedalTresholds)
		{
			if (td.m_MissionType == a_MissionType)
			{
				a_SilverMedalTreshold = td.m_SilverMedalTreshold;
				a_GoldMedalTreshold = td.m_GoldMedalTreshold;
				return;
			}
		}
	}
		
	/// <summary>
	/// A plain two-dimensional lookup filled by ProcessUnitList; an enum value outside 0 to
	/// NUM_TYPES − 1 throws IndexOutOfRangeException.
	/// </summary>
	public static float GetDamageMultiplier(EAttackType a_AttackType, EShieldingType a_ShieldingType)
	{
		return DamageMultipliers[ (int)a_AttackType, (int)a_ShieldingType ];
	}

	/// <summary>
	/// Levels with no row in the file read as 0; a level above the highest listed level throws
	/// IndexOutOfRangeException.
	/// </summary>
	public static int GetCreditsRewardForUnitLevel( int a_Level )
	{
		return CreditsRewardsPerLevel[a_Level];
	}

	/// <summary>
	/// Returns the first preset whose preset and district IDs both match, or null.
	/// </summary>
	public static GameData.DestructiblePreset FindDestructiblePreset(int a_PresetID, int a_District)
	{
		return DestructiblePresets.Find(preset => (preset.PresetID == a_PresetID && preset.DistrictID == a_District));
	}

	/// <summary>
	/// Returns preset IDs in file order. An ID can repeat when its rows were split by rows of
	/// another preset, because ProcessDestructiblePlacementDataList starts a new preset whenever
	/// the ID pair changes.
	/// </summary>
	public static List<int> GetPossibleDestructiblePresetIDsForDistrict(int a_DistrictID)
	{
		List<int> presetsInDistrict = new List<int>();
		foreach(GameData.DestructiblePreset preset in DestructiblePresets)
		{
			if(preset.DistrictID == a_DistrictID)
			{
				presetsInDistrict.Add(preset.PresetID);
			}
		}

		return presetsInDistrict;
	}

	/// <summary>
	/// Null when no faction has the ID.
	/// </summary>
	public static Faction GetFactionForID(int a_FactionID)
	{
		return Array.Find(Factions,  f=>f.m_FactionID == a_FactionID );
	}

	/// <summary>
	/// Needs ProcessUnitList to have built the map; before that the map is null and this throws.
	/// </summary>
	public static bool FindUnitDefinitionForUnitID( int a_UnitID, out UnitDefinition a_UnitDefinition )
	{
		return m_UnitDefinitionMap.TryGetValue( a_UnitID, out a_UnitDefinition );
	}

	public static bool FindStructureDefinition(EStructureType a_StructureType, int a_Level, out StructureDefinition a_StructureDefinition)
	{
		return m_StructureDefinitionMap.TryGetValue(new KeyValuePair<EStructureType, int>(a_StructureType, a_Level), out a_StructureDefinition);
	}

	/// <summary>
	/// Behaves exactly like FindStructureDefinition.
	/// </summary>
	public static bool FindValidStructureDefinition(EStructureType a_StructureType, int a_Level, out StructureDefinition a_StructureDefinition)
	{
		return FindStructureDefinition(a_StructureType, a_Level, out a_StructureDefinition);
	}
	
	/// <summary>
	/// Looks up the definition one level above the existing structure and returns its cost in the
	/// given district. The next level must exist in the Structures data; otherwise structureDef is
	/// null and the cost call throws.
	/// </summary>
	public static int GetCostForUpgrade( int a_DistrictID, StructurePlacement a_ExistingStructure )
	{
		StructureDefinition structureDef;
		int newLevel = a_ExistingStructure.Level + 1;
		bool success = FindStructureDefinition(a_ExistingStructure.StructureType, newLevel, out structureDef);
		
		return structureDef.GetCostForDistrict( a_DistrictID );
	}
	
	/// <summary>
	/// Check how many unit slots we are allowed to build due to the ranking restrictions
	/// Could check from available unit slots definition as well, but this is safer and easier.
	/// </summary>
	/// <returns>The unit slot area.</returns>
	public static int GetMaxUnitSlotsPerDistrict()
	{
		// Relies on a level 1 UnitSlot entry in the Structures data, whose MaxInstances is the
		// per-district cap.
		StructureDefinition structureDef;
		FindValidStructureDefinition(EStructureType.UnitSlot, 1, out structureDef);
		return structureDef.m_MaxAllowedPerDistrict;
	}

	/// <summary>
	/// Example: MaxPlayerUnits 20, 3 unit slots per district and 4 districts give 20 + 3 × 4 = 32.
	/// </summary>
	public static int TotalNumPlayerUnitSlots
	{
		get { return GameValues.MaxPlayerUnits + GetMaxUnitSlotsPerDistrict () * GameValues.NumDistricts; }
	}

	/// <summary>
	/// Draws an index with UnityEngine.Random.Range and returns that unit's definition from the
	/// map.
	/// </summary>
	public static UnitDefinition GetRandomUnitDef()
	{
		int id = localGachaRandomUnitID[UnityEngine.Random.Range(0, localGachaRandomUnitID.Length - 1)];
		return m_UnitDefinitionMap[id];
	}

	public static int GetRandomUnitID()
	{
		return GetRandomUnitDef().m_UnitID;
	}

	/// <summary>
	/// Keeps banners of the given kind whose window includes the date, with both ends inclusive, in
	/// file order; returns an empty array when none match.
	/// </summary>
	public static BannerDefinition[] GetBannerDefinitions(string a_AdKind, DateTime a_DateTime)
	{
		return Array.FindAll(BannerDefinitions, 
		                     def=> def.m_AdKind == a_AdKind && 
		                     def.StartUTC <= a_DateTime && a_DateTime <=def.EndUTC);
	}
	
	/// <summary>
	/// Logs an error on a miss, so ProcessLoadMissions writes two log lines for each mission it
	/// drops.
	/// </summary>
	public static bool FindRouteForRouteID(int a_RouteID, out Route a_Route)
	{
		if (!m_RouteMap.TryGetValue(a_RouteID, out a_Route))
		{
			Debug.LogError("Invalid route ID! " + a_RouteID);
			a_Route = null;
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// A linear search of the filtered mission list; missions removed for an unknown route are not
	/// found.
	/// </summary>
	public static bool FindMissionForID(int a_MissionID, out MissionDefinition a_Mission)
	{
		a_Mission = MissionDescriptions.Find(a => a.MissionID == a_MissionID);
		if (a_Mission == null)
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Finds chapters by position. While walking the mission list in order, each CHAPTEREND mission
	/// moves to the next chapter only after it has been checked, so a chapter-end mission belongs
	/// to the chapter it closes. Example: for missions [campaign, campaign, chapter end, campaign],
	/// the fourth mission is in Chapters[1].
	/// </summary>
	public static Chapter GetChapterForMission(MissionDefinition a_Mission)
	{
		EMissionType type = a_Mission.MissionType;
		
		if (type != (EMissionType.CAMPAIGN) && type != (EMissionType.CHAPTEREND))
		{
			Debug.LogError("GetChapterForMission::Attempted to get the chapter for a non-campaign mission");
			return null;
		}
		
		int numMissions = MissionDescriptions.Count;
		int chapterIdx = 0;
		MissionDefinition currMissionDef;
		for (int missionIdx = 0; missionIdx < numMissions; ++missionIdx)
		{
			currMissionDef = MissionDescriptions[missionIdx];
			
			// A reference comparison, so a_Mission must be the very object held in
			// MissionDescriptions, such as one returned by FindMissionForID.
			if (a_Mission == currMissionDef)
			{
				if (chapterIdx >= Chapters.Length)
				{
					Debug.LogError("GetChapterForMission::Not enough chapters defined for mission :(");
					return null;
				}
				
				return Chapters[chapterIdx];
			}
			
			if (currMissionDef.MissionType == EMissionType.CHAPTEREND)
			{
				++chapterIdx;
			}
		}
		
		Debug.LogError("GetChapterForMission::Unable to find mission in mission list");
		return null;
	}
	
	/// <summary>
	/// Find the scene using the given route ID.
	/// </summary>
	/// <returns>True if the scene was found. False if failed and an error is shown.</returns>
	/// <param name="a_RouteID">The route ID to use.</param>
	/// <param name="a_SceneName">Scene name as defined in the build settings.</param>
	public static bool GetSceneNameForRouteID(int a_RouteID, out string a_SceneName)
	{
		// load last route
		if (Routes != null)
		{
			// Searches the raw Routes array rather than m_RouteMap. Each failure case logs its own
			// error and then falls through to the null result at the end.
			Route route = Array.Find<Route>(Routes, r => r.m_RouteID == a_RouteID);
			
			if (route != null)
			{
				if (!string.IsNullOrEmpty(route.m_SceneName))
				{
					a_SceneName = route.m_SceneName;
					return true;
				}
				else // scene name not specified
				{
					Debug.LogError("Invalid sceneName for route with ID " + a_RouteID);
				}
			}
			else // route not found
			{
				Debug.LogError ("Route with ID " + a_RouteID + " not found!");
			}
		}
		else // routes not loaded
		{
			Debug.LogError ("No routes!");
		}
		
		a_SceneName = null;
		return false;
	}

	/// <summary>
	/// Returns the first event in file order whose window contains the date, both ends inclusive;
	/// null when no event covers it.
	/// </summary>
	public static BossEvent GetActiveBossEvent(DateTime a_DateTime)
	{
		foreach (BossEvent bossEvent in BossEvents)
		{
			if (bossEvent.m_StartUTC <= a_DateTime &&
				a_DateTime <= bossEvent.m_EndUTC)
			{
				return bossEvent;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns the first next boss event that starts after the given DateTime
	/// </summary>
	/// <returns>The next boss event.</returns>
	/// <param name="a_DateTime">compare start dates agains this one</param>
	public static BossEvent GetNextBossEvent(DateTime a_DateTime)
	{
		// Returns the event with the earliest start strictly after the date. When start times are
		// equal, the event listed first is kept, because the comparison is strict.
		BossEvent nextBossEvent = null;
		
		// find the next event node
		foreach (BossEvent bossEvent in BossEvents)
		{
			if (bossEvent.m_StartUTC > a_DateTime)
			{
				if (nextBossEvent == null || bossEvent.m_StartUTC < nextBossEvent.m_StartUTC)
				{
					nextBossEvent = bossEvent;
				}
			}
		}
		
		return nextBossEvent;
	}
	
	/// <summary>
	/// Stages reset every StageResetSeconds, counted from the event start. Example: with a reset of
	/// 3600 and 5000 s after the start, 5000 % 3600 = 1400, so the last reset was at 3600 and the
	/// next is at 7200, leaving 2200 s. A StageResetSeconds of 0 makes the modulo throw
	/// DivideByZeroException.
	/// </summary>
	public static TimeSpan GetTimeLeftUntilReset(DateTime a_NowUTC, BossEvent a_BossEvent)
	{
		long totalSeconds = (long)(a_NowUTC - a_BossEvent.m_StartUTC).TotalSeconds;
		// C# % keeps the sign of the dividend. So 10 s before the start, with a reset of 3600, -10
		// % 3600 is -10, the last reset counts as 0 and the result is 3610 s.
		long eventElapsed = totalSeconds - (totalSeconds % a_BossEvent.m_StageResetSeconds);
		long nextReset = eventElapsed + a_BossEvent.m_StageResetSeconds;
		
		return TimeSpan.FromSeconds(nextReset - totalSeconds);
	}

	#endregion

	#region data loading methods

	/// <summary>
	/// Runs ProcessShopItem on every item and keeps only the items it accepts, so an item with a
	/// bad ID or no costs is dropped with a logged error instead of failing the load. A null list
	/// yields an empty array.
	/// </summary>
	private static ShopItem[] ProcessShopData(ShopItem[] a_ShopItems)
	{
		if (a_ShopItems == null)
		{
			Debug.LogError("Shopitem list was null!");
			return new ShopItem[0];
		}

		List<ShopItem> shopItems = new List<ShopItem>(a_ShopItems.Length);
		foreach(ShopItem item in a_ShopItems)
		{
			if (ProcessShopItem(item))
			{
				shopItems.Add(item);
			}
		}

		// Lists the kept items and their pack contents, but only when m_VerboseShopData is set.
		if (m_VerboseShopData)
		{
			// dump shop data
			foreach(ShopItem item in shopItems)
			{
				Debug.Log(string.Format("ShopItem. ID: {0}, Currency: {1}, Type: {2}", item.m_ItemID, item.CurrencyType.ToString(), item.m_ShopItemType.ToString()));
				if (item.m_ContainedItems != null)
				{
					foreach(ShopItem child in item.m_ContainedItems)
					{
						Debug.Log(string.Format("        Child ShopItem. ID: {0}, Currency: {1}, Type: {2}", child.m_ItemID, child.CurrencyType.ToString(), child.m_ShopItemType.ToString()));
					}
				}
			}
		}

		return shopItems.ToArray();
	}

	/// <summary>
	/// Derives type, amount and pack contents from the item ID, then attaches the item's coin and
	/// credit price lists from Costs. Returns false when the item cannot be used.
	/// </summary>
	private static bool ProcessShopItem(ShopItem a_ShopItem)
	{
		// item ID is predefined and can not be changed outside of code
		string itemID = a_ShopItem.m_ItemID;

		bool success = true;
		
		if (!string.IsNullOrEmpty(itemID))
		{
			// More than one non-empty comma-separated part makes a PACK. Each part becomes a new
			// child ShopItem processed by this same method, including its own cost lookup.
			// Example: "gacha_1,energy_5" gives two children, of types GACHA and ENERGY.
			string[] items = itemID.Split( new char[]{(','), }, StringSplitOptions.RemoveEmptyEntries );
			if (items != null && items.Length > 1)
			{
				List<ShopItem> containedItems = new List<ShopItem>(items.Length);
				a_ShopItem.m_ShopItemType = ShopItem.ESHOPITEMTYPE.PACK;
				foreach (string item in items)
				{
					ShopItem containedItem = new ShopItem();
					containedItem.m_ItemID = item;
					if (ProcessShopItem(containedItem))
					{
						containedItems.Add(containedItem);
					}
				}

				// A pack needs at least two children that processed successfully. Invalid children
				// are skipped, so "gacha_1,foo_2" ends up with one child and fails.
				if (containedItems.Count > 1)
				{
					a_ShopItem.m_ContainedItems = containedItems.ToArray();
				}
				else
				{
					Debug.LogError ("Shop item of type PACK had 1 or less containing items!");
					success = false;
				}
			}
			else
			{
				// parse item id
				String[] itemVars = itemID.Split (new char[]{('_'),}, 3);
				
				// The ID is split on underscores into at most 3 parts: the first is the type and
				// the last is the amount. Example: "energy_full_10" gives type energy and amount
				// 10, while "gacha_x_y_3" gives the parts gacha, x and y_3, and "y_3" does not
				// parse as an amount.
				if (itemVars.Length < 2)
				{
					Debug.LogError("Invalid shop item with ID " + itemID);
					success = false;
				}
				else
				{
					string type = itemVars[0];
					int numberOfEntries = itemVars.Length;
					
					
					// A bad amount fails the item, but the type switch below still runs and sets
					// the type.
					if (!int.TryParse(itemVars[numberOfEntries - 1], out a_ShopItem.m_Amount))
					{
						Debug.LogError("Unable to parse item amount: " + itemVars[numberOfEntries - 1]);
						success = false;
					}
					
					// Type prefixes are case-sensitive, and hc marks coin items.
					switch (type)
					{
					case "gacha":
						a_ShopItem.m_ShopItemType = ShopItem.ESHOPITEMTYPE.GACHA;
						break;
					case "energy":
						a_ShopItem.m_ShopItemType = ShopItem.ESHOPITEMTYPE.ENERGY;
						break;
					case "hc":
						a_ShopItem.m_ShopItemType = ShopItem.ESHOPITEMTYPE.COINS;
						break;
					case "credits":
						a_ShopItem.m_ShopItemType = ShopItem.ESHOPITEMTYPE.CREDITS;
						break;
					default:
						success = false;
						a_ShopItem.m_ShopItemType = ShopItem.ESHOPITEMTYPE.UNKNOWN;
						Debug.LogError("Invalid item ID! '" + itemID + "'");
						break;
					}
				}
			}

			// costs for coins are specified by platform
			if( success && a_ShopItem.m_ShopItemType != ShopItem.ESHOPITEMTYPE.COINS )
			{
				// Also runs for packs, using the full comma-separated ID as the key, after the
				// children have looked up their own costs. Init's result replaces success, so an
				// item with neither coin nor credit costs fails here.
				List<CostPerTime> coinCosts = null;			
				List<CostPerTime> creditCosts = null;

				Costs.GetCoinCosts(itemID, out coinCosts);
				Costs.GetCreditCosts(itemID, out creditCosts);

				success = a_ShopItem.Init(coinCosts, creditCosts);
			}
		}
		else
		{
			Debug.LogError("Encountered shop item with invalid ID!");
		}

		return success;
	}

	#endregion

	#region asset loading

	/// <summary>
	/// A coroutine that loads eleven data files in a fixed order, deserializing and processing each
	/// one before the next is requested. If a file fails to deserialize, it raises a_Finished and
	/// stops without setting m_Loaded, keeping whatever earlier files already stored. When data is
	/// already loaded, it goes straight to the callback.
	/// </summary>
	public static IEnumerator LoadGameData( Action a_Finished )
	{
		if(!m_Loaded)
		{
			var assetManager = AssetManager.GetInstance();
			LoadLevelUtil.EGamePhase keepAssetsForGamePhase = LoadLevelUtil.EGamePhase.All;

			AssetManager.AssetLoader<TextAsset> loader;

			//we need to resolve the dependencies first, as the `difficulties' reported in the Game.xml depend on the number of districts
			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_DistrictsFileLocation, out loader, keepAssetsForGamePhase );
			// loader.Result is read only after the yielded load has been waited on.
			DistrictMetaDataList districtMetaData = LoadDeserializedXML<DistrictMetaDataList>(loader.Result);
			if (districtMetaData == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			ProcessDistrictMetaDataList(districtMetaData);

			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_DestructiblePresetsFileLocation, out loader, keepAssetsForGamePhase );
			DestructiblePlacementDataList destructiblePlacementDataList = LoadDeserializedXML<DestructiblePlacementDataList>(loader.Result);
			if (destructiblePlacementDataList == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			ProcessDestructiblePlacementDataList(destructiblePlacementDataList);

			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_StructuresFileLocation, out loader, keepAssetsForGamePhase );
			StructureListData structureData = LoadDeserializedXML<StructureListData>(loader.Result);
			if (structureData == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			ProcessStructureList(structureData);

			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_RankUnlocksFileLocation, out loader, keepAssetsForGamePhase );
			RankUnlocksData rankUnlocksData = LoadDeserializedXML<RankUnlocksData>(loader.Result);
			if (rankUnlocksData == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			ProcessRankUnlocks(rankUnlocksData);

			// Game.xml must come before Missions and Boss: it fills m_RouteMap, which is used to
			// filter missions, and the Classes and AbilityDefinitions that LoadBosses binds to
			// boss units.
			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_UnitListFileLocation, out loader, keepAssetsForGamePhase );
			UnitListData unitListData = LoadDeserializedXML<UnitListData>(loader.Result);
			if (unitListData == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			ProcessUnitList(unitListData);

			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_MissionsFileLocation, out loader, keepAssetsForGamePhase );
			MissionListData missionData = LoadDeserializedXML<MissionListData>(loader.Result);
			if (missionData == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			ProcessLoadMissions(missionData);

			// LoadShop registers the cost tables with Costs before processing shop items, which
			// read those tables back.
			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_ShopFileLocation, out loader, keepAssetsForGamePhase );
			ShopListData shopData = LoadDeserializedXML<ShopListData>(loader.Result);
			if (shopData == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			LoadShop(shopData);

			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_BossFileLocation, out loader, keepAssetsForGamePhase );
			BossListData bossData = LoadDeserializedXML<BossListData>(loader.Result);
			if (bossData == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			LoadBosses(bossData);

			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_BannersFileLocation, out loader, keepAssetsForGamePhase );
			BannersListData bannersData = LoadDeserializedXML<BannersListData>(loader.Result);
			if (bannersData == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			ProcessBanners(bannersData);
			
			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_ChallengeTableFileLocation, out loader, keepAssetsForGamePhase );
			ChallengeTable challengeTable = LoadDeserializedXML<ChallengeTable>(loader.Result);
			if (challengeTable == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			ProcessChallengeTable(challengeTable);


			yield return assetManager.LoadContainedAsset( m_GameDataContainerName, m_SpecialEventsFileLocation, out loader, keepAssetsForGamePhase );
			SpecialEventsList specialEventsList = LoadDeserializedXML<SpecialEventsList>(loader.Result);
			if (specialEventsList == null)
			{
				RaiseCallback(a_Finished);
				yield break;
			}
			ProcessSpecialEvents(specialEventsList);
			
			// Reached only when every file above has loaded and been processed.
			m_Loaded = true;
		}
		
		if (!m_Loaded)
		{
			Debug.LogError("Error Loading game data");
		}
		
		RaiseCallback(a_Finished);
	}

	/// <summary>
	/// Used for unit testing so that we can have a fresh copy of the game data quickly.
	/// WARNING : CALLING THIS FUNCTION START THE ENTIRE LOADING OF GAME DATA FRESH! CHECK GameData.LoadGameData before calling this! 
	/// WARNING : Needed since these are loaded from xml at each time! Otherwise might be totally unused memory in case someone forgets to call
	/// </summary>
	public static void ResetState()
	{
		// Clears the loaded flag first, so the next LoadGameData call reloads every file and
		// rebuilds the maps.
		m_Loaded = false;
		DamageMultipliers = null;
		StructureDefinitions  = null;
		Classes  = null;
		UnitDefinitions  = null;
		InitialUnitDefinitions  = null;
		InitialPlayerData  = null;
		AbilityDefinitions  = null;
		BonusDefinitions  = null;
		MissionDescriptions  = null;
		MissionTypes  = null;
		Chapters  = null;
		Routes  = null;
		GameValues  = null;
		MaxLevelForRarity  = null;
		ShopItems  = null;
		CoinsToCredits  = null;
		UnlocksForRank  = null;
		BossEvents  = null;
		BannerDefinitions  = null;
		Factions  = null;
		CreditsBlocks  = null;
		CreditsRewardsPerLevel  = null;
		DistrictsMetaData  = null;
		DestructiblePresets  = null;
		StructureLevels  = null;
		m_UnitDefinitionMap  = null;
		m_StructureDefinitionMap  = null;
		m_RouteMap  = null;
		m_ProgressionMap  = null;
	}

	public static MissionType GetMissionType(MissionDefinition a_Definition)
	{
		return GetMissionType(a_Definition.MissionType);
	}

	/// <summary>
	/// Returns the first MissionTypes row with the given type; logs and returns null when none
	/// matches.
	/// </summary>
	public static MissionType GetMissionType(EMissionType a_MissionType)
	{
		MissionType result = Array.Find<MissionType>( MissionTypes, missionType => missionType.m_Type == a_MissionType );
		
		if (result == null)
		{
			Debug.LogError("Unable to find mission type for enum value " + a_MissionType);
		}
		
		return result;
	}
	
	/// <summary>
	/// Ranks are 1-based and must be stored in order: rank n is read from index n − 1, and its Rank
	/// field must equal n. Example: with 50 rows, rank 50 reads index 49, while 0 or 51 log an
	/// error. Every failure returns false with a null result.
	/// </summary>
	public static bool GetRankUnlocks(int a_Rank, out RankUnlocks a_RankUnlocks)
	{
		RankUnlocks rankUnlocks = null;
		a_RankUnlocks = null;
		if (a_Rank <= 0)
		{
			Debug.LogError(string.Format("UnitList.GetRankUnlocks(): rank {0} is invalid!", a_Rank));
			return false;
		}
		if (a_Rank > UnlocksForRank.Length)
		{
			Debug.LogError(string.Format("UnitList.GetRankUnlocks(): rank {0} is out of range. Maximum is {1}", a_Rank, UnlocksForRank.Length));
			return false;
		}
		
		rankUnlocks = UnlocksForRank[a_Rank - 1]; //array shifting as rank index is 1 based
		if( rankUnlocks.m_Rank != a_Rank)
		{
			Debug.LogError(string.Format("UnitList.GetRankUnlocks(): the specified rank {0} doesn't match to the one found {1}", a_Rank, rankUnlocks.m_Rank));
			return false;
		}
		
		a_RankUnlocks = rankUnlocks;
		return true;
	}
	
	/// <summary>
	/// The highest rank equals the row count, because GetRankUnlocks requires rank n at index n −
	/// 1.
	/// </summary>
	public static int GetMaximumRank()
	{
		return UnlocksForRank.Length;
	}

	/// <summary>
	/// Returns an empty string when no row has the level; the first match wins.
	/// </summary>
	public static string GetStructureLevelIcon(int a_StructureLevel)
	{
		string result = string.Empty;
		foreach(StructureLevel sl in StructureLevels)
		{
			if(sl.m_Level == a_StructureLevel)
			{
				result = sl.m_LevelIcon;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Stores the Game.xml data and builds the derived tables: credits rewards by level, the route
	/// map and the progression tables. It also builds the curve map, resolves class, ability and
	/// curve references for every unit, and builds the unit map, the initial player units and the
	/// damage multiplier grid. A duplicate key in any map makes Dictionary.Add throw, which aborts
	/// the load.
	/// </summary>
	private static void ProcessUnitList( UnitListData a_Data )
	{
		Classes = a_Data.m_Classes;
		UnitDefinitions  = a_Data.m_Units;
		InitialUnitDefinitions = a_Data.m_InitialUnits;
		InitialPlayerData = a_Data.m_InitialPlayerData;
		PVPTutorialRewardUnitType = a_Data.m_PVPTutorialRewardUnitType;
		AbilityDefinitions  = a_Data.m_Abilities;
		BonusDefinitions  = a_Data.m_Bonuses;
		Routes = a_Data.m_Routes;
		GameValues = a_Data.m_GameValues;
		NotificationValues = a_Data.m_NotificationValues;
		OptionsScreenURLs = a_Data.m_OptionsScreenURLs;
		MedalTresholds = a_Data.m_MedalTresholds;
		MaxLevelForRarity = a_Data.m_MaxLevelForRarity;
		Factions = a_Data.m_Factions;
		// Copied into a new list, so later changes to CreditsBlocks do not touch the deserialized
		// array.
		CreditsBlocks = new List<CreditsDefinition>(a_Data.m_CreditsBlocks);
		
		// credits per level
		// find the maximum credits level
		int maxLevel = 0;
		// Uses two passes: first it finds the highest level so the array can be sized, then it
		// places each reward at its level. Example: rows for levels 1, 2 and 5 give an array of
		// length 6 in which indexes 0, 3 and 4 stay 0. A negative level throws
		// IndexOutOfRangeException.
		for(int i = 0; i < a_Data.m_CreditsRewardsPerLevel.Length; ++i)
		{
			maxLevel = Mathf.Max(maxLevel, a_Data.m_CreditsRewardsPerLevel[i].m_Level);
		}

		CreditsRewardsPerLevel = new int[maxLevel+1];
		for(int i = 0; i < a_Data.m_CreditsRewardsPerLevel.Length; ++i)
		{	
            CreditsRewardPerLevel credit = a_Data.m_CreditsRewardsPerLevel[i];
			CreditsRewardsPerLevel[credit.m_Level] = credit.m_Reward;
		}
		// store routes in a map for fast seaching
		m_RouteMap = new Dictionary<int, Route>();
		foreach( Route route in Routes )
		{
			m_RouteMap.Add( route.m_RouteID, route );
		}
		
		//Create the progression lookup tables
		m_ProgressionMap = new Dictionary<int, int[]>();
		// Consecutive rows with the same Base form one table, in file order. Example: bases 2, 2,
		// 2, 3, 3 give table 2 with three values and table 3 with two. The rows of one base must
		// be contiguous, because a base that reappears later is added a second time and
		// Dictionary.Add throws.
		int currentBase = a_Data.m_ProgressionTables[0].m_Base;
		List<int> progressionList = new List<int>();
		foreach(GameData.ProgressionTables table in a_Data.m_ProgressionTables)
		{
			if(table.m_Base != currentBase)
			{
				m_ProgressionMap.Add(currentBase, progressionList.ToArray());
				progressionList = new List<int>();
				currentBase = table.m_Base;
			}

			progressionList.Add(table.m_Calc);
		}
		// Stores the last group, for which the loop never sees a change of base.
		m_ProgressionMap.Add(currentBase, progressionList.ToArray());


		//Map the progression curves with their id
		Dictionary<string, GameData.ProgressionCurve> curveMap = new Dictionary<string, GameData.ProgressionCurve>(a_Data.m_ProgressionCurves.Length);
		foreach(GameData.ProgressionCurve curve in a_Data.m_ProgressionCurves)
		{
			// Duplicate curve IDs make Dictionary.Add throw, and a curve without an Id element
			// would be rejected as a null key.
			curveMap.Add(curve.m_CurveId, curve);
		}


		// cache unit definitions and map classes to definitions
		m_UnitDefinitionMap = new Dictionary<int, UnitDefinition>( UnitDefinitions.Length );
		int numClasses = Classes.Length;
		// The class index is the position in the file, written before the units are resolved.
		for( int i = 0; i < numClasses; ++i )
		{
			Classes[i].m_ClassIndex = i;
		}
						
		foreach(  UnitDefinition def in UnitDefinitions )
		{
			// class
			def.m_Class = Array.Find<UnitClass>( Classes, a=>a.m_Name == def.m_ClassName );
			// An unknown class name is logged, but the unit is still added with a null m_Class.
			if (def.m_Class == null)
			{
				Debug.LogError(string.Format("Class Definition {0} not found", def.m_ClassName));
			}

			// Matches the whole Ability text as one name, unlike LoadBosses, which splits boss
			// abilities on commas.
			def.m_AbilityDefinition = Array.Find<AbilityDefinition>(AbilityDefinitions, ability => ability.m_Name == def.m_AbilityName);
			if (def.m_AbilityDefinition == null)
			{
				Debug.LogError(string.Format("Ability definition {0} not found", def.m_AbilityName));
			}
			
			// An unknown curve ID leaves the field null without a log entry. A unit without one of
			// these ID elements gives a null key, which TryGetValue rejects with
			// ArgumentNullException.
			curveMap.TryGetValue(def.m_UPReqId, out def.m_UPReqCurve);
			curveMap.TryGetValue(def.m_UPMatId, out def.m_UPMatCurve);
			curveMap.TryGetValue(def.m_AtkId, out def.m_AtkCurve);
			curveMap.TryGetValue(def.m_DefId, out def.m_DefCurve);
			curveMap.TryGetValue(def.m_CostId, out def.m_CostCurve);
			curveMap.TryGetValue(def.m_SellValueId, out def.m_SellValueCurve);
			
			// cache
			m_UnitDefinitionMap.Add( def.m_UnitID, def );
		}
		
		// make sure we have the player data unit definitions
		// the other direction (i.e. checking definition to player data) is done as we load player..
		PopulateInitialPlayerData();
		
		// flatten multipliers
		DamageMultipliers = new float[(int)EAttackType.NUM_TYPES, (int)EShieldingType.NUM_TYPES];
		// Row i comes from the i-th RockPaperScissor entry, and the AttackType element is not
		// consulted, so the entries must appear in EAttackType order. More than NUM_TYPES entries
		// throw IndexOutOfRangeException.
		for( int i = 0; i < a_Data.m_AttackMultipliers.Length; ++i )
		{
			AttackMultipliers mult = a_Data.m_AttackMultipliers[i];
			
			DamageMultipliers[i, (int)EShieldingType.NEUTRAL ] = mult.m_Neutral;
			DamageMultipliers[i, (int)EShieldingType.UNIT_TRACKED ] = mult.m_UnitTracked;
			DamageMultipliers[i, (int)EShieldingType.UNIT_HOVERING ] = mult.m_UnitHovering;
			DamageMultipliers[i, (int)EShieldingType.UNIT_WHEELED ] = mult.m_UnitWheeled;
		}
	}
	
	/// <summary>
	/// Prepares both cost tables before shop items are processed, because ProcessShopItem fetches
	/// each item's prices back from Costs by item ID.
	/// </summary>
	private static void LoadShop( ShopListData a_Data )
	{
		// Init costs with cost per time fetching
		if( a_Data.m_CreditCosts != null )
			Array.ForEach( a_Data.m_CreditCosts, a=>a.Init() );

		if( a_Data.m_CoinCosts != null )
			Array.ForEach( a_Data.m_CoinCosts, a=>a.Init() );

		Costs.SetCreditCosts( a_Data.m_CreditCosts );
		Costs.SetCoinCosts( a_Data.m_CoinCosts );

		CoinsToCredits = a_Data.m_CoinsToCredits;

		// Do NOT remove
		ShopItems = ProcessShopData( a_Data.m_ShopItems );
	}
	
	private static void ProcessRankUnlocks( RankUnlocksData a_Data )
	{
		UnlocksForRank = a_Data.m_RankUnlocks;
	}
	
	private static void ProcessDistrictMetaDataList( DistrictMetaDataList a_Data )
	{
		DistrictsMetaData = a_Data.m_Districts;
	}

	/// <summary>
	/// Turns flat placement rows into presets. A new preset starts whenever the preset ID or
	/// district ID differs from the previous row, so each preset's rows must be adjacent in the
	/// file. Example: rows (1,1), (1,1), (2,1), (1,1) make three presets, with preset 1 in district
	/// 1 appearing twice.
	/// </summary>
	private static void ProcessDestructiblePlacementDataList( DestructiblePlacementDataList a_Data )
	{
		DestructiblePresets = new List<DestructiblePreset>();

		int currentPresetID = -1;

		int previousPresetID = -1;
		int previousDistrictID = -1;

		DestructiblePreset currentPreset = null;
		int presetID = -1;
		int districtID = -1;

		foreach( DestructiblePlacementData data in a_Data.m_DestructiblePlacements )
		{
			// A failed parse sets the ID to 0 after logging, so the row is grouped as if its ID
			// were 0.
			if(!int.TryParse(data.m_PresetID, out presetID))
			{
				Debug.LogError(string.Format("Invalid destructible preset ID: '{0}'", data.m_PresetID));
			}
			currentPresetID = presetID;
			if(!int.TryParse(data.m_DistrictID, out districtID))
			{
				Debug.LogError(string.Format("Invalid district ID: '{0}' in destructible preset {1}", data.m_PresetID, presetID));
			}

			// set ups a new preset data
			if( presetID != previousPresetID || districtID != previousDistrictID )
			{
				currentPreset = new DestructiblePreset(currentPresetID, districtID);
				DestructiblePresets.Add(currentPreset);
			}
			
			// adds a new placement to the data
			DestructiblePlacement placement = new DestructiblePlacement( data.m_Level, data.m_X, data.m_Y );
			// Null only when the first rows carry preset and district IDs of -1, which equal the
			// initial values and so never start a preset.
			if(currentPreset != null)
			{
				currentPreset.Placements.Add( placement );
			}
			else
			{
				Debug.LogError("No destructible preset defined");
			}
			previousDistrictID = districtID;
			previousPresetID = presetID;
		}
	}

	/// <summary>
	/// Keeps the full array and keys each definition by its (type, level) pair; a duplicate pair
	/// makes Dictionary.Add throw.
	/// </summary>
	private static void ProcessStructureList( StructureListData a_Data )
	{
		// store whole list
		StructureDefinitions = a_Data.m_Structures;

		// cache
		int numStructures = StructureDefinitions.Length;
		m_StructureDefinitionMap = new Dictionary<KeyValuePair<EStructureType, int>, StructureDefinition>(numStructures);
		
		foreach(StructureDefinition def in StructureDefinitions)
		{
			m_StructureDefinitionMap.Add(new KeyValuePair<EStructureType, int>(def.m_StructureType, def.m_Level), def);
		}

		// store structure levels and icons
		StructureLevels = a_Data.m_StructureLevels;
		ModelSwapPoints = a_Data.m_ModelSwapPoints;
	}

	/// <summary>
	/// Keeps only missions whose RouteID exists in m_RouteMap, so Game.xml must be processed first.
	/// File order is kept, which GetChapterForMission relies on.
	/// </summary>
	private static void ProcessLoadMissions( MissionListData a_Data )
	{
		// load everything from the xml
		MissionDescriptions = new List<MissionDefinition>( a_Data.m_Missions );

		MissionTypes = a_Data.m_MissionTypes;
		Chapters = a_Data.m_Chapters;

		// leave only valid ones
		List<MissionDefinition> filteredMissions = new List<MissionDefinition>( a_Data.m_Missions.Length );
		Route route;
		foreach(MissionDefinition def in a_Data.m_Missions)
		{
			if(FindRouteForRouteID(def.RouteID, out route))
			{
				filteredMissions.Add( def );
			}
			else
			{
				Debug.LogError("Couldn't find routeID " + def.RouteID + " for mission, removing mission!");
			}
		}
		MissionDescriptions = filteredMissions;
	}
	
	/// <summary>
	/// Parses each event's dates, gathers and sorts its stages, and binds each stage to its event
	/// and boss unit. Each bound boss unit gets flat curves, its class and its list of abilities.
	/// This needs Classes and AbilityDefinitions from Game.xml.
	/// </summary>
	private static void LoadBosses(BossListData a_Data)
	{
		// grab boss events and do basic processing
		BossEvents = a_Data.m_Events;
		foreach (BossEvent bossEvent in BossEvents)
		{	
			// convert start/end dates to actual DateTime
			Costs.ParseStartEndTimes(bossEvent.m_StartUTCString, bossEvent.m_EndUTCString, out bossEvent.m_StartUTC, out bossEvent.m_EndUTC);
			
			// get all the stages that apply to this boss event
			bossEvent.m_Stages = Array.FindAll<BossEventStage>(a_Data.m_Stages, stage => stage.m_BossID == bossEvent.m_BossID);

			// sort by StageID to make sure we store cached bosses in order
			Array.Sort(bossEvent.m_Stages, (l, r) => l.m_StageID - r.m_StageID );
			// After sorting by StageID, the stage IDs must run 1, 2, 3 with no gaps. The loop
			// stops at the first mismatch, so the stages from there on stay unbound. Example: IDs
			// 1, 2, 4 bind stages 1 and 2 only.
			int numStages = bossEvent.m_Stages.Length;
			for (int i = 0; i < numStages; ++i)
			{
				BossEventStage stage = bossEvent.m_Stages[i];

				//check stage IDs are contiguous && sorted
				if (stage.m_StageID != (i + 1))
				{
					Debug.LogError(string.Format("Event stages for boss event with ID {0} are not contiguous", bossEvent.m_BossID));
					break;
				}

				//bind boss unit definition to the specific Boss unit event
				//this decouples the definitions from the stage id
				BossUnitDefinition bossUnitDef = Array.Find(a_Data.m_BossUnits, boss => boss.m_UnitID == stage.m_BossUnitID);
				// The boss unit comes from BossUnitDefinitions in the same file. A boss unit
				// shared by several stages is set up again for each stage, with the same class and
				// abilities.
				if(bossUnitDef == null)
				{
					Debug.LogError("Unable to find unit definition for boss with unit ID " + stage.m_BossUnitID);
					// The stage stays unbound, like the stages after a gap.
					continue;
				}
				stage.m_BossEvent = bossEvent;
				stage.m_BossUnitDefinition = bossUnitDef;

				//Generate Direct-level curves for the unit defs
				GenerateBossCurves(stage.m_BossUnitDefinition);
				
				//Class
				bossUnitDef.m_Class = Array.Find<UnitClass>( Classes, a=>a.m_Name == bossUnitDef.m_ClassName );
				if (bossUnitDef.m_Class == null)
				{
					Debug.LogError(string.Format("Class Definition {0} not found", bossUnitDef.m_ClassName));
				}
				
				//Ability
				string[] abilityNames = stage.m_BossUnitDefinition.m_AbilityName.Split(new char[]{','});
				if(abilityNames.Length==0)
				{
					Debug.LogError("GameData.LoadGameData(): The unit definition doesn't have any ability defined");
				}
				// The Ability text is split on commas and each name is trimmed, so "Strike,
				// Shield" yields two lookups, "Strike" and "Shield". An unknown name leaves a null
				// slot after logging.
				stage.m_BossUnitDefinition.m_BossAbilityDefinitions = new AbilityDefinition[abilityNames.Length];
				for(int abilityIdx=0;abilityIdx<abilityNames.Length;++abilityIdx)
				{
					string abilityName = abilityNames[abilityIdx].Trim();
					bossUnitDef.m_BossAbilityDefinitions[abilityIdx] = Array.Find<AbilityDefinition>(AbilityDefinitions, ability => ability.m_Name == abilityName);
					if (bossUnitDef.m_BossAbilityDefinitions[abilityIdx] == null)
					{
						Debug.LogError(string.Format("Ability definition {0} not found", abilityName));
					}
				}
			} // for each stage in event
		} // for each event
	}

	/// <summary>
	/// Parses every event's start and end text into DateTime values once, so GetCurrentSpecialEvent
	/// and GetNextSpecialEvent compare ready values.
	/// </summary>
	private static void ProcessSpecialEvents(SpecialEventsList a_Data)
	{
		SpecialEvents = a_Data.m_Events;
		foreach( SpecialEvent special in SpecialEvents )
		{
			Costs.ParseStartEndTimes(special.m_StartUTCString, special.m_EndUTCString, out special.m_StartUTC, out special.m_EndUTC);
		}
	}
	
	/// <summary>
	/// Every curve built here has only Initial set, so EvaluateToInt returns Initial at any level.
	/// The linear term is 0, and because ExponentialBase is 0, the exponential part is
	/// ExponentialMul, which is also 0. Example: a BaseDPS of 250.7 gives an attack curve of 250 at
	/// every level, because the cast truncates.
	/// </summary>
	private static void GenerateBossCurves(BossUnitDefinition a_BossDef)
	{
		//Generate a curve for the Boss def that has a constant value for level 1
		//This is to enforce DPS and Health consistency in the boss overhaul

		GameData.ProgressionCurve levelingCurve = new GameData.ProgressionCurve();
		// One shared curve object with the value 1 serves all four leveling and economy curves.
		levelingCurve.m_Initial=1;
		a_BossDef.m_UPReqCurve=levelingCurve;
		a_BossDef.m_UPMatCurve=levelingCurve;
		a_BossDef.m_CostCurve=levelingCurve;
		a_BossDef.m_SellValueCurve=levelingCurve;

		a_BossDef.m_AtkCurve = new GameData.ProgressionCurve();
		a_BossDef.m_AtkCurve.m_Initial = (int)a_BossDef.m_BaseDPS;
		
		a_BossDef.m_DefCurve = new GameData.ProgressionCurve();
		a_BossDef.m_DefCurve.m_Initial = (int)a_BossDef.m_BaseHealth;

	}

	/// <summary>
	/// Parses every banner's dates through Init, which GetBannerDefinitions depends on.
	/// </summary>
	private static void ProcessBanners(BannersListData a_Data)
	{
		BannerDefinitions = a_Data.m_Banners;
		foreach(BannerDefinition bannerDef in a_Data.m_Banners)
		{
			bannerDef.Init();
		}
	}

	private static void ProcessChallengeTable(ChallengeTable a_ChallengeTable)
	{
		Challenges = a_ChallengeTable;
	}

	/// <summary>
	/// Builds one slot per initial unit definition, keeping the indexes aligned. A null entry or an
	/// unknown unit ID leaves a null slot rather than shrinking the array. This needs
	/// m_UnitDefinitionMap, so ProcessUnitList calls it after building the map.
	/// </summary>
	private static void PopulateInitialPlayerData()
	{
		InitialPlayerData.m_AvailableUnits = new AvailableUnitDefinition[InitialUnitDefinitions.Length];
		for (int idx = 0; idx < InitialUnitDefinitions.Length; ++idx)
		{
			InitialUnitDefinition unitDef = InitialUnitDefinitions[idx];
			UnitDefinition definition;
			if (unitDef != null && FindUnitDefinitionForUnitID(unitDef.m_UnitID, out definition))
			{
				AvailableUnit aUnit = AvailableUnit.CreateWithLevel(definition, unitDef.m_Level, -1);
				InitialPlayerData.m_AvailableUnits[idx] = new AvailableUnitDefinition(aUnit);
			}
		}
	}

    #endregion

	/// <summary>
	/// Deserializes any root type from a TextAsset's text. Any failure, including a null asset or
	/// an unknown enum value, is logged with the inner exception's message and returns null, which
	/// LoadGameData treats as a failed load.
	/// </summary>
	private static T LoadDeserializedXML<T>(TextAsset a_Asset) where T : class
	{
		T result = null;
		try
		{
			//Deserialize XML.
			XmlSerializer mySerializer = new XmlSerializer(typeof(T));
			XmlTextReader xmlReader = new XmlTextReader(new StringReader(a_Asset.text));
			// With no resolver, the reader does not fetch external DTDs or entities named in the
			// data.
			xmlReader.XmlResolver = null;
			result = mySerializer.Deserialize(xmlReader) as T;
		}
		catch(Exception e)
		{
			//Error reading XML from file
			Debug.LogError(string.Format("Invalid xml file of type {0}: {1} ::: {2}", typeof(T), e.Message,  e.InnerException != null ? e.InnerException.Message : string.Empty));
		}	
		return result;
	}	
	
	private static void RaiseCallback( Action a_Action)
	{
		if (a_Action != null)
		{
			a_Action();
		}
	}

	/// <summary>
	/// Replaces the energy cost rather than scaling it when the event sets a numeric fuel value for
	/// the mission's category; campaign and chapter-end missions share the Mission value. Tutorial
	/// missions, empty values and text that does not parse leave a_EnergyCost unchanged. Example: a
	/// cost of 5 with FuelPVP "0" becomes 0 for PVP.
	/// </summary>
	public static void OverrideSpecialEventFuel(SpecialEvent a_SpecialEvent, EMissionType a_MissionType, ref int a_EnergyCost)
	{
		// early out for default case
		if (a_SpecialEvent == null)
		{
			return;
		}
		
		string fuelStr = string.Empty;
		if (a_MissionType == EMissionType.CAMPAIGN || a_MissionType == EMissionType.CHAPTEREND)
		{
			fuelStr = a_SpecialEvent.m_FuelMission;
		}
		else if (a_MissionType == EMissionType.PVP)
		{
			fuelStr = a_SpecialEvent.m_FuelPVP;
		}
		else if (a_MissionType == EMissionType.BOSSEVENT)
		{
			fuelStr = a_SpecialEvent.m_FuelEvent;
		}
		
		int fuel;
		if (!string.IsNullOrEmpty(fuelStr) && int.TryParse(fuelStr, out fuel))
		{
			a_EnergyCost = fuel;
		}
	}
	
	/// <summary>
	/// Chooses the event's credits override for the category, falling back to the Mission value for
	/// every type other than PVP and BOSSEVENT, tutorials included, and applies it through
	/// OverridePercentage.
	/// </summary>
	public static int OverrideSpecialEventCredits(EMissionType a_MissionType, int a_Default, SpecialEvent a_SpecialEvent)
	{
		int result = a_Default;
		if (a_SpecialEvent != null)
		{
			string overrideStr = a_SpecialEvent.m_CreditsMission;
			if (a_MissionType == EMissionType.PVP)
			{
				overrideStr = a_SpecialEvent.m_CreditsPVP;
			}
			else if (a_MissionType == EMissionType.BOSSEVENT)
			{
				overrideStr = a_SpecialEvent.m_CreditsEvent;
			}
			
			result = OverridePercentage(result, overrideStr);
		}
		
		return result;
	}
	
	/// <summary>
	/// Uses the same category selection as OverrideSpecialEventCredits, applied to the XP override
	/// fields.
	/// </summary>
	public static int OverrideSpecialEventXP(EMissionType a_MissionType, int a_Default, SpecialEvent a_SpecialEvent)
	{
		int result = a_Default;
		if (a_SpecialEvent != null)
		{
			string overrideStr = a_SpecialEvent.m_XPMission;
			if (a_MissionType == EMissionType.PVP)
			{
				overrideStr = a_SpecialEvent.m_XPPVP;
			}
			else if (a_MissionType == EMissionType.BOSSEVENT)
			{
				overrideStr = a_SpecialEvent.m_XPEvent;
			}
			
			result = OverridePercentage(result, overrideStr);
		}
		
		return result;
	}

	/// <summary>
	/// Applies the event's credits override to DefaultBonusValueForSpecialEvent (100) instead of to
	/// a real reward, so with no event or no override the result is 100.
	/// </summary>
	public static int GetSpecialEventCreditsBonus(EMissionType a_MissionType, SpecialEvent a_SpecialEvent)
	{
		return OverrideSpecialEventCredits(a_MissionType, DefaultBonusValueForSpecialEvent, a_SpecialEvent);
	}
	
	public static int GetSpecialEventXPBonus(EMissionType a_MissionType, SpecialEvent a_SpecialEvent)
	{
		return OverrideSpecialEventXP(a_MissionType, DefaultBonusValueForSpecialEvent, a_SpecialEvent);
	}

	/// <summary>
	/// Returns the UI-only gacha label text for the category, or an empty string when there is no
	/// event; the field itself may be empty or null when the XML omits it.
	/// </summary>
	public static string GetSpecialEventGachaOverride(EMissionType a_MissionType, SpecialEvent a_SpecialEvent)
	{
		string result = string.Empty;
		if (a_SpecialEvent != null)
		{
			result = a_SpecialEvent.m_UIGachaValueMission;
			if (a_MissionType == EMissionType.PVP)
			{
				result = a_SpecialEvent.m_UIGachaValuePVP;
			}
			else if (a_MissionType == EMissionType.BOSSEVENT)
			{
				result = a_SpecialEvent.m_UIGachaValueEvent;
			}
		}
		
		return result;
	}

	public const int DefaultBonusValueForSpecialEvent = 100;
	/// <summary>
	/// Leaves the value unchanged when the override is empty or not an integer; otherwise the value
	/// and the parsed number are passed to MathFunctions.GetPercent. Every XP and credits override
	/// in this class goes through here.
	/// </summary>
	private static int OverridePercentage(int result, string value)
	{
		if (!string.IsNullOrEmpty(value))
		{
			int overrideVal = 0;
			if(int.TryParse(value, out overrideVal))
			{
				result = MathFunctions.GetPercent(result, overrideVal);
			}
		}
		
		return result;
	}

	/// <summary>
	/// Returns the first event in file order whose window includes now, both ends inclusive, or
	/// null when none is running. ProcessSpecialEvents must have run first.
	/// </summary>
	public static SpecialEvent GetCurrentSpecialEvent(DateTime a_NowUTC)
	{
		foreach (SpecialEvent specialEvent in SpecialEvents)
		{
			if (specialEvent.m_StartUTC <= a_NowUTC &&
			    a_NowUTC <= specialEvent.m_EndUTC)
			{
				return specialEvent;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns the event with the earliest start strictly after now; an event that is already
	/// running is not returned.
	/// </summary>
	public static SpecialEvent GetNextSpecialEvent(DateTime a_NowUTC)
	{
		SpecialEvent nextSpecialEvent = null;
		
		// find the next event node
		foreach (SpecialEvent specialEvent in SpecialEvents)
		{
			if (specialEvent.m_StartUTC > a_NowUTC)
			{
				if (nextSpecialEvent == null || specialEvent.m_StartUTC < nextSpecialEvent.m_StartUTC)
				{
					nextSpecialEvent = specialEvent;
				}
			}
		}
		
		return nextSpecialEvent;
	}
}
