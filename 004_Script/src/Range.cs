/// <summary>
/// Holds an integer span of Length items from StartIndex, with an inclusive EndIndex. Start 3 with
/// length 4 ends at 6, and the default start -1, length 0 ends at -2.
/// </summary>
public class Range
{
    private int length;
    private int startIndex = -1;

    public int StartIndex
    {
        get => startIndex;
        set => startIndex = value;
    }

    public int Length
    {
        get => length;
        set => length = value;
    }

    public int EndIndex => startIndex + length - 1;

    public Range()
    {
        startIndex = -1;
        length = 0;
    }

    public Range(int startIndex, int length)
    {
        this.startIndex = startIndex;
        this.length = length;
    }
}
