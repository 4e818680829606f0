/*
 * Plain settings of one game: its kind, launcher name and two update URLs.
 */
using SolreTec.Common;

namespace org.ElvoMex.Core
{
    public class GameCfgData
    {
        public EGameType GameType { get; set; }
        public string LauncherName { get; set; }
        public string UpdateUrl { get; set; }
        public string UpdateUrlStage { get; set; }
    }
}
