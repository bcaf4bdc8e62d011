namespace VPNShared
{
    /// <summary>
    /// Signature for delegates which should accept a vpn city object for updated favourite status information
    /// </summary>
    /// <param name="sender">Object the method was invoked on</param>
    /// <param name="city">Information about the favourite item</param>
    public delegate void FavouriteCityDelegate(object sender, VPNCity city);
}
