/*
 * Starts the game host on a scene named by the first argument (HomeScene by default). It registers
 * scenes with the optional second argument, exits with code 2 for unknown names, and otherwise
 * runs on standard input.
 */
using System;
using System.Linq;
using UnityEngine;

namespace GameHost
{
    /// <summary>
    /// The start: dotnet run --project player -- [SCENE [ARG]] (HomeScene by default).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var scene = args.Length > 0 ? args[0] : "HomeScene";
            Scenes.Register(args.Length > 1 ? args[1] : null);
            if (!Engine.SceneNames.Contains(scene))
            {
                Console.Error.WriteLine($"Unknown scene {scene}; scenes: {string.Join(", ", Engine.SceneNames)}");
                // Exit code 2 marks an unknown scene, apart from the 0 returned after a normal
                // run.
                return 2;
            }
            Host.Run(scene, Console.In);
            return 0;
        }
    }
}
