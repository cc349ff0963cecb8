/*
 * Declares a contract for objects that turn themselves into a string.
 */
namespace Balloons.Database
{
    public interface ISerializable
    {
        string Serialize();
    }

}
