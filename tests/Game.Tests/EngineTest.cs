using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Base of the tests: a fresh engine world and an empty persistent-data folder per test.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string DataPath;

		protected EngineTest()
		{
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
			EngineLoop.Reset();
			// The game's statics start as in a fresh run.
			PlayerInput.inputFrozen = false;
			PlayerInput.inputFrozenByMenu = false;
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
