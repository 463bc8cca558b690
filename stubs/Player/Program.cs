// Stand-in for the Unity player: parses the player options, boots the game through the engine stand-in, runs frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

static class Program
{
    static int Main(string[] args)
    {
        int frames = -1;
        string keys = null, data = null, scene = "Boot";
        bool screen = false;
        var at = new HashSet<int>();
        // Unknown arguments are the game's: it reads them with Environment.GetCommandLineArgs().
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--keys": keys = args[++i]; break;
                case "--screen": screen = true; break;
                case "--screen-at": at.UnionWith(args[++i].Split(',').Select(int.Parse)); break;
                case "--data": data = args[++i]; break;
                case "--scene": scene = args[++i]; break;
            }
        Boot.Start(Assembly.Load("Assembly-CSharp"), data, scene);
        if (keys != null) Keys.Script(File.ReadAllLines(keys));
        for (int f = 1; frames < 0 || f <= frames; f++)
        {
            Boot.Step();
            if (at.Contains(f)) Console.Write(Boot.Screen());
            if (Boot.ExitCode != null) break;
        }
        if (screen) Console.Write(Boot.Screen());
        return Boot.ExitCode ?? 0;
    }
}
