namespace VPNShared
{
    /// <summary>
    /// Bandwidth figures for a connection; no controller reports any yet.
    /// </summary>
    public class BandwidthUsage
    {
    }
}
