// Namespaces that using directives name (CyclicPath.cs, Player/Player.cs) and that hold no type the
// code uses.
namespace Core { }
namespace Assets.Scripts.Systems.SaveSystems { }
namespace Assets.Scripts.Utilities.Events.InputEventPointers { }
namespace Assets.Scripts.Menu { }
