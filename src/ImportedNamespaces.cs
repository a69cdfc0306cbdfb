// Namespaces that the game's files import but use nothing from: declared here so that their using lines resolve.
namespace MiniJSON { }
namespace SimpleJSON { }
namespace FullSerializer { }
namespace I2.Loc { }
namespace CodeStage.AntiCheat.Controllers { }
namespace MustHaveUnityPackageCentralTools { }
namespace MightyUtils { }
namespace MightyAttributes { }
namespace Match3 { }
namespace UnityEngine.UI.Extensions { }
namespace UnityEngine.Profiling { }
namespace UnityEngine.Serialization { }
namespace GameSparks.Api.Messages { }
namespace Assets.SimpleAndroidNotifications.Helpers { }
