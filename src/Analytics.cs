/*
 * Gives the game one static surface for reporting gameplay, revenue, tutorial and funnel events,
 * but every method shown here returns at once without recording anything. The query methods
 * CurrentSpend, HeroIdleProgress, ActiveFlags and ActiveFlag return null, and ImpactsFunnel is
 * false, so callers have to cope with empty results. Apart from the Client instance these members
 * keep no state, so the order in which callers report events has no effect on them.
 */
using System.Collections.Generic;

public delegate void OnActiveFlagsFetchedDelegate ();

public static partial class Analytics {
	/// <summary>
	/// Created once when the class is first used and shared by all callers; none of the methods
	/// shown here reads it.
	/// </summary>
	public static AnalyticsClient Client = new AnalyticsClient ();

	public static void Log (bool impactsSpend, string eventName,
		Dictionary<string, object> properties) {
		return;
	}

	public static void LogForMetrics (bool impactsSpend,
		Dictionary<string, object> metrics) {
		return;
	}


	public static void ReportTutorialStep (Tutorial.Directory dir,
		Tutorial.Path path, uint forwardStep) {
		return;
	}

	/// <summary>
	/// Named impactsSpend/ impactsFreemium, as per PFUF
	/// </summary>
	static bool ImpactsFunnel {
		get { return false; }
	}

	public static void ReportRevenue (InAppProduct product, string id) {
		return;
	}

	public static void ReportRetail (Retail retail) {
		return;
	}

	public static void ReportHeroHired (Character hired) {
		return;
	}

	public static void ReportUpgrade (Character character, CharacterRecord record) {
		return;
	}

	public static void ReportHeroDismissed (Character dismissed) {
		return;
	}

	public static void ReportFunnelBroken (string reason) {
		return;
	}

	public static void ReportFunnelCompleted () {
		return;
	}

	public static void ReportInAppPurchased (Retail retail, int scoreLevel,
		int heroesHired) {
		return;
	}

	public static void NewFun () {
		return;
	}

	public static void NewHappiness () {
		return;
	}

	public static void NewContent () {
		return;
	}

	public static void NewAccountRegistered () {
		return;
	}

	public static void NewHomeViewed () {
		return;
	}

	public static void NewSceneLoaded (Game.Scene scene) {
		return;
	}

	public static void NewOnboardingComplete () {
		return;
	}

	/// <summary>
	/// Returns null rather than an empty sequence, so a foreach over the result throws unless the
	/// caller checks for null first.
	/// </summary>
	public static IEnumerable<float> CurrentSpend () {
		return null;
	}

	public static void ReportRetailback (Retail retail,
		Dictionary <LootType,int> lootedItems, bool success) {
		return;
	}

	public static void ReportFundsRedemptionCompleted () {
		return;
	}

	/// <summary>
	/// Be sure to call SendHeroIdleProgress before fetching data through this
	/// method again.
	/// </summary>
	public static Dictionary<string, object> HeroIdleProgress () {
		return null;
	}

	/// <summary>
	/// Do not invoke this more than once per session (Analytics.Session)
	/// </summary>
	public static void SendHeroIdleProgress () {
		return;
	}

	public static void ReportBoosterGift () {
		return;
	}

	/// <summary>
	/// Returns without calling onActiveFlagsFetched, so code that waits on that callback gets no
	/// call from here.
	/// </summary>
	public static void ReportActiveFlags (object sender,
		OnActiveFlagsFetchedDelegate onActiveFlagsFetched) {
		return;
	}

	public static IEnumerable<string> ActiveFlags () {
		return null;
	}

	public static object ActiveFlag (string name) {
		return null;
	}

	public static void ReportAbilityUsed (AbilityRecord ability) {
		return;
	}
}
