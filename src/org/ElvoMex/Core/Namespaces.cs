// Namespaces that the game's code imports although it uses no type from them.
namespace org.ElvoMex.Common { }
namespace org.ElvoMex.Components.Pilot { }
namespace org.ElvoMex.Core.Components.App { }
namespace org.ElvoMex.Core.Decorators { }
namespace org.ElvoMex.Core.Extensions { }
namespace org.ElvoMex.Core.Games.Common.Roulette.Widget { }
namespace org.ElvoMex.Core.Logger { }
namespace org.ElvoMex.Core.Model.Http { }
namespace org.ElvoMex.Core.Mono { }
namespace org.ElvoMex.Core.Net { }
namespace org.ElvoMex.Core.Networking.ModuleGame { }
namespace org.ElvoMex.Core.Service { }
namespace org.ElvoMex.Core.Session { }
namespace org.ElvoMex.Core.Tools { }
namespace org.ElvoMex.Tools.Anims.Core { }
namespace org.ElvoMex.Tools.Debug { }
