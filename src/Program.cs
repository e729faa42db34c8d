namespace ld24
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (AstronomicalAffray game = new AstronomicalAffray())
            {
                game.Run();
            }
        }
    }
#endif
}
