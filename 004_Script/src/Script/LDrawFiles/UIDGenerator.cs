using System.Collections.Generic;

namespace Script.LDrawFiles
{
    /// <summary>
    /// Gives every part of one file a UID no other part of that file has. A UID read from the file
    /// is kept unless another part already holds it.
    /// </summary>
    public class UIDGenerator : IUIDGenerator
    {
        private readonly object _syncRoot = new object();
        private readonly Dictionary<long, LDrawPart> _partByUID = new Dictionary<long, LDrawPart>();
        private long _lastUID;

        public void AssignUID(LDrawModel model)
        {
            foreach (var step in model.Steps)
                AssignUID(step);
        }

        public void AssignUID(LDrawStep step)
        {
            step.UIDGeneratorInstance = this;
            foreach (var primitive in step.SubPrimitives)
                if (primitive is LDrawPart part)
                    AssignUID(part);
        }

        public void AssignUID(LDrawPart part)
        {
            lock (_syncRoot)
            {
                if (part.UID > 0 && (!_partByUID.TryGetValue(part.UID, out var holder) || holder == part))
                {
                    _partByUID[part.UID] = part;
                    if (part.UID > _lastUID)
                        _lastUID = part.UID;
                    return;
                }
                part.UID = ++_lastUID;
                _partByUID[part.UID] = part;
            }
        }
    }
}
