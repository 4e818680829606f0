/*
 * Game kinds. Scenes registers builders under Rocket and FruitsSlot.
 */
namespace SolreTec.Common
{
    public enum EGameType
    {
        Unknown,
        Rocket,
        FruitsSlot,
        MiniApps,
        Mobile
    }
}
