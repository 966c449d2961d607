// Studio namespaces that the game imports without using a type from them; declaring them makes the
// imports resolve.
namespace Altanor { }
namespace DataSaving { }
namespace Mirevex.DebugMenu { }
namespace MirevexCommon { }
namespace Mirevex_Games.PopMonster { }
namespace PrinoLix.Ads.AamManager { }
namespace PrinoLix.Commands { }
namespace PrinoLix.Dev { }
namespace PrinoLix.Ft { }
namespace PrinoLix.Localisation { }
namespace _ContentAssets.Project.Scripts.Common { }
namespace mirevex.animationframerateeditor { }
