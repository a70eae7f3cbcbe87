// Stand-in for the GOG Galaxy SDK (Galaxy.Api): sign-in succeeds as a local user, stats and achievements are kept in memory, no DLC is installed (a test may add one to Apps().owned).
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
	public enum ListenerType
	{
		AUTH,
		USER_STATS_AND_ACHIEVEMENTS_RETRIEVE,
	}

	public class GalaxyID
	{
		private readonly ulong _id;

		internal GalaxyID(ulong id) {
			_id = id;
		}

		public override string ToString() {
			return _id.ToString();
		}
	}

	//--------------------------------------------------------------
	// Listeners: each is told of results in ProcessData, under the type it was registered with.

	public class IGalaxyListener : IDisposable
	{
		public void Dispose() {
			GalaxyInstance.registrar.Unregister(this);
		}
	}

	public abstract class IAuthListener : IGalaxyListener
	{
		public enum FailureReason
		{
		}

		public abstract void OnAuthSuccess();
		public abstract void OnAuthFailure(FailureReason failureReason);
		public abstract void OnAuthLost();
	}

	public abstract class IUserStatsAndAchievementsRetrieveListener : IGalaxyListener
	{
		public enum FailureReason
		{
			FAILURE_REASON_UNDEFINED,
		}

		public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
		public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
	}

	public class GalaxyListenerRegistrar
	{
		private readonly Dictionary<uint, List<IGalaxyListener>> _listeners = new Dictionary<uint, List<IGalaxyListener>>();

		public void Register(uint listenerType, IGalaxyListener listener) {
			if (!_listeners.TryGetValue(listenerType, out var list)) {
				_listeners[listenerType] = list = new List<IGalaxyListener>();
			}
			list.Add(listener);
		}

		internal void Unregister(IGalaxyListener listener) {
			foreach (var list in _listeners.Values) {
				list.Remove(listener);
			}
		}

		internal void Clear() {
			_listeners.Clear();
		}

		internal List<T> Find<T>(ListenerType type) where T : IGalaxyListener {
			var result = new List<T>();
			if (_listeners.TryGetValue((uint)type, out var list)) {
				foreach (var listener in list) {
					if (listener is T t) result.Add(t);
				}
			}
			return result;
		}
	}

	//--------------------------------------------------------------
	// Interfaces returned by GalaxyInstance.

	public class GalaxyUser
	{
		// Signing in always succeeds as the local user; listeners hear of it in the next ProcessData.
		public void SignIn() {
			GalaxyInstance.Post(() => {
				GalaxyInstance.signedIn = true;
				foreach (var l in GalaxyInstance.registrar.Find<IAuthListener>(ListenerType.AUTH)) {
					l.OnAuthSuccess();
				}
			});
		}
	}

	public class GalaxyStats
	{
		private class Achievement
		{
			public bool unlocked;
			public uint time;
		}

		private readonly Dictionary<string, Achievement> _achievements = new Dictionary<string, Achievement>();

		// Stats come from memory, so the retrieval succeeds once the user is signed in.
		public void RequestUserStatsAndAchievements() {
			GalaxyInstance.Post(() => {
				foreach (var l in GalaxyInstance.registrar.Find<IUserStatsAndAchievementsRetrieveListener>(ListenerType.USER_STATS_AND_ACHIEVEMENTS_RETRIEVE)) {
					if (GalaxyInstance.signedIn) {
						l.OnUserStatsAndAchievementsRetrieveSuccess(GalaxyInstance.localUser);
					} else {
						l.OnUserStatsAndAchievementsRetrieveFailure(GalaxyInstance.localUser, IUserStatsAndAchievementsRetrieveListener.FailureReason.FAILURE_REASON_UNDEFINED);
					}
				}
			});
		}

		public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime) {
			if (_achievements.TryGetValue(name, out var a)) {
				unlocked = a.unlocked;
				unlockTime = a.time;
			} else {
				unlocked = false;
				unlockTime = 0;
			}
		}

		public void SetAchievement(string name) {
			_achievements[name] = new Achievement { unlocked = true, time = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
		}

		// Achievements live only in memory, so there is nothing to send.
		public void StoreStatsAndAchievements() {
		}

		public void ResetStatsAndAchievements() {
			_achievements.Clear();
		}

		// There are no server-side definitions, so an achievement is shown by its key.
		public string GetAchievementDisplayName(string name) {
			return name;
		}

		public string GetAchievementDescription(string name) {
			return "";
		}
	}

	public class GalaxyApps
	{
		// Ids of the DLCs owned: none; only a test adds to it.
		public readonly HashSet<ulong> owned = new HashSet<ulong>();

		public bool IsDlcInstalled(ulong productID) {
			return owned.Contains(productID);
		}
	}

	//--------------------------------------------------------------

	public static class GalaxyInstance
	{
		internal static readonly GalaxyListenerRegistrar registrar = new GalaxyListenerRegistrar();
		internal static readonly GalaxyID localUser = new GalaxyID(1);
		internal static bool signedIn;

		private static readonly GalaxyUser _user = new GalaxyUser();
		private static readonly GalaxyStats _stats = new GalaxyStats();
		private static readonly GalaxyApps _apps = new GalaxyApps();
		private static readonly Queue<Action> _pending = new Queue<Action>();

		public static void Init(string clientID, string clientSecret) {
		}

		public static void Shutdown() {
			_pending.Clear();
			registrar.Clear();
			signedIn = false;
		}

		// Delivers the results of earlier requests to the registered listeners.
		public static void ProcessData() {
			int n = _pending.Count;
			for (int i = 0; i < n; i++) {
				_pending.Dequeue()();
			}
		}

		internal static void Post(Action callback) {
			_pending.Enqueue(callback);
		}

		public static GalaxyListenerRegistrar ListenerRegistrar() {
			return registrar;
		}

		public static GalaxyUser User() {
			return _user;
		}

		public static GalaxyStats Stats() {
			return _stats;
		}

		public static GalaxyApps Apps() {
			return _apps;
		}
	}
}
