/// <summary>
/// A store product as Analytics.ReportRevenue takes it. Nothing reads its contents.
/// </summary>
public class InAppProduct
{
}
