/// <summary>
/// An ability as Analytics.ReportAbilityUsed takes it. Nothing reads its contents.
/// </summary>
public class AbilityRecord
{
}
