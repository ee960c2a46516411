using UnityEngine;
using Studio.Common;

public class ConnectivityInfo
{
	public bool IsConnectingToOther { get; set; } 
	public bool IsHollowStudConnectingToBar { get; set; } 
	public bool IsHollowStudConnectingToHole { get; set; } 

    public IConnectivity connectivity;
    public float depth;

    /// <summary>
    /// Returns false if obj is not a ConnectivityInfo.
    /// Equality also needs equal depth, while the hash uses only the connectivity, so
    /// equal objects still hash alike.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (connectivity == null)
        {
            return false;
        }

        if (!(obj is ConnectivityInfo) || (obj as ConnectivityInfo).connectivity == null)
        {
            return false;
        }
        if (!connectivity.Equals((obj as ConnectivityInfo).connectivity))
        {
            return false;
        }

        if (!depth.Equals((obj as ConnectivityInfo).depth))
        {
            return false;
        }

        return true;
    }

    public override int GetHashCode()
    {
        if (connectivity == null)
        {
            return 0;
        }

        return connectivity.GetHashCode();
    }
}
