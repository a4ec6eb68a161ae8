namespace ZendeVik.NightConsole
{
    /// <summary>
    /// Console settings; the version is shown in the console's header.
    /// </summary>
    public class NightConsoleSettings
    {
        public string Version { get; } = "1.0.0";
    }
}
