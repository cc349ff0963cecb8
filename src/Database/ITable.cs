/*
 * Describes a record with an id, string data and JSON-based initialization.
 */
using SimpleJSON;

namespace Balloons.Database
{
    public interface ITable
    {
        long Id { get; }
        string Data { get; }
        ITable Initialize(JSONNode node);
    }
}
