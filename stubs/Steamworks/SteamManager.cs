// Stand-in for the Steamworks.NET SteamManager component (global namespace): Steam is always
// initialized (local sign-in, no client). Host API: SetOverlayActive raises GameOverlayActivated_t.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	internal SteamManager() { } // reached by reflection (AddComponent)

	public static bool Initialized => true;

	/// <summary>Host API: the Steam overlay opened or closed; handlers run at once.</summary>
	public static void SetOverlayActive(bool active)
	{
		Callback<GameOverlayActivated_t>.Raise(new GameOverlayActivated_t { m_bActive = active ? (byte)1 : (byte)0 });
	}
}
