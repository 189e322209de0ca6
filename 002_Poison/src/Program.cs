/*
 * Entry point: creates the game, runs its loop, and disposes it when Main returns.
 */
using System;

namespace Poison
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            using var game = new PoisonGame();

            game.Run();
        }
    }
}
