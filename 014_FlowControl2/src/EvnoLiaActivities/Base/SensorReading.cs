/*
 * Holds timestamped sensor values and summarizes them. SensorReading pairs a value with a time,
 * which defaults to the current local time. SensorHistory keeps a capped first-in-first-out queue
 * of readings plus the latest one. The public Record overloads wrap values for the private Record,
 * and SummarizeValuesSince filters the queue through GetValuesSince before applying the chosen
 * Metric.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace EvnoLiaActivities.Base
{
    public class SensorReading
    {
        public double Value;
        public DateTime Time;

        public SensorReading(double dValue)
        {
            Value = dValue;
            Time = DateTime.Now;
        }

        public SensorReading(double dValue, DateTime time)
        {
            Value = dValue;
            Time = time;
        }

        public SensorReading(SensorReading reading)
        {
            Value = reading.Value;
            Time = reading.Time;
        }
    }

    public class SensorHistory
    {
        public enum Metric { Average, Min, Max, Median, Range, Newest, Oldest, Percentile25th, Percentile75th }

        private Queue<SensorReading> m_Readings;
        private SensorReading m_LastReading;
        private int m_MaxReadings;

        public SensorHistory()
        {
            // Limit by time
            int hrs = 4;        // a 4 hr run of alternating stickers may have occurred; better to not remove the data.
            int mins = 60;
            // 4 * 60 gives a cap of 240 entries. The cap counts readings, not elapsed time, so the
            // time span it covers depends on how often Record is called.
            m_MaxReadings = hrs * mins;
            
            m_Readings = new Queue<SensorReading>(m_MaxReadings);
            // Until the first Record call, LastReading reports a value of 0 stamped with the
            // construction time.
            m_LastReading = new SensorReading(0, DateTime.Now);
        }

        public SensorReading LastReading
        {
            get
            {
                // Returns a copy, so writing to the public fields of the result does not alter the
                // stored reading.
                return new SensorReading(m_LastReading);
            }
        }

        private void Record(SensorReading reading)
        {
            // Once 240 readings are held, the oldest is dropped before the new one is added, so
            // the count stays at the cap.
            if (m_Readings.Count >= m_MaxReadings)
                m_Readings.Dequeue();

            m_Readings.Enqueue(reading);
            m_LastReading = reading;
        }

        public void Record(double dReading)
        {
            Record(new SensorReading(dReading));
        }

        public void Record(double dReading, DateTime time)
        {
            Record(new SensorReading(dReading, time));
        }


        public List<double> GetValuesSince(DateTime time)
        {
            List<double> values = new List<double>();
            foreach (SensorReading reading in m_Readings)
            {
                // The comparison is strict, so a reading stamped exactly at time is excluded.
                // Values come back in recording order, not sorted by timestamp.
                if (reading.Time > time)
                    values.Add(reading.Value);
            }
            return values;
        }

        public double SummarizeValuesSince(Metric metric, DateTime time)
        {
            List<double> values = GetValuesSince(time);

            if (values.Count == 0)
                throw new IndexOutOfRangeException("No pressure readings in range.");

            switch (metric)
            {
                case (Metric.Average):
                    return values.Average();
                case (Metric.Min):
                    return values.Min();
                case (Metric.Max):
                    return values.Max();
                case (Metric.Median):
                    return GetPercentile(values, 50);
                case (Metric.Percentile25th):
                    return GetPercentile(values, 25);
                case (Metric.Percentile75th):
                    return GetPercentile(values, 75);
                case (Metric.Range):
                    return values.Max() - values.Min();
                // Newest and Oldest follow recording order, so readings recorded with explicit
                // out-of-order times are taken as queued.
                case (Metric.Newest):
                    return values.Last();
                case (Metric.Oldest):
                    return values.First();
                default:
                    throw new NotImplementedException("Metric not implemented: " + metric);
            }

        }

        private static double GetPercentile(List<double> list, int percentile)
        {
            if(percentile <1 || percentile >99)
                throw new ArgumentOutOfRangeException("Percentile must be [1 to 99].");
            if (list.Count > 0)
            {
                list.Sort();
                // The index is percentile * count / 100 with integer division, taken on the sorted
                // list. For example, 10 values at 50 give index 5, the sixth smallest, and 4
                // values at 75 give index 3, the largest. The sort is in place, but only on the
                // fresh list GetValuesSince built.
                return list[percentile*list.Count/100];
            }
            throw new System.InvalidOperationException("source contains no elements.");
        }
    }
}
