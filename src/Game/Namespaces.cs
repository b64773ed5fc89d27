// Namespaces that files import but that hold no type.
namespace Game.Config { }
namespace Game.Shop { }
namespace Game.Models { }
namespace Game.Gameplay { }
namespace Game.Network.Binding { }
namespace Game.UI.Base { }
