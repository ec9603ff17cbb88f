using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Save;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class ScratchB2Tests : EngineTest
	{
		readonly ITestOutputHelper _out;
		public ScratchB2Tests(ITestOutputHelper o) { _out = o; }

		[Fact]
		public void Boot()
		{
			SceneManager.RegisterSceneBuilder("Boot", s => {
				var go = new GameObject("Boot");
				var bi = go.AddComponent<BuildInfo>(); bi.version = "t1";
				var ss = go.AddComponent<SaveSystem>(); ss.buildInfoPrefab = bi;
				var st = go.AddComponent<StartupSequence>(); st.saveSystem = ss;
			});
			SceneManager.RegisterSceneBuilder("Main", s => { new GameObject("MainRoot"); });
			SceneManager.LoadScene("Boot");
			bool ok=false;
			var sw=System.Diagnostics.Stopwatch.StartNew(); for (int i=0;i<2000;i++){ EngineLoop.RunFrame(); if(i%100==0)System.Threading.Thread.Sleep(0); else continue; var ss=SaveSystem.Instance; _out.WriteLine(sw.ElapsedMilliseconds+" "+i+" ready="+(ss!=null&&ss.IsReady)+" prog="+(ss!=null&&ss.HasLoadedProgressSave)+" set="+(ss!=null&&ss.HasLoadedSettingsSave)+" scene="+SceneManager.GetActiveScene().name+" pm="+Welbelor.Platform.PlatformManager.Initialized);}
			_out.WriteLine("ok=" + ok + " frame=" + Time.frameCount + " ex=" + EngineLoop.LoggedExceptions.Count);
			foreach (var e in EngineLoop.LoggedExceptions) _out.WriteLine(e.ToString());
			EngineLoop.Run(10);
			foreach (var f in Directory.GetFiles(DataPath, "*", SearchOption.AllDirectories)) _out.WriteLine(f);
		}
	}
}
