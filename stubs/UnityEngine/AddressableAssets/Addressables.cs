// Stand-in for Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.*): loads complete
// in the frame loop's Update phase of the frame after the request (WaitForCompletion completes at once).
// A key the host registered (Addressables.RegisterAsset, host API) returns that asset; a key the host marked
// failing (Addressables.RegisterFailure) fails (Status Failed, OperationException set, Result default);
// any other key returns a blank placeholder of the asked type, made once per key and type (GameObject: a
// prefab from EngineLoop.NewPrefab; a component type: such a prefab carrying it; ScriptableObject types:
// CreateInstance; other assets: a new empty one), named after the key. Completed handlers added after
// completion run at once. EngineLoop.Reset forgets registrations, placeholders and pending loads.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

	public struct DownloadStatus
	{
		public long TotalBytes;
		public long DownloadedBytes;
		public bool IsDone;
		public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : (IsDone ? 1f : 0f);
	}

	// The operation behind a handle.
	internal sealed class AddressablesOperation
	{
		internal readonly string DebugName;
		internal readonly Type ResultType;
		internal AsyncOperationStatus Status;
		internal bool IsDone;
		internal object Result;
		internal Exception Exception;
		internal bool Released;
		internal int RequestFrame;
		internal Func<AddressablesOperation, object> Produce;
		readonly List<Action> m_Completed = new List<Action>();
		TaskCompletionSource<object> m_Tcs;

		internal AddressablesOperation(string debugName, Type resultType) { DebugName = debugName; ResultType = resultType; }

		internal Task<object> Task {
			get {
				if (m_Tcs == null) {
					m_Tcs = new TaskCompletionSource<object>();
					if (IsDone) m_Tcs.TrySetResult(Result);
				}
				return m_Tcs.Task;
			}
		}

		internal void OnCompleted(Action a) {
			if (a == null) return;
			if (IsDone) a(); else m_Completed.Add(a);
		}
		internal void RemoveCompleted(Action a) { m_Completed.Remove(a); }

		internal void Complete() {
			if (IsDone) return;
			try { Result = Produce?.Invoke(this); }
			catch (Exception e) { Exception = e; Result = null; }
			Status = Exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
			IsDone = true;
			m_Tcs?.TrySetResult(Result);
			var handlers = m_Completed.ToArray();
			m_Completed.Clear();
			foreach (var h in handlers) {
				try { h(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	public struct AsyncOperationHandle : IEquatable<AsyncOperationHandle>
	{
		internal readonly AddressablesOperation m_Op;
		internal AsyncOperationHandle(AddressablesOperation op) { m_Op = op; }

		public bool IsValid() => m_Op != null && !m_Op.Released;
		public bool IsDone => m_Op != null && m_Op.IsDone;
		public AsyncOperationStatus Status => m_Op?.Status ?? AsyncOperationStatus.None;
		public object Result => m_Op?.Result;
		public Exception OperationException => m_Op?.Exception;
		public float PercentComplete => IsDone ? 1f : 0f;
		public string DebugName => m_Op?.DebugName ?? "InvalidHandle";
		public Task<object> Task => m_Op?.Task ?? System.Threading.Tasks.Task.FromResult<object>(null);
		public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };
		public object WaitForCompletion() { m_Op?.Complete(); return Result; }
		public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(m_Op);

		public event Action<AsyncOperationHandle> Completed {
			add { var self = this; var v = value; m_Op?.OnCompleted(() => v(self)); }
			remove { }
		}

		public bool Equals(AsyncOperationHandle other) => ReferenceEquals(m_Op, other.m_Op);
		public override bool Equals(object obj) => obj is AsyncOperationHandle h && Equals(h);
		public override int GetHashCode() => m_Op?.GetHashCode() ?? 0;
	}

	public struct AsyncOperationHandle<TObject> : IEquatable<AsyncOperationHandle<TObject>>
	{
		internal readonly AddressablesOperation m_Op;
		internal AsyncOperationHandle(AddressablesOperation op) { m_Op = op; }

		public bool IsValid() => m_Op != null && !m_Op.Released;
		public bool IsDone => m_Op != null && m_Op.IsDone;
		public AsyncOperationStatus Status => m_Op?.Status ?? AsyncOperationStatus.None;
		public TObject Result => m_Op != null && m_Op.Result is TObject t ? t : default;
		public Exception OperationException => m_Op?.Exception;
		public float PercentComplete => IsDone ? 1f : 0f;
		public string DebugName => m_Op?.DebugName ?? "InvalidHandle";
		public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };
		public TObject WaitForCompletion() { m_Op?.Complete(); return Result; }

		public Task<TObject> Task {
			get {
				if (m_Op == null) return System.Threading.Tasks.Task.FromResult<TObject>(default);
				return m_Op.Task.ContinueWith(t => t.Result is TObject r ? r : default, TaskContinuationOptions.ExecuteSynchronously);
			}
		}

		// Handlers added after completion run at once.
		public event Action<AsyncOperationHandle<TObject>> Completed {
			add { var self = this; var v = value; m_Op?.OnCompleted(() => v(self)); }
			remove { }
		}
		public event Action<AsyncOperationHandle> CompletedTypeless {
			add { var self = new AsyncOperationHandle(m_Op); var v = value; m_Op?.OnCompleted(() => v(self)); }
			remove { }
		}

		public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle(h.m_Op);

		public bool Equals(AsyncOperationHandle<TObject> other) => ReferenceEquals(m_Op, other.m_Op);
		public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && Equals(h);
		public override int GetHashCode() => m_Op?.GetHashCode() ?? 0;
	}
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
	public interface IResourceLocation
	{
		string InternalId { get; }
		string PrimaryKey { get; }
		Type ResourceType { get; }
	}

	internal sealed class KeyLocation : IResourceLocation
	{
		public KeyLocation(string key, Type type) { InternalId = PrimaryKey = key; ResourceType = type; }
		public string InternalId { get; }
		public string PrimaryKey { get; }
		public Type ResourceType { get; }
		public override string ToString() => PrimaryKey;
	}
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
	public interface IResourceLocator
	{
		string LocatorId { get; }
		IEnumerable<object> Keys { get; }
		bool Locate(object key, Type type, out IList<IResourceLocation> locations);
	}
}

namespace UnityEngine.AddressableAssets
{
	public class InvalidKeyException : Exception
	{
		public object Key { get; }
		public Type Type { get; }
		public InvalidKeyException(object key, Type type) : base($"No Location found for Key={key}, Type={type}") { Key = key; Type = type; }
	}

	public enum MergeMode { None = 0, UseFirst = 0, Union = 1, Intersection = 2 }

	public static class Addressables
	{
		sealed class Locator : IResourceLocator
		{
			public string LocatorId => "AddressablesStandIn";
			public IEnumerable<object> Keys { get { foreach (var k in s_Registered.Keys) yield return k; } }
			public bool Locate(object key, Type type, out IList<IResourceLocation> locations) {
				var k = key?.ToString();
				if (k == null || s_Failing.Contains(k)) { locations = null; return false; }
				locations = new List<IResourceLocation> { new KeyLocation(k, type ?? typeof(object)) };
				return true;
			}
		}

		static readonly Dictionary<string, object> s_Registered = new Dictionary<string, object>();
		static readonly HashSet<string> s_Failing = new HashSet<string>();
		static readonly Dictionary<(string, Type), object> s_Placeholders = new Dictionary<(string, Type), object>();
		static readonly List<AddressablesOperation> s_Pending = new List<AddressablesOperation>();
		static readonly Locator s_Locator = new Locator();

		// ---- host API (not Unity's) ----
		public static void RegisterAsset(string key, object asset) { s_Registered[key] = asset; s_Failing.Remove(key); }
		public static void RegisterFailure(string key) { s_Failing.Add(key); s_Registered.Remove(key); }

		[ModuleInitializer]
		internal static void RegisterWithLoop() {
			EngineLoop.Update += CompletePending;
			EngineLoop.Resetting += () => { s_Registered.Clear(); s_Failing.Clear(); s_Placeholders.Clear(); s_Pending.Clear(); };
		}

		static void CompletePending() {
			int frame = Time.frameCount;
			var due = s_Pending.FindAll(op => op.RequestFrame < frame);
			s_Pending.RemoveAll(op => op.RequestFrame < frame);
			foreach (var op in due) op.Complete();
		}

		static AddressablesOperation Start(string debugName, Type type, Func<AddressablesOperation, object> produce) {
			var op = new AddressablesOperation(debugName, type) { Produce = produce, RequestFrame = Time.frameCount };
			s_Pending.Add(op);
			return op;
		}

		// ---- Unity API ----
		public static IResourceLocator ResourceLocators => s_Locator;
		public static string RuntimePath => "";

		public static AsyncOperationHandle<IResourceLocator> InitializeAsync() => InitializeAsync(true);
		public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle) =>
			new AsyncOperationHandle<IResourceLocator>(Start("InitializationOperation", typeof(IResourceLocator), _ => s_Locator));

		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) {
			string k = KeyOf(key);
			return new AsyncOperationHandle<TObject>(Start(k, typeof(TObject), _ => Resolve(k, typeof(TObject))));
		}
		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location) => LoadAssetAsync<TObject>(location.PrimaryKey);

		public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback) => LoadAssetsAsync(new[] { key }, callback, MergeMode.Union);
		public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IEnumerable<object> keys, Action<TObject> callback, MergeMode mode) {
			var list = new List<string>();
			foreach (var k in keys) list.Add(KeyOf(k));
			return new AsyncOperationHandle<IList<TObject>>(Start(string.Join(",", list), typeof(IList<TObject>), _ => {
				var results = new List<TObject>();
				foreach (var k in list) { var r = (TObject)Resolve(k, typeof(TObject)); results.Add(r); callback?.Invoke(r); }
				return (IList<TObject>)results;
			}));
		}

		public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null) {
			string k = KeyOf(key);
			return new AsyncOperationHandle<IList<IResourceLocation>>(Start(k, typeof(IList<IResourceLocation>), _ =>
				s_Locator.Locate(k, type, out var locs) ? locs : (IList<IResourceLocation>)new List<IResourceLocation>()));
		}

		public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true) {
			string k = KeyOf(key);
			return new AsyncOperationHandle<GameObject>(Start(k, typeof(GameObject), _ => {
				var prefab = (GameObject)Resolve(k, typeof(GameObject));
				return parent != null ? Object.Instantiate(prefab, parent, instantiateInWorldSpace) : Object.Instantiate(prefab);
			}));
		}
		public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true) {
			string k = KeyOf(key);
			return new AsyncOperationHandle<GameObject>(Start(k, typeof(GameObject), _ => {
				var prefab = (GameObject)Resolve(k, typeof(GameObject));
				return Object.Instantiate(prefab, position, rotation, parent);
			}));
		}
		public static bool ReleaseInstance(GameObject instance) {
			if (instance == null) return false;
			Object.Destroy(instance);
			return true;
		}
		public static void ReleaseInstance(AsyncOperationHandle handle) {
			if (handle.Result is GameObject go) Object.Destroy(go);
			Release(handle);
		}

		public static void Release<TObject>(TObject obj) { }
		public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);
		public static void Release(AsyncOperationHandle handle) {
			if (handle.m_Op == null) return;
			handle.m_Op.Released = true;
			s_Pending.Remove(handle.m_Op);
		}

		public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) =>
			new AsyncOperationHandle<long>(Start(KeyOf(key), typeof(long), _ => 0L));
		public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) =>
			new AsyncOperationHandle(Start(KeyOf(key), typeof(object), _ => null));

		static string KeyOf(object key) => key switch {
			null => throw new InvalidKeyException(null, typeof(object)),
			IResourceLocation l => l.PrimaryKey,
			_ => key.ToString(),
		};

		// The asset for a key: the registered one, a failure, or a blank placeholder of the type.
		static object Resolve(string key, Type type) {
			if (s_Failing.Contains(key)) throw new InvalidKeyException(key, type);
			if (s_Registered.TryGetValue(key, out var asset)) {
				if (asset != null && !type.IsInstanceOfType(asset)) {
					if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) {
						var c = go.GetComponent(type);
						if (c != null) return c;
					}
					throw new InvalidKeyException(key, type);
				}
				return asset;
			}
			if (s_Placeholders.TryGetValue((key, type), out var existing) && !(existing is Object o && o == null)) return existing;
			var made = MakePlaceholder(key, type);
			s_Placeholders[(key, type)] = made;
			return made;
		}

		static object MakePlaceholder(string key, Type type) {
			if (type == typeof(GameObject) || type == typeof(Object) || type == typeof(object)) return EngineLoop.NewPrefab(key);
			if (typeof(Component).IsAssignableFrom(type)) {
				var prefab = EngineLoop.NewPrefab(key);
				return prefab.GetComponent(type) ?? prefab.AddComponent(type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				var so = ScriptableObject.CreateInstance(type);
				so.name = key;
				return so;
			}
			if (type.IsAbstract || type.IsInterface) throw new InvalidKeyException(key, type);
			var obj = Activator.CreateInstance(type, nonPublic: true);
			if (obj is Object uo) uo.name = key;
			return obj;
		}
	}
}
