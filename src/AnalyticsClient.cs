/// <summary>
/// The client held by Analytics.Client. None of Analytics' reporting methods reads it.
/// </summary>
public class AnalyticsClient
{
}
