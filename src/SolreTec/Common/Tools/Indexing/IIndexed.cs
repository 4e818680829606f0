namespace SolreTec.Common.Tools.Indexing
{
    /// <summary>
    /// A component of one seat; its seat (1-based) is set by the seat that owns it.
    /// </summary>
    public interface IIndexed
    {
        int Index { get; set; }
    }
}
