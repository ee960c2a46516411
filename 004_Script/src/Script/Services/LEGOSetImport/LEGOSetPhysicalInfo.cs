/*
 * Holds a set's number together with its box weight and three box dimensions, all stored as
 * doubles.
 */
namespace Script.Services.LEGOSetImport
{
    public class LEGOSetPhysicalInfo
    {
        public string SetNumber { get; set; }
        public double BoxWeight { get; set; }
        public double BoxWidth { get; set; }
        public double BoxHeight { get; set; }
        public double BoxLength { get; set; }
    }
}
