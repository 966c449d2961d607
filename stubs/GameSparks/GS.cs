// Plain stand-in for the GameSparks SDK's core: a game server that cannot be reached (never available, never authenticated).
using System;

namespace GameSparks.Core
{
    public static class GS
    {
        public static bool Available => false;
        public static bool Authenticated => false;

        public static event Action<bool> GameSparksAvailable;
        public static event Action<string> GameSparksAuthenticated;
    }

    public interface IGameSparksTimer
    {
    }
}

namespace GameSparks.Api.Messages { internal static class NamespaceMarker { } }
namespace GameSparks.RT { internal static class NamespaceMarker { } }
