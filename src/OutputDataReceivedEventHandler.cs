/*
 * Delegate type for handlers that receive one string of output data.
 */
namespace Ikev2VPN
{
    public delegate void OutputDataReceivedEventHandler(string Data);
}
