/*
 * Holds the banner visibility flag as a value type whose equality and hash rest on that single
 * bool.
 */
namespace Script.Preference
{
    public struct TutorialBannerPreferencesData
    {
        public bool ShowBanner  { get; set; }
        public bool Equals(TutorialBannerPreferencesData other)
        {
            return ShowBanner == other.ShowBanner;
        }

        public override bool Equals(object obj)
        {
            return obj is TutorialBannerPreferencesData other && Equals(other);
        }

        public override int GetHashCode()
        {
            // A bool hashes to 1 for true and 0 for false, so the two possible snapshots hash
            // differently.
            return ShowBanner.GetHashCode();
        }
    }
}
