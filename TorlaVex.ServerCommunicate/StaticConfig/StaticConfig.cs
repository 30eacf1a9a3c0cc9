/*
 * Declares an empty internal StaticConfig class with no members or behavior.
 */
namespace TorlaVex.ServerCommunicate.StaticConfig
{
    internal class StaticConfig
    {

    }
}
