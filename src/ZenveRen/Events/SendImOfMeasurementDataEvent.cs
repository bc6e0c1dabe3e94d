/*
 * Declares the handler signature for events that carry a SendImOfMeasurementData argument.
 */
namespace ZenveRen.Events
{
    public delegate void SendImOfMeasurementDataEvent(object sender, SendImOfMeasurementData e);
}
