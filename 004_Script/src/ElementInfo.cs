
/// <summary>
/// Holds four string fields for an element and joins them with single spaces in ToString, e.g. "id
/// item color weight".
/// </summary>
public class ElementInfo
{
    public string elementId { get; set; }
    public string blItemNo { get; set; }
    public string blColorCode { get; set; }
    public string weight { get; set; }

    public override string ToString() {
        return this.elementId + " " + this.blItemNo + " " + this.blColorCode + " " + this.weight;
    }
}
