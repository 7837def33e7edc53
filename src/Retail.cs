/// <summary>
/// A retail purchase as Analytics.ReportRetail, ReportInAppPurchased and ReportRetailback take it.
/// Nothing reads its contents.
/// </summary>
public class Retail
{
}
