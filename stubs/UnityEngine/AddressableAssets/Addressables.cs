// Stand-in for Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations):
// loads complete in the frame loop's Update phase of the frame after the request. A key the host registered
// (Addressables.RegisterAsset, host API) returns that asset; a key the host marked failing
// (Addressables.RegisterFailure) fails (Status Failed, OperationException an InvalidKeyException, Result
// default); any other key returns a blank placeholder of the asked type, made once per key and type
// (GameObject: a prefab from EngineLoop.NewPrefab; a component type: such a prefab carrying it;
// ScriptableObject types: CreateInstance; other assets: a new empty one), named after the key.
// EngineLoop.Reset forgets registrations, placeholders and pending loads.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

	// The operation behind a handle.
	internal sealed class AddressablesOperation
	{
		internal AsyncOperationStatus Status;
		internal bool IsDone;
		internal object Result;
		internal Exception Exception;
		internal int RequestFrame;
		internal Func<object> Produce;
		readonly TaskCompletionSource<object> m_Tcs = new TaskCompletionSource<object>();

		internal Task<object> Task => m_Tcs.Task;

		internal void Complete() {
			if (IsDone) return;
			try { Result = Produce(); }
			catch (Exception e) { Exception = e; Result = null; }
			Status = Exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
			IsDone = true;
			m_Tcs.TrySetResult(Result);
		}
	}

	public struct AsyncOperationHandle<TObject>
	{
		internal readonly AddressablesOperation m_Op;
		internal AsyncOperationHandle(AddressablesOperation op) { m_Op = op; }

		public bool IsDone => m_Op != null && m_Op.IsDone;
		public AsyncOperationStatus Status => m_Op?.Status ?? AsyncOperationStatus.None;
		public TObject Result => m_Op != null && m_Op.Result is TObject t ? t : default;
		public Exception OperationException => m_Op?.Exception;

		// Completes with the result (default on failure), as Addressables' Task does.
		public Task<TObject> Task => m_Op == null ? System.Threading.Tasks.Task.FromResult<TObject>(default)
			: m_Op.Task.ContinueWith(t => t.Result is TObject r ? r : default, TaskContinuationOptions.ExecuteSynchronously);
	}
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
	public interface IResourceLocator
	{
		string LocatorId { get; }
	}
}

namespace UnityEngine.AddressableAssets
{
	public class InvalidKeyException : Exception
	{
		internal InvalidKeyException() { }
	}

	public static class Addressables
	{
		sealed class Locator : IResourceLocator { public string LocatorId => "AddressablesStandIn"; }

		static readonly Dictionary<string, object> s_Registered = new Dictionary<string, object>();
		static readonly HashSet<string> s_Failing = new HashSet<string>();
		static readonly Dictionary<(string, Type), object> s_Placeholders = new Dictionary<(string, Type), object>();
		static readonly List<AddressablesOperation> s_Pending = new List<AddressablesOperation>();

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

		static AsyncOperationHandle<T> Start<T>(Func<object> produce) {
			var op = new AddressablesOperation { Produce = produce, RequestFrame = Time.frameCount };
			s_Pending.Add(op);
			return new AsyncOperationHandle<T>(op);
		}

		// ---- Unity API ----
		public static AsyncOperationHandle<IResourceLocator> InitializeAsync() => Start<IResourceLocator>(() => new Locator());

		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) {
			if (key == null) throw new InvalidKeyException();
			string k = key.ToString();
			return Start<TObject>(() => Resolve(k, typeof(TObject)));
		}

		public static void Release<TObject>(AsyncOperationHandle<TObject> handle) {
			if (handle.m_Op == null) return;
			s_Pending.Remove(handle.m_Op);
		}

		// The asset for a key: the registered one, a failure, or a blank placeholder of the type.
		static object Resolve(string key, Type type) {
			if (s_Failing.Contains(key)) throw new InvalidKeyException();
			if (s_Registered.TryGetValue(key, out var asset)) {
				if (asset == null || type.IsInstanceOfType(asset)) return asset;
				if (asset is GameObject go && typeof(Component).IsAssignableFrom(type) && go.GetComponent(type) is Component c) return c;
				throw new InvalidKeyException();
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
			if (type.IsAbstract || type.IsInterface) throw new InvalidKeyException();
			var obj = Activator.CreateInstance(type, nonPublic: true);
			if (obj is Object uo) uo.name = key;
			return obj;
		}
	}
}
