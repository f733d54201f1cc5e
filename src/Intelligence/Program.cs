/*
 * Entry point: creates the game, runs its loop, then disposes it.
 */
#region Using Statements
#endregion

namespace Intelligence
{
    static class Program
    {

        static void Main(string[] args)
        {
            using (Main game = new Main())
            {
                game.Run();
            }
        }
    }
}
