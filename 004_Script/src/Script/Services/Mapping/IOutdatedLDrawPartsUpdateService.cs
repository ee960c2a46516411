/*
 * Detects outdated part names in an LDrawFile and reports an old-to-current name map, which
 * ReplaceOutdatedParts accepts to rewrite them.
 */
using System.Collections.Generic;

namespace Script.Services.Mapping
{
    public interface IOutdatedLDrawPartsUpdateService
    {
        bool ContainsOutdatedParts(LDrawFile lDrawFile, out Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic);
        void ReplaceOutdatedParts(LDrawFile lDrawFile, Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic);
    }
}
