namespace BuildingSkin
{
    /// <summary>
    /// Builds the rocket's skin on its launch pad.
    /// </summary>
    public interface ISkinBuilder
    {
    }
}
