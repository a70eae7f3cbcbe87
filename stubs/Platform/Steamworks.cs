// Stand-in for the Steamworks SDK (Steamworks.NET): Steam is not running here, so the overlay and workshop answer that the service is not there.
using System;

namespace Steamworks
{
	public static class SteamFriends
	{
		public static void ActivateGameOverlayToWebPage(string url) {
			Console.WriteLine("Steam overlay is not available here; not opening " + url);
		}
	}

	public enum EResult
	{
		k_EResultServiceUnavailable,
	}

	public struct PublishedFileId_t
	{
		public ulong m_PublishedFileId;
	}

	// Result of creating a workshop item.
	public struct CreateItemResult_t
	{
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
	}
}
