using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PriviNex.PartUtils {
    /// <summary>
    /// One colour issue row: a part, or a group of same-model parts in one colour, with the colour
    /// suggested for it and the colour the user picked. Count is how many times parts were added.
    /// </summary>
    public class PartManipulator {
        public readonly HashSet<LDrawPart> _partSet = new HashSet<LDrawPart>();
        LDrawPart _firstPart;

        public PartManipulator(LDrawPart part, int suggestedColor) {
            _firstPart = part;
            SrcColor = part.ColorCode;
            SuggestedColor = suggestedColor;
            DstColor = suggestedColor;
            Add(part, 1);
        }

        public int Count { get; set; }
        public int SrcColor { get; }
        public int SuggestedColor { get; }
        public int DstColor { get; set; }

        public LDrawPart FirstPart {
            get {
                if (!_partSet.Contains(_firstPart) && _partSet.Count > 0) _firstPart = _partSet.First();
                return _firstPart;
            }
        }

        public bool IsGroup => _partSet.Count > 1;

        /// <summary>
        /// Set while the validator reports this row as an issue.
        /// </summary>
        public bool IsInvalidColor { get; set; }

        public string ModelName => Path.GetFileNameWithoutExtension(FirstPart.Model.OriginalFilenameIfExist);

        public Script.BLObjects.BLBrickMetaInfo Info {
            get {
                var partInfo = FirstPart.Model?.PartInfo;
                return partInfo == null ? null : BLBrickMetaInfoManager.Instance?.GetMetaInfo(partInfo.blItemNo);
            }
        }

        public void Add(LDrawPart part, int count) {
            _partSet.Add(part);
            Count += count;
        }

        public void Remove(LDrawPart part, int count) {
            _partSet.Remove(part);
            Count -= count;
        }

        public void Merge(PartManipulator other) {
            _partSet.UnionWith(other._partSet);
            Count += other.Count;
        }
    }
}
