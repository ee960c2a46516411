namespace Script.ActivityTracking
{
    /// <summary>
    /// Activity data that redeclares ToString as its only interface member.
    /// </summary>
    public interface IActivityData
    {
        string ToString();
    }
}
