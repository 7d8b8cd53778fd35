// The host: plays the engine's part for the game's scripts. It starts empty; the start issue fills it.
namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
