/*
 * Assigns each serialized jar panel the market jar buy option at the same index when the page
 * starts, and hides any panel that has no matching option. Later progress refreshes reach only the
 * panels that are still active.
 */
using UnityEngine;

public class BuyJarsPage : MonoBehaviour
{
    [SerializeField]
    private BuyJarPanel[] panels;

    protected void Start()
    {
        for (int i = 0; i < panels.Length; i++)
        {
            BuyJarPanel panel = panels[i];
            if (i < Singleton<Market>.Shared.JarBuyOptions.Length)
            {
                Market.JarBuyOption option = Singleton<Market>.Shared.JarBuyOptions[i];

                panel.Change(option);
            }
            else
            {
                panel.gameObject.SetActive(false);
            }
        }
    }

    public void UpdateProgress()
    {
        for (int i = 0; i < this.panels.Length; i++)
        {
            BuyJarPanel panel = panels[i];
            // Panels hidden in Start fail this check and are skipped; for example, 4 panels and 3
            // options refresh only the first 3.
            if (panel.isActiveAndEnabled)
            {
                panel.UpdateProgress();
            }
        }
    }
}
