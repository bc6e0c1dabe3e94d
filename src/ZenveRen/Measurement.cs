/*
 * Measurement<T> is an immutable X, Y, Z triple. MeasurementSet<T> wraps a private list of these
 * triples and exposes indexing, appending, the last item, a count and enumeration, so it works
 * with foreach and LINQ.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZenveRen
{
    public class Measurement<T>
    {
        readonly T mX;
        readonly T mY;
        readonly T mZ;

        public T X
        {
            get { return mX; }
        }
        public T Y
        {
            get { return mY; }
        }
        public T Z
        {
            get { return mZ; }
        }

        public Measurement(T x, T y, T z)
        {
            mX = x;
            mY = y;
            mZ = z;
        }

    }

    public class MeasurementSet<T> : IEnumerable<Measurement<T>>
    {
        readonly List<Measurement<T>> mMeasurements;


        public MeasurementSet()
        {
            mMeasurements = new List<Measurement<T>>();
        }

        /// <summary>
        /// The source is copied into a new list, so later changes to that sequence do not reach
        /// this set.
        /// </summary>
        public MeasurementSet(IEnumerable<Measurement<T>> measurement)
        {
            mMeasurements = new List<Measurement<T>>(measurement.ToList());
        }

        public Measurement<T> this[int i]
        {
            get
            {
                return mMeasurements[i];
            }
            // The setter only replaces an existing item; an index outside the list throws
            // ArgumentOutOfRangeException.
            set
            {
                mMeasurements[i] = value;

            }
        }

        public void Add(Measurement<T> measurement)
        {
            mMeasurements.Add(measurement);
        }

        public Measurement<T> LastMeasurement()
        {
            // Enumerable.Last throws InvalidOperationException when the set is empty.
            return mMeasurements.Last();
        }

        public int Count()
        {
            return mMeasurements.Count;
        }

        public IEnumerator<Measurement<T>> GetEnumerator()
        {
            return mMeasurements.GetEnumerator();
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
