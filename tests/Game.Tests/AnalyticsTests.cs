/*
 * Drives AnalyticsManager after an offline login and reads back what it sent: the Tracked lists on
 * the OmniataComponent and ZaltebexComponent found in the scene, and the static Adjust.Tracked
 * list. The constructor resets the manager singleton and the Adjust list so each test starts with
 * no earlier calls. Omniata and Last look the component up afresh on every call, so they only work
 * once InitialiseAnalytics has created it. The tests cover econ and user-state events, blocking,
 * revenue, experiments, the key layout of econ and mission parameters, and purchase funnel
 * sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Analytics events and their parameters, as AnalyticsManager hands them to the Omniata, Zaltebex and Adjust
/// stand-ins once analytics are enabled as the remote server enables them.
/// </summary>
public class AnalyticsTests : UiTestBase
{
	/// <summary>
	/// Fixed id handed to InitialiseAnalytics; the Adjust call must carry it as the string "42",
	/// and c_UserId + 1 later forces a change of user.
	/// </summary>
	private const int c_UserId = 42;

	public AnalyticsTests()
	{
		// A fresh app run: the manager is a lazy singleton over the whole process.
		SetStatic(typeof(AnalyticsManager), "m_Instance", null);
		// Adjust.Tracked is static too, so it is cleared here; otherwise the Contains and Last
		// checks could match calls made by an earlier test.
		Adjust.Tracked.Clear();
	}

	/// <summary>
	/// FindObjectOfType returns null before InitialiseAnalytics, so calling this helper earlier
	/// fails on the Tracked access rather than returning an empty list.
	/// </summary>
	private static List<QueueElement> Omniata()
	{
		return ((OmniataComponent)UnityEngine.Object.FindObjectOfType(typeof(OmniataComponent))).Tracked;
	}

	/// <summary>
	/// Enumerable.Last with a predicate throws when no event of that type was tracked, so a missing
	/// event fails the test here; when there are several, the most recent one wins.
	/// </summary>
	private static Dictionary<string, string> Last(string a_Event)
	{
		return Omniata().Last(a_Element => a_Element.EventType == a_Event).Parameters;
	}

	[Fact]
	public void EnabledAnalyticsRecordTheEconEventOfAPlayerAction()
	{
		Player player = LogInOffline();
		// No OmniataComponent exists until analytics are initialised, which is why every helper
		// call comes after this point.
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(OmniataComponent)));
		AnalyticsManager.Get().InitialiseAnalytics(c_UserId, true);

		Assert.Equal("analytics_initialised", Last("om_load")["step"]);
		Assert.Contains(Adjust.Tracked, a_Call => a_Call.Parameters["user"] == c_UserId.ToString());

		bool done = false;
		// The econ event's "ts" must not precede this moment and may lag it by at most 5 of the
		// same epoch units.
		long before = DateTime.UtcNow.ToEpochTime();
		player.DebugAddCredits(100, () => done = true);
		RunUntil(() => done);

		Dictionary<string, string> econ = Last("om_econ");
		Assert.Equal("debug", econ["earn_type"]);
		Assert.Equal("debug_add_steel", econ["earn_act"]);
		Assert.Equal("100", econ["steel_earn"]);
		// Only steel was earned, so no gold key is written at all, not even a zero.
		Assert.False(econ.ContainsKey("gold_earn"));
		Assert.InRange(long.Parse(econ["ts"]), before, before + 5);
		ZaltebexComponent zaltebex = (ZaltebexComponent)UnityEngine.Object.FindObjectOfType(typeof(ZaltebexComponent));
		// The same econ event reaches the Zaltebex component as its latest entry.
		Assert.Equal("om_econ", zaltebex.Tracked.Last().EventType);

		// The user state goes in full once, then only what changed.
		AnalyticsManager.Get().TrackCurrentUserState();
		Assert.Equal(player.Credits.ToString(), Last("om_user")["steel"]);
		int count = Omniata().Count;
		AnalyticsManager.Get().TrackCurrentUserState();
		// A second state call with nothing changed adds no event, so the count stays the same.
		Assert.Equal(count, Omniata().Count);
		player.DebugAddCoins(3, () => { });
		// DebugAddCoins tracks an event of its own, so the wait ends once the list grows, and only
		// then is the changed state sent.
		RunUntil(() => Omniata().Count > count);
		AnalyticsManager.Get().TrackCurrentUserState();
		// After only the coins changed, the delta event holds just "gold" and its timestamp.
		Assert.Equal(new[] { "gold", "ts" }, Last("om_user").Keys.OrderBy(a_Key => a_Key));
	}

	[Fact]
	public void BlockedDisabledAndUnknownEventsGoNowhere()
	{
		LogInOffline();
		AnalyticsManager manager = AnalyticsManager.Get();
		manager.InitialiseAnalytics(c_UserId, true);
		manager.SetBlockedEventTypes(new[] { "om_econ" });
		int count = Omniata().Count;
		// With "om_econ" blocked, the econ event is dropped before reaching the list, so the count
		// is unchanged.
		manager.TrackEcon(AnalyticsUtils.CreateEconParameters(EAnalyticsEconType.Earn, "a", "b"));
		Assert.Equal(count, Omniata().Count);

		// Revenue goes to Adjust in cents, without adding the currency to the caller's parameters.
		Dictionary<string, string> parameters = new Dictionary<string, string> { { "item", "gold_1" } };
		manager.TrackRevenue(4.99m, "EUR", parameters);
		// 4.99 is sent as 499 cents, i.e. the amount times 100.
		Assert.Equal(499.0, Adjust.Tracked.Last().Cents);
		Assert.Equal("EUR", Adjust.Tracked.Last().Parameters["currency_code"]);
		// The currency code goes onto the Adjust call's own parameters; the dictionary the caller
		// passed stays without it.
		Assert.False(parameters.ContainsKey("currency_code"));

		// Without the Omniata component the experiments come back empty at once.
		manager.SetAnalyticsPackageState(AnalyticsManager.AnalyticsPackages.Omniata, false);
		Dictionary<string, string> experiments = null;
		manager.GetExperiments(a_Experiments => experiments = a_Experiments);
		// The callback runs before GetExperiments returns, so the result is already set and empty
		// here.
		Assert.Empty(experiments);

		// A new user id replaces the components.
		manager.SetAnalyticsPackageState(AnalyticsManager.AnalyticsPackages.Omniata, true);
		manager.InitialiseAnalytics(c_UserId + 1, true);
		// One frame is run before counting, so that after the replacement exactly one
		// OmniataComponent is left in the scene.
		Engine.Tick();
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(OmniataComponent)));
	}

	[Fact]
	public void EconAndMissionParametersFollowTheirKeys()
	{
		Player player = LogInOffline();
		// Of the three amounts, only the 5 produces a key (gold_spend); the 0 and the -1 add none.
		Dictionary<string, string> econ = AnalyticsUtils.CreateEconParameters(EAnalyticsEconType.Spend, "shop", "buy", 0, 5, -1);
		Assert.Equal(new[] { "gold_spend", "spend_act", "spend_type" }, econ.Keys.OrderBy(a_Key => a_Key));
		AnalyticsUtils.AddEconParameters(econ, EAnalyticsEconType.Spend, new ItemContent_Coins(7));
		// Adding seven coins sums onto the existing gold_spend: 5 + 7 gives "12".
		Assert.Equal("12", econ["gold_spend"]);

		AvailableUnit unit = player.Data.m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(0)];
		Dictionary<string, string> fuse = AnalyticsUtils.CreateFuseEvolveParameters("fuse", "act", 10, unit, unit, 4, 2);
		// Unit keys are built from the lower-case class name and the rarity plus one; for rarity 0
		// the prefix ends in "_1_".
		string prefix = "unit_" + unit.m_UnitDefinition.m_ClassName.ToLower() + "_" + (unit.Rarity + 1) + "_";
		Assert.Equal("1", fuse[prefix + "spend"]);
		Assert.Equal(unit.Level.ToString(), fuse[prefix + "level_earn"]);
		Assert.Equal("10", fuse["steel_spend"]);

		// A raid on the tutorial's scripted base, with the player's squad.
		PlayerData opponentData = TutorialUtils.GetTutorialPVPOpponentPlayerData();
		AvailableUnit[] squad = Enumerable.Range(0, BaseEditorFunctions.NumSquadSlots).Select(a_Index => player.Data.m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(a_Index)]).ToArray();
		PVPPlayableMission raid = new PVPPlayableMission(new Opponent(7, "Foe", 3, 20, 500, PackedRaidSquad.CreateDummySquad()), opponentData, null, squad, null);
		Dictionary<string, string> mission = AnalyticsUtils.GetCommonMissionEventParameters(raid);
		Assert.Equal("raid", mission["env"]);
		// The opponent's id 7 becomes the "target" parameter.
		Assert.Equal("7", mission["target"]);
		Assert.Equal(opponentData.m_Districts.Count.ToString(), mission["opponent_districts_unlocked"]);
		Assert.Equal(squad[0].m_UnitDefinition.m_UnitID.ToString(), mission["unit1_id"]);

		int silver, gold;
		GameData.GetMedalTreshold(GameData.EMissionType.PVP, out silver, out gold);
		// Scoring exactly the gold threshold counts as a gold medal in "result".
		AnalyticsUtils.AddCommonMissionFinishEventParameters(mission, raid, true, gold, 30, new List<ItemContent>());
		Assert.Equal(((int)EMedalType.Gold).ToString(), mission["result"]);
		Assert.Equal("battle_end", mission["type"]);

		GameData.MissionDefinition tutorial = GameData.MissionDescriptions.Find(a_Mission => a_Mission.MissionType == GameData.EMissionType.TUTORIAL);
		// Tutorial missions produce no mission parameters at all (null, not an empty dictionary).
		Assert.Null(AnalyticsUtils.GetCommonMissionEventParameters(new CampaignPlayableMission(tutorial, squad, null)));
	}

	[Fact]
	public void PurchaseFunnelStepsNameTheirSource()
	{
		LogInOffline();
		AnalyticsManager.Get().InitialiseAnalytics(c_UserId, true);
		AnalyticsPurchaseFunnelHelper helper = new AnalyticsPurchaseFunnelHelper(AnalyticsPurchaseFunnel.ESource.Unlock_District);

		// The first call makes a fresh funnel and reports true.
		Assert.True(helper.ResetFunnelIfNeeded());
		helper.Funnel.SetItemID("steel_pack", 500);
		helper.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Enter_Shop);
		Dictionary<string, string> step = Last("om_funnel_purchase");
		Assert.Equal("enter_shop", step["step"]);
		Assert.Equal("unlock_district", step["source"]);
		// The item's steel amount of 500 becomes "steel_value".
		Assert.Equal("500", step["steel_value"]);

		helper.CancelFunnel();
		helper.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Select_Item);
		// After a cancel, the source gets a "cancel_" prefix.
		Assert.Equal("cancel_unlock_district", Last("om_funnel_purchase")["source"]);
		// A funnel created with true as its second argument reports its source with an "upsell_"
		// prefix.
		new AnalyticsPurchaseFunnel(AnalyticsPurchaseFunnel.ESource.Shop, true).TrackStep(AnalyticsPurchaseFunnel.EStep.Try_Spend);
		Assert.Equal("upsell_shop", Last("om_funnel_purchase")["source"]);

		// A completed funnel sends nothing more, and a cancel then starts a new funnel instead.
		helper.Funnel.MarkCompleted();
		int count = Omniata().Count;
		helper.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Complete_Purchase);
		Assert.Equal(count, Omniata().Count);
		helper.CancelFunnel();
		helper.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Try_Spend);
		// The new funnel's source carries no "cancel_" prefix.
		Assert.Equal("unlock_district", Last("om_funnel_purchase")["source"]);
	}
}
