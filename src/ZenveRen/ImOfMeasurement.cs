/*
 * Pairs a Quaternion from OrientationFilter with one float held in Reserved; both fields are
 * public and writable.
 */
using OrientationFilter;

namespace ZenveRen
{
    public class ImOfMeasurement
    {
        public Quaternion Quat;
        public float Reserved;

        public ImOfMeasurement(Quaternion quat, float reserved)
        {
            Quat = quat;
            Reserved = reserved;
        }
    }
}
