/*
 * Contract for a retry dialog that a Zenject factory creates from a title and content; Submitted
 * reports a boolean result.
 */
using System;
using Zenject;


namespace Script.UI_Script.PopUpDialog
{
    public interface ITryAgainDialog
    {
        public struct InitializationData
        {
            public string Title { get; set; }
            public string Content { get; set; }
        }

        public class Factory : PlaceholderFactory<ITryAgainDialog.InitializationData, ITryAgainDialog> { }

        event Action<bool> Submitted;
    }
}
