namespace Studio.LEGOAPI.Models
{
    /// <summary>
    /// One booklet of a set's building instructions: its cover image and the file to open.
    /// </summary>
    public class BuildingInstructionFile
    {
        public string CoverUrl { get; set; }
        public string FileUrl { get; set; }
    }
}
