namespace Studio.NorveVik
{
    public static class NorveVikClient
    {
        /// <summary>
        /// Where the satisfaction survey is answered.
        /// </summary>
        public static string NPSSurveyURL { get; set; } = "http://127.0.0.1/nps-survey";

        public static string GetNPSSurveyURL()
        {
            return NPSSurveyURL;
        }
    }
}
