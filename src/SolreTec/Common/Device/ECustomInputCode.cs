namespace SolreTec.Common.Device
{
    /// <summary>
    /// The buttons of a seat's panel, in this order (test buttons map array positions to them).
    /// </summary>
    public enum ECustomInputCode
    {
        FirstButton,
        SecondButton,
        DoubleButton,
        ScrollMoveUp,
        ScrollMoveDown,
        ButtonTake
    }
}
