namespace VPNShared.Models
{
    /// <summary>
    /// Plan codes the service sends in a response's plan section.
    /// </summary>
    public static class PlanCodes
    {
        public const string Trial = "trial";
    }
}
