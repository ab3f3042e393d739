/*
 * Entry point: runs one BlocktGame and disposes it once Run returns.
 */
namespace Blockt
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (BlocktGame game = new BlocktGame())
            {
                game.Run();
            }
        }
    }
}
