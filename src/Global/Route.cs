namespace Ikev2VPN.Global
{
    /// <summary>
    /// One route from the backend's list: a network address and its mask.
    /// </summary>
    public class Route
    {
        public string MainIP { get; set; }
        public string MaskIP { get; set; }
    }
}
