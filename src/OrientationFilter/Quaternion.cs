namespace OrientationFilter
{
    // orientation of a sensor as sent by the orientation filter, w first.
    public class Quaternion
    {
        public float W;
        public float X;
        public float Y;
        public float Z;

        public Quaternion(float w, float x, float y, float z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }
    }
}
