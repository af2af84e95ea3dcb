/*
 * Maps content IDs to Steam app IDs for downloadable content. It opens the Steam store overlay for
 * a content ID, and reports a content ID as purchased when Steam says that app is installed. When
 * SteamManager reports a download, it raises OnDLCPurchased with the matching content ID.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class DLCManager : Singleton<DLCManager>
{
	public delegate void PurchasedDelegate(string contentID);

	[Serializable]
	public class DLCDefinition
	{
		public string ContentID;

		public uint SteamAppID;
	}

	[SerializeField]
	private List<DLCDefinition> _DLCDefinitions = new List<DLCDefinition>();

	public event PurchasedDelegate OnDLCPurchased;

	protected override void Init()
	{
		base.Init();
		// Subscribes here and unsubscribes in OnWillBeDestroyed, so the handler lives only as long
		// as this singleton.
		SteamManager.OnDLCDownloaded += HandleDLCDownloaded;
	}

	protected override void OnWillBeDestroyed()
	{
		base.OnWillBeDestroyed();
		SteamManager.OnDLCDownloaded -= HandleDLCDownloaded;
	}

	public void PurchaseDLC(string contentID)
	{
		DLCDefinition definition = _DLCDefinitions.Find((DLCDefinition x) => x.ContentID.Equals(contentID));
		// The store page opens only when the Steam overlay is enabled; otherwise the call does
		// nothing.
		if (SteamUtils.IsOverlayEnabled())
		{
			SteamFriends.ActivateGameOverlayToStore(new AppId_t(definition.SteamAppID), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
		}
	}

	public bool IsDLCPurchased(string contentID)
	{
		// Purchase status is answered by whether Steam reports the DLC as installed.
		return SteamApps.BIsDlcInstalled(new AppId_t(_DLCDefinitions.Find((DLCDefinition x) => x.ContentID.Equals(contentID)).SteamAppID));
	}

	private void HandleDLCDownloaded(AppId_t appID)
	{
		// Maps the downloaded app ID back to its content ID before raising the event.
		DLCDefinition definition = _DLCDefinitions.Find((DLCDefinition x) => x.SteamAppID.Equals(appID.m_AppId));
		if (this.OnDLCPurchased != null)
		{
			this.OnDLCPurchased(definition.ContentID);
		}
	}
}
