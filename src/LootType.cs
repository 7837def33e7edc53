/// <summary>
/// The kinds of looted item counted by Analytics.ReportRetailback.
/// </summary>
public enum LootType
{
}
