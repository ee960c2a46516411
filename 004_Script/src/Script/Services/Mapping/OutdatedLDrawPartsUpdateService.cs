/*
 * Finds parts whose LDraw name now maps to a different LDraw name and renames them.
 * ContainsOutdatedParts builds a map from old names to new ones, and ReplaceOutdatedParts applies
 * that map to a file's parts.
 */
using System.Collections.Generic;
using System.Linq;

namespace Script.Services.Mapping
{
    public class OutdatedLDrawPartsUpdateService : IOutdatedLDrawPartsUpdateService
    {
        private IPartInfoMapper _partInfoMapper;

        public OutdatedLDrawPartsUpdateService(IPartInfoMapper partInfoMapper)
        {
            _partInfoMapper = partInfoMapper;
        }

        public bool ContainsOutdatedParts(LDrawFile lDrawFile, out Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic)
        {
            // The out map is always assigned, so a file with no submodels returns false along with
            // an empty map.
            outdatedPartNameToUpToDatePartNameDic = new Dictionary<string, string>();

            if (lDrawFile.SubModels.Count == 0)
            {
                return false;
            }

            foreach (var model in lDrawFile.SubModels)
            {
                foreach (var part in model.SubLDrawPartsList)
                {
                    if (part.Model.IsBLItem)
                    {
                        var outdatedLdrawItemNo = part.Model.OriginalFilenameIfExist;
                        // Round-trips the name: the old LDraw name goes to its first BL item, and
                        // that item goes back to its first LDraw name. If 3001a maps to BL 3001
                        // and back to 3001, the entry 3001a to 3001 is recorded. Repeated names
                        // overwrite the same key.
                        var blItemNo = _partInfoMapper.GetFirstMappingInfoFromLDraw(outdatedLdrawItemNo).blItemNo;
                        var ldrawItemNo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(blItemNo).ldrawItemNo;
                        if (ldrawItemNo != part.Model.OriginalFilenameIfExist)
                        {
                            outdatedPartNameToUpToDatePartNameDic[part.Model.OriginalFilenameIfExist] = ldrawItemNo;
                        }
                    }
                }
            }

            return outdatedPartNameToUpToDatePartNameDic.Count != 0;
        }

        public void ReplaceOutdatedParts(LDrawFile lDrawFile, Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic)
        {
            foreach (var model in lDrawFile.SubModels)
            {
                foreach (var step in model.Steps)
                {
                    // Walks the step primitives rather than the part list scanned above, and
                    // touches only LDrawPart entries that are BL items.
                    foreach (var part in step.SubPrimitives.Where((x) => x is LDrawPart))
                    {
                        var p = (LDrawPart)part;

                        if (!p.Model.IsBLItem)
                        {
                            continue;
                        }

                        if (outdatedPartNameToUpToDatePartNameDic.TryGetValue(p.Model.OriginalFilenameIfExist, out var upToDateLDrawItemNo))
                        {
                            // Modified flexible or assembly bricks keep their model and change
                            // only its OriginalFilename; other parts get the new PartName and have
                            // their Model set to null.
                            if (p.Model.IsModifiedFlexibleOrAssemblyBrick)
                            {
                                p.Model.OriginalFilename = upToDateLDrawItemNo;
                            }
                            else
                            {
                                p.PartName = upToDateLDrawItemNo;
                                p.Model = null;
                            }
                        } 
                    }
                }
            }
        }
    }
}
