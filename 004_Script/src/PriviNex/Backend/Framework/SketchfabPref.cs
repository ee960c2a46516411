namespace PriviNex.Backend.Framework
{
    /// <summary>
    /// The Sketchfab export's preferences: the user's Sketchfab API token, empty while signed out.
    /// </summary>
    public class SketchfabPref : KeyValuePreferences
    {
        public SketchfabPref() : base("Sketchfab")
        {
            ApiToken = GetPlayerPrefString("ApiToken", "");
        }

        public string ApiToken { get; set; }

        public void flush() => SetPlayerPrefString("ApiToken", ApiToken);
    }
}
