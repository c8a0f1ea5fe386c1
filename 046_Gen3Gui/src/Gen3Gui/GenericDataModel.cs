/*
 * Wraps one observable DataItem list, created empty once; the private setter keeps it from being
 * replaced.
 */
using System.Collections.ObjectModel;

namespace Gen3Gui 
{
	public class GenericDataModel 
	{
		#region Constructors
		public GenericDataModel() {
			Data = new ObservableCollection<DataItem>();
		}
		#endregion

		#region Properties
		public ObservableCollection<DataItem> Data { get; private set; }
		#endregion
	}
}
