// The start: does Unity's part. It points the engine stand-in at Resources/, makes the scene's one
// root object with Initializer on it (a scene names its scripts by type name) and runs frames
// until it is stopped, or for --frames N. The engine prints the log to the console.
using System;
using System.IO;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        int frames = -1;
        int i = Array.IndexOf(args, "--frames");
        if (i >= 0 && i + 1 < args.Length) frames = int.Parse(args[i + 1]);
        EngineHost.Init(FindRepoFolder("Resources"));
        GameObject root = new GameObject("Initializer");
        root.AddComponent(Type.GetType("Initializer, Game", true));
        for (int f = 0; frames < 0 || f < frames; f++) EngineHost.Step();
        return 0;
    }

    static string FindRepoFolder(string name)
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, name)) && Directory.Exists(Path.Combine(d.FullName, "src")))
                    return Path.Combine(d.FullName, name);
        throw new DirectoryNotFoundException(name);
    }
}
