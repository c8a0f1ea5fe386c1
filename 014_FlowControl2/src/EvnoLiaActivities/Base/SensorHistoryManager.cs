/*
 * Hands out one SensorHistory per sensor key, creating and storing it on first request, so callers
 * can record into or summarize any sensor without registering it first.
 */
using System.Collections.Generic;

namespace EvnoLiaActivities.Base
{
    public class SensorHistoryManager<TSensor>
    {
        private Dictionary<TSensor, SensorHistory> Histories;

        public SensorHistoryManager()
        {
            Histories = new Dictionary<TSensor, SensorHistory>();
        }

        public SensorHistory GetHistory(TSensor sensor)
        {
            SensorHistory history;
            if (!Histories.TryGetValue(sensor, out history))
            {
                history = new SensorHistory();
                Histories.Add(sensor, history);
            }
            return history;
        }
    }
}
