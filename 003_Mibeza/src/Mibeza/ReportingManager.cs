namespace Mibeza
{
    /// <summary>
    /// Holds the reporting back end that the app registers at start (e.g. FENRATRAReporting);
    /// Handler is null until then.
    /// </summary>
    public static class ReportingManager
    {
        public static IReporting Handler { get; private set; }

        public static void RegisterHandler(IReporting handler)
        {
            Handler = handler;
        }
    }
}
