/*
 * Declares a singleton component that has no members of its own.
 */
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{
    public class WebSocketManager : Singleton<WebSocketManager>
    {
    }
}
