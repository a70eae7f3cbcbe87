// Stand-in for the Unity engine's player: builds the scene and carries out typed commands.
// Commands come from the file named as the first argument, or from standard input, until the
// input ends or the game quits.
using System;
using System.IO;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            Scene.Build();
            // A second of frames, so the game has started before the first command.
            Console.Write(Host.RunFrames(30));
            string line;
            while (!Engine.quitRequested && (line = input.ReadLine()) != null)
                Console.Write(Host.Execute(line));
        }
    }
}
