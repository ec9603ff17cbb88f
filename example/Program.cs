// The start: plays Unity's part (registers the scenes' builders, loads the boot scene, runs the frame loop).
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 && int.TryParse(args[0], out int n) ? n : 600;
		EngineLoop.Run(frames);
		return 0;
	}
}
