using System;
using System.IO;
using System.Reflection;
using Steamworks;
using UnityEngine.UI;
using Xunit;

public class DLCTests : IDisposable
{
    static readonly AppId_t DLC1 = new AppId_t(1001);

    public DLCTests() => World.Boot();

    public void Dispose()
    {
        SteamApps.SetDlcInstalledForTest(DLC1, false);
        Host.CloseAllPopups();
    }

    [Fact]
    public void TheButtonFollowsThePurchasePurchaseOpensNoDisabledOverlayAndADownloadIsReported()
    {
        var dlc = (DLCController)UnityEngine.Object.FindObjectOfType(typeof(DLCController));
        var popup = Kit.Get<Popup>(dlc, "_Popup");
        foreach (bool purchased in new[] { false, true })
        {
            SteamApps.SetDlcInstalledForTest(DLC1, purchased);
            dlc.OpenPopup();
            // The button is interactable only while the DLC is not installed.
            Assert.Equal(!purchased, Kit.Get<Button>(dlc, "_DLC1Button").interactable);
            popup.Close();
            World.RunUntil(() => !popup.IsOpen, 1f, "the popup to close");
        }

        var console = new StringWriter();
        var output = Console.Out;
        // The purchase's console output is captured, and none of it may mention the overlay.
        Console.SetOut(console);
        try { dlc.PurchaseDLC1(); }
        finally { Console.SetOut(output); }
        Assert.DoesNotContain("overlay", console.ToString());

        string reported = null;
        DLCManager.PurchasedDelegate handler = id => reported = id;
        DLCManager.Instance.OnDLCPurchased += handler;
        // The download callback is a non-public static field, so it is read by reflection and
        // called directly.
        var downloaded = (SteamManager.AppIDDelegate)typeof(SteamManager).GetField("OnDLCDownloaded", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        downloaded(DLC1);
        DLCManager.Instance.OnDLCPurchased -= handler;
        Assert.Equal("dlc1", reported);
    }
}
