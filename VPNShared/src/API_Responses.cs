/*
 * Shapes every API response shares: metadata, a message list, and a read-only data view with
 * optional account, version and plan sections.
 */
namespace VPNShared
{
    /// <summary>
    /// API response for all calls 
    /// </summary>
    public interface IBaseResponse
    {
        Meta meta { get; set; }
        System.Collections.Generic.List<Message> messages { get; set; }

        /// <summary>
        /// Get-only, so each response type chooses how its own data maps onto IData.
        /// </summary>
        IData idata { get; }
    }

    public interface IData
    {
        GetAccountResponse account { get; set; }
        GetVersionResponse versions { get; set; }
        GetPlanResponse plan { get; set; }
    }
}
