/*
 * Holds named values for a workflow run, with a ToString that lists every pair as text.
 */
using System.Collections.Generic;
using System.Activities;
using TalviTo.DeviceInterfaces;
using TalviTo.MicroFluidicsLib;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;
using TalviTo.Gen3.Core;

namespace EvnoLiaActivities
{
    public class WorkflowParameters
    {
        public Dictionary<string, object> Data = new Dictionary<string, object>();

        public override string ToString()
        {
            if (Data == null)
            {
                return null;
            }

            string text = string.Empty;
            foreach (KeyValuePair<string, object> pair in Data)
            {
                // Each pair becomes "(key, value), " in enumeration order, so {Lane: 3, Mode:
                // Fast} gives "(Lane, 3), (Mode, Fast), " with a trailing separator. An empty
                // dictionary gives "" and a null Data gives null.
                text += string.Format("({0}, {1}), ", pair.Key, pair.Value);
            }

            return text;
        }
    }
}
