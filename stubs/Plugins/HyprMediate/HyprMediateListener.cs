// Stand-in for the HyprMediate ad SDK's listener interface and callback data (HyprMediateError, HyprMediateReward).
public interface HyprMediateListener
{
    void HyprMediateCanShowAd(bool canShowAd);
    void HyprMediateAdStarted();
    void HyprMediateAdFinished();
    void HyprMediateRewardDelivered(HyprMediateReward reward);
    void HyprMediateErrorOccurred(HyprMediateError error);
}

public class HyprMediateError
{
    public string errorType;
    public string errorTitle;
    public string errorDescription;
}

public class HyprMediateReward
{
    public int virtualCurrencyAmount;
    public string virtualCurrencyName;
}
