/// <summary>
/// Pairs a bubble identifier string with a do-not-show-again flag.
/// </summary>
public struct ContestBubbleConfig
{
    public string BubbleId;

    public bool DontShowAgain;
}
