// Turns the server's error answers into exceptions the menus can catch.
public static class CheckErrorResponse
{
    public const string ERROR_UNAUTHORIZED = "unauthorized";

    public static void CheckUnauthorizedException(string pError)
    {
        // Case-insensitive substring test: any error text containing "unauthorized" throws, and
        // null or empty text returns quietly.
        if (!string.IsNullOrEmpty(pError) && pError.ToLower().Contains(ERROR_UNAUTHORIZED))
            throw new UnauthorizedAccessException(pError);
    }
}

// The account's token is not (or no longer) accepted by the server.
public class UnauthorizedAccessException : System.Exception
{
    public UnauthorizedAccessException(string pMessage) : base(pMessage)
    {
    }
}
