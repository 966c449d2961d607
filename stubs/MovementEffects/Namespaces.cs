// Plain stand-in for the MovementEffects plugin's namespace, which the game only imports.
namespace MovementEffects { internal static class NamespaceMarker { } }
