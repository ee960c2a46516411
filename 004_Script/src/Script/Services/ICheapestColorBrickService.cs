using System.Collections.Generic;

namespace Script.Services
{
    /// <summary>
    /// Colours are int codes keyed by LDrawPart. A dictionary returned by GetCheapestColorForBricks
    /// has exactly the shape that the dictionary overload of ChangeBricksToCheapestColor accepts.
    /// </summary>
    public interface ICheapestColorBrickService
    {
        /// <summary>
        /// Loads the list of LDrawParts from pab file and changes bricks to their cheapest color
        /// </summary>
        void ChangeBricksToCheapestColor(List<LDrawPart> parts);

        /// <summary>
        /// Loads the LDrawParts from pab file and changes bricks to their cheapest color
        /// </summary>
        /// <param name="partToColorDic">PartToColorDic. colors will be changed to cheapest color</param>
        void ChangeBricksToCheapestColor(Dictionary<LDrawPart, int> partToColorDic);

        /// <summary>
        /// For each brick selects the most inexpensive color and returns the dic with the new colors
        /// </summary>
        /// <param name="parts"> parts to find the most cheapest color </param>
        /// <returns>
        /// partToColorDic, key: LDrawPart, value: The most inexpensive color of the part. For example if partToColorDic[partA] = 3, the most inexpensive color of the partA is 3
        /// </returns>
        Dictionary<LDrawPart, int> GetCheapestColorForBricks(List<LDrawPart> parts);
    }
}
