namespace Core.Logging;

/// <summary>
/// Facts about the platform the library runs on.
/// </summary>
internal static class AppEnvironment
{
    public static bool IsMobile => OperatingSystem.IsAndroid() || OperatingSystem.IsIOS();

    public static string DeviceName => Environment.MachineName;
}
