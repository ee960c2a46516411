/// <summary>
/// A part the saved model could not resolve, written to the archive's error list.
/// </summary>
public class ErrorDataDT
{
    public string blItemNo;
    public int errorCode;
}
