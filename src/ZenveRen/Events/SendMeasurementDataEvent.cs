/*
 * Declares the handler signature for events that carry a SendMeasurementData argument.
 */
namespace ZenveRen.Events
{
    public delegate void SendMeasurementDataEvent(object sender, SendMeasurementData e);
}
