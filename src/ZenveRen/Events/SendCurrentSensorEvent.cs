/*
 * Declares the handler signature for events that carry a SendCurrentSensor argument.
 */
namespace ZenveRen.Events
{
    public delegate void SendCurrentSensorEvent(object sender, SendCurrentSensor e);
}
