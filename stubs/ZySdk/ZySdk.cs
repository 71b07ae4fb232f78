// Stand-in for the publisher's SDK (ZyManager) and its ad service (ZYADManager), which no registry serves:
// each call prints what the real service would show.
using UnityEngine;

public static class ZyManager
{
    public static void ShowPopWindow() => Debug.Log("SDK: pop window shown");

    public static void CallAppExit()
    {
        Debug.Log("SDK: app exits");
        Application.Quit();
    }
}

public class ZYADManager
{
    public static ZYADManager instance = new ZYADManager();

    public void ShowInterstitial() => Debug.Log("Ads: interstitial shown");
}
