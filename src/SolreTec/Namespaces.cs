// Namespaces that the game's code imports although it uses no type from them.
namespace SolreTec.Common.Enums { }
namespace SolreTec.Common.Extensions { }
namespace SolreTec.Common.GameComponents.Stats { }
namespace SolreTec.Common.Serializers { }
namespace SolreTec.Common.SimpleRocket { }
namespace SolreTec.Common.SingleGames.Impl { }
namespace SolreTec.Common.SingleGames.Main { }
namespace SolreTec.Common.Tools.Attributes { }
namespace SolreTec.GameComponents { }
namespace SolreTec.RocketGame.Animation { }
namespace SolreTec.RocketGame.Widget { }
