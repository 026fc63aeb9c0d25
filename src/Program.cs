/*
 * Entry point: creates the game, runs it, then disposes it.
 */
namespace PlayWithYourPeas
{
    static class Program
    {
        static void Main()
        {
            using (PeasGame game = new PeasGame())
            {
                game.Run();
            }
        }
    }
}
