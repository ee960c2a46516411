/// <summary>
/// A received message with the connection it came over, for answering the sender alone.
/// </summary>
public class Collaboration_MessageW
{
    public readonly CollaborationClientHandler handler;
    public readonly Collaboration_MessageA messageA;

    public Collaboration_MessageW(CollaborationClientHandler handler, Collaboration_MessageA messageA)
    {
        this.handler = handler;
        this.messageA = messageA;
    }
}
