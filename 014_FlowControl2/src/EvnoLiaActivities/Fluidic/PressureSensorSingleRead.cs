using System;
using System.Collections.Generic;
using System.Activities;
using System.Data.OleDb;

using TalviTo.SystemLib;


namespace EvnoLiaActivities.Fluidic
{
	/// <summary>
	/// Takes one reading from the selected pressure sensor for a channel and stores it in a shared
	/// list, sorted by reading, with the channel as the value.
	/// </summary>
	public class PressureSensorSingleRead : EvnoLiaNativeActivity
	{
        private MonitorExtension.PressureSensorEnum _Sensor;
        public MonitorExtension.PressureSensorEnum Sensor
        {
            get { return _Sensor; }
            set { _Sensor = value; }
        }

		[RequiredArgument] public InArgument<int> Channel { get; set; }
		public InOutArgument<SortedList<double, int>> PressureReadings { get; set; }
		public OutArgument<double> ScalarReading { get; set; }


		protected override void Execute(NativeActivityContext context)
		{
			try
			{
				this._Context = context;
				base.OutputStatus(base.ActivityInfo());

				MonitorExtension monitorExtension = _Context.GetExtension<MonitorExtension>();
				if (monitorExtension != null)
				{
					// a quick logging delay so that the pressure logger doesn't interrupt the execution of other code
					if (monitorExtension.PressureTimer != null && monitorExtension.PressureTimer.Enabled)
						System.Threading.Thread.Sleep(Convert.ToInt32(monitorExtension.PressureTimer.Interval));

					// we get the LogLanePressureReadings for the Channel stored
					int iBin = Channel.Get(_Context);
					// This uses the logged readings for the channel from Channel.
					double PressureReading = monitorExtension.LogLanePressureReadings(iBin)[Sensor];
					// if the list is null we create a new list to store the data
					if (PressureReadings.Get(_Context) == null)
					{
						this.OutputStatus("Setting Pressure Readings List...");
						// The list is created only on first use. Later runs of this activity bound
						// to the same variable add to it.
						PressureReadings.Set(_Context, new SortedList<double, int>());
					}
					SortedList<double, int> slPressureReadings = PressureReadings.Get(_Context);
					// since the same pressure reading can occur, to fix the list.Add() exception b) we check if the data is already in the list, and if so we make it different. (Using a modified rounding off procedure)
					while (slPressureReadings.ContainsKey(PressureReading))
					{
						OutputStatus("Existing Pressure Reading: " + PressureReading + " for Channel #: " + iBin);
						PressureReading = AddSmallValueToReading(PressureReading);
						OutputStatus("Pressure Reading + small value: " + PressureReading);
					}
					OutputStatus("Adding NEW Pressure Reading: " + PressureReading + " for Channel #: " + iBin);
					slPressureReadings.Add(PressureReading, iBin);  // the actual adding of the List data
					ScalarReading.Set(_Context, PressureReading);
					
				}
			}
			catch (Exception e)
			{
				base.UnhandledError(e);
				throw;
			}
		}

        private double AddSmallValueToReading(double reading)
        {
            // A zero reading cannot be scaled away from itself, so it becomes 0.00001.
            if (reading == 0)
                return 0.00001;
            // This scales the reading up by 0.001%. For example, 100 becomes 100.001.
            return reading = reading * 1.00001;
        }
	}
}
