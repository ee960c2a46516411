/*
 * Holds a set's number together with the URLs of its main, instruction and box images.
 */
namespace Script.Services.LEGOSetImport
{
    public class LEGOSetImages
    {
        public string SetNumber { get; set; }
        public string MainImageURL { get; set; }
        public string InstructionImageURL { get; set; }
        public string BoxImageURL { get; set; }
    }
}
