// Stand-in for the outside Mobile.LocalizedStrings assembly: the two strings the library shows,
// in plain English.
namespace Mobile.LocalizedStrings
{
    public static class MobileStrings
    {
        public static string ConnectionError => "Cannot connect to the server.";

        public static string ConnectionErrorWithSuggestion => "Cannot connect to the server. Check your internet connection and try again.";
    }
}
