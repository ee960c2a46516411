/// <summary>
/// A Build Together host found on the local network, read from its advertisement
/// "hostName,encryptedPassword,ipAddress,port".
/// </summary>
public class HostInfo
{
    public string HostName { get; }
    public string IPAddress { get; }
    public int Port { get; }

    private readonly string m_encryptedPwd;

    public HostInfo(string advertisement)
    {
        string[] tokens = advertisement.Split(',');
        HostName = tokens[0];
        m_encryptedPwd = tokens[1];
        IPAddress = tokens[2];
        Port = int.Parse(tokens[3]);
    }

    /// <summary>
    /// The host advertises its password encrypted with itself, so a guess is checked the same way.
    /// </summary>
    public bool Verify(string pwd)
    {
        return !string.IsNullOrEmpty(pwd) && CollaborationManager.Encrypt(pwd, pwd) == m_encryptedPwd;
    }
}
