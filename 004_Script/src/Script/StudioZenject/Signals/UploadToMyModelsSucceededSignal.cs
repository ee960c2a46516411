namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// My Models 업로드가 성공하면 호출하는 시그널
    /// </summary>
    public class UploadToMyModelsSucceededSignal
    {
    }
}
