// Stand-in for the Unity player: creates the first scene's one GameObject "Game" with the game's start component,
// runs a first frame, then reads commands from standard input, one a line, until quit or the end of input.
using System;
using UnityEngine;

namespace UnityPlayer
{
    public static class Program
    {
        public static void Main()
        {
            new GameObject("Game").AddComponent<PRIDALIN.DQ2.Game>();
            var runner = new CommandRunner(Console.Out);
            runner.RunFrames(runner.FrameTime);
            string line;
            while ((line = Console.ReadLine()) != null && runner.Run(line)) { }
        }
    }
}
