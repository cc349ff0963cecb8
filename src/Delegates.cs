/*
 * Declares the callback that carries one received message string.
 */
using Balloons.Database;
using SimpleJSON;

namespace Balloons
{
    public delegate void OnMessageReceived(string msg);
}
