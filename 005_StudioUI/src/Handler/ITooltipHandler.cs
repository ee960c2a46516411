namespace Studio.UI.Handler
{
    public interface ITooltipHandler<TTooltip> where TTooltip : ITooltipData
    {
        void ShowTooltip(TTooltip tooltip);
        void HideTooltip();
    }

    public interface ITooltipData
    {
        /// <summary>
        /// A Ctrl- or Cmd-click on the element then reaches no other handler.
        /// </summary>
        bool StopClickPropagation { get; }
    }
}
