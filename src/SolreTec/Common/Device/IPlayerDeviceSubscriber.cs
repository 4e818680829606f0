namespace SolreTec.Common.Device
{
    /// <summary>
    /// A seat's component that follows the panel of its seat.
    /// </summary>
    public interface IPlayerDeviceSubscriber
    {
        void PlayerDeviceUpdate(APlayerDevice device);
    }
}
