// Stand-in for Steamworks.NET (SteamUser, SteamApps, SteamUtils, SteamUserStats, Callback<T> and the
// callback structs): a local sign-in with no network. The user id comes from a hash of the OS user
// name, the language is "english", achievements are kept in memory, and callbacks queued by
// RequestCurrentStats/StoreStats are raised a frame later (EngineLoop.Update), as the Steam client
// would raise them from SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultOK = 1,
	}

	public struct AppId_t
	{
		internal uint m_AppId;

		internal AppId_t(uint value)
		{
			m_AppId = value;
		}

		public override string ToString() => m_AppId.ToString();
	}

	public struct CSteamID
	{
		internal ulong m_SteamID;

		internal CSteamID(ulong id)
		{
			m_SteamID = id;
		}

		public override string ToString() => m_SteamID.ToString();
	}

	public struct CGameID
	{
		internal ulong m_GameID;

		public CGameID(ulong id)
		{
			m_GameID = id;
		}

		public CGameID(AppId_t appId)
		{
			m_GameID = appId.m_AppId;
		}

		public static explicit operator ulong(CGameID that) => that.m_GameID;

		public override string ToString() => m_GameID.ToString();
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
	}

	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	/// <summary>A registered handler for the callback struct T.</summary>
	public sealed class Callback<T> : IDisposable
	{
		public delegate void DispatchDelegate(T param);

		private static readonly List<Callback<T>> _registered = new List<Callback<T>>();
		private DispatchDelegate _func;

		private Callback(DispatchDelegate func)
		{
			_func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T>(func);
			lock (_registered)
			{
				_registered.Add(callback);
			}
			SteamCallbacks.RegisterClear(Clear);
			return callback;
		}

		public void Dispose()
		{
			lock (_registered)
			{
				_registered.Remove(this);
			}
		}

		internal static void Raise(T param)
		{
			Callback<T>[] handlers;
			lock (_registered)
			{
				handlers = _registered.ToArray();
			}
			foreach (Callback<T> handler in handlers)
			{
				handler._func?.Invoke(param);
			}
		}

		private static void Clear()
		{
			lock (_registered)
			{
				_registered.Clear();
			}
		}
	}

	/// <summary>
	/// Queue of callbacks raised once per frame, each in the frame after the one it was posted in (so
	/// a caller that posts from a worker thread has set up its wait before the handler runs); cleared
	/// on EngineLoop.Reset.
	/// </summary>
	internal static class SteamCallbacks
	{
		private static readonly List<(long frame, Action raise)> _pending = new List<(long, Action)>();
		private static readonly HashSet<Action> _clears = new HashSet<Action>();
		private static long _frame;

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Init()
		{
			EngineLoop.Update += RunCallbacks;
			EngineLoop.Resetting += Reset;
		}

		internal static void Post<T>(T param)
		{
			lock (_pending)
			{
				_pending.Add((_frame, () => Callback<T>.Raise(param)));
			}
		}

		internal static void RegisterClear(Action clear)
		{
			lock (_clears)
			{
				_clears.Add(clear);
			}
		}

		private static void RunCallbacks()
		{
			List<Action> due = new List<Action>();
			lock (_pending)
			{
				_frame++;
				for (int i = 0; i < _pending.Count; i++)
				{
					if (_pending[i].frame < _frame - 1)
					{
						due.Add(_pending[i].raise);
						_pending.RemoveAt(i--);
					}
				}
			}
			foreach (Action raise in due)
			{
				raise();
			}
		}

		private static void Reset()
		{
			lock (_pending)
			{
				_pending.Clear();
			}
			Action[] clears;
			lock (_clears)
			{
				clears = new Action[_clears.Count];
				_clears.CopyTo(clears);
			}
			foreach (Action clear in clears)
			{
				clear();
			}
			SteamUserStats.Clear();
		}
	}

	public static class SteamUser
	{
		/// <summary>An individual-account id derived from the OS user name (FNV-1a hash).</summary>
		public static CSteamID GetSteamID()
		{
			uint hash = 2166136261;
			foreach (char c in Environment.UserName ?? string.Empty)
			{
				hash = (hash ^ c) * 16777619;
			}
			return new CSteamID(76561197960265728UL + hash);
		}
	}

	public static class SteamApps
	{
		public static string GetCurrentGameLanguage()
		{
			return "english";
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return new AppId_t(480);
		}
	}

	public static class SteamUserStats
	{
		private static readonly HashSet<string> _achieved = new HashSet<string>();
		private static readonly List<string> _unstored = new List<string>();

		public static bool RequestCurrentStats()
		{
			SteamCallbacks.Post(new UserStatsReceived_t
			{
				m_nGameID = SteamUtils.GetAppID().m_AppId,
				m_eResult = EResult.k_EResultOK,
			});
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			if (string.IsNullOrEmpty(pchName))
			{
				return false;
			}
			lock (_achieved)
			{
				if (_achieved.Add(pchName))
				{
					_unstored.Add(pchName);
				}
			}
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			lock (_achieved)
			{
				pbAchieved = pchName != null && _achieved.Contains(pchName);
			}
			return !string.IsNullOrEmpty(pchName);
		}

		/// <summary>Raises UserAchievementStored_t (next frame) for each achievement set since the last call.</summary>
		public static bool StoreStats()
		{
			string[] stored;
			lock (_achieved)
			{
				stored = _unstored.ToArray();
				_unstored.Clear();
			}
			foreach (string name in stored)
			{
				SteamCallbacks.Post(new UserAchievementStored_t
				{
					m_nGameID = SteamUtils.GetAppID().m_AppId,
					m_rgchAchievementName = name,
				});
			}
			return true;
		}

		internal static void Clear()
		{
			lock (_achieved)
			{
				_achieved.Clear();
				_unstored.Clear();
			}
		}
	}
}
