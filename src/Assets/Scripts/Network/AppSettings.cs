// Settings of this build of the game.
public static class AppSettings
{
    public const string appName = "BabyCoding";

    // Address of the LearnApps server, ending with '/'; set at launch for the environment in use.
    public static string serverHost = "http://127.0.0.1:8080/";

    public static bool isAmazonBuild = false;
}
