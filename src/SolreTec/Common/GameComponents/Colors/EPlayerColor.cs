namespace SolreTec.Common.GameComponents.Colors
{
    /// <summary>
    /// The seats' colours, seat 1 first.
    /// </summary>
    public enum EPlayerColor
    {
        None,
        Red,
        Orange,
        Yellow,
        Green,
        Cyan,
        Blue,
        Purple,
        Pink
    }
}
