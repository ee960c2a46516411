using System.Collections.Generic;

namespace Script.Services
{
    /// <summary>
    /// Exposes the colours of the loaded main model. Code 16 and colours from user-level sub-models
    /// are left out.
    /// </summary>
    public partial interface ILoadedModelColorService
    {
        /// <summary> Returns the colors currently loaded in the main model. </summary>
        public List<int> CurrentColors { get;  }
    }
}
