/// <summary>
/// The score events of chains, by what provided them.
/// </summary>
public static class UserScoreChainEvent
{
	/// <summary>
	/// The provider types Play.ConsumeDrops takes: a chain passes 1, a chef hat 2 and an assist 3,
	/// whose score text ScoreCounter pins to a fixed point, as SweepAssist's is.
	/// </summary>
	public static class ProviderTypes
	{
		public const int Assist = 3;
	}
}
