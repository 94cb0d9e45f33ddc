/*
 * Declares VersionHelper, a public class in the Global namespace with no members.
 */
namespace Ikev2VPN.Global
{
    public class VersionHelper
    {
    }
}
