/*
 * Converts coordinates and channel indices or names, and formats one captured timestamp several
 * ways. It filters Windows event log data by age, level, event ID and source, and exports it as
 * CSV. It also creates folders, reads and writes INI values, and parses and sorts tags taken from
 * result and image file names. A NanoEventLog builds a filter from its export options and hands it
 * to Export. The same filter object both answers IsAllowed for single entries and renders an XPath
 * query through ToQueryList for ExportViaQuery. The tag types nest as cartridge, lane and field of
 * view, and each Compare first defers to the coarser level, so sorting orders tags by date,
 * cartridge ID, lane and then FOV.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using TalviTo.IO.Filtering;

namespace TalviTo.IO
{
	#region NanoConvertCSV class

	public static class NanoConvert
	{
		/// <summary>
		/// Each value is followed by a comma, including the last, so the result ends with a
		/// trailing comma. X and Y get one decimal and Z gets two, always with '.' as the separator
		/// because of the invariant culture. For example, (1.2, 2, 0.5) gives "1.2,2.0,0.50,".
		/// </summary>
		public static string ToBareCSV(NanoCoordinate coord)
		{
			string sResult = "";
			sResult += string.Format(CultureInfo.InvariantCulture, "{0:0.0}" + ",", coord.X);
			sResult += string.Format(CultureInfo.InvariantCulture, "{0:0.0}" + ",", coord.Y);
			sResult += string.Format(CultureInfo.InvariantCulture, "{0:0.00}" + ",", coord.Z);
			return sResult;
		}

		/// <summary>
		/// Indices 0 to 3 map to Blue, Green, Yellow and Red in that order. Any other index throws
		/// ArgumentException.
		/// </summary>
		public static TalviTo.IO.Constants.ChannelColor ToChannelColor(int chnInd)
		{
			switch (chnInd)
			{
				case 0:
					return TalviTo.IO.Constants.ChannelColor.Blue;
				case 1:
					return TalviTo.IO.Constants.ChannelColor.Green;
				case 2:
					return TalviTo.IO.Constants.ChannelColor.Yellow;
				case 3:
					return TalviTo.IO.Constants.ChannelColor.Red;
			}

			throw new ArgumentException("ChannelColor index out-of-bounds");
		}

		/// <summary>
		/// Matching ignores case because of ToUpperInvariant, so "green" gives Green. Null, empty
		/// and unknown names all throw ArgumentException.
		/// </summary>
		public static TalviTo.IO.Constants.ChannelColor ToChannelColor(string color)
		{
			if (string.IsNullOrEmpty(color))
				throw new ArgumentException("Invalid argument");

			switch (color.ToUpperInvariant())
			{
				case "BLUE":
					return TalviTo.IO.Constants.ChannelColor.Blue;
				case "GREEN":
					return TalviTo.IO.Constants.ChannelColor.Green;
				case "YELLOW":
					return TalviTo.IO.Constants.ChannelColor.Yellow;
				case "RED":
					return TalviTo.IO.Constants.ChannelColor.Red;
			}

			throw new ArgumentException("ChannelColor not defined");
		}
	}
	#endregion

	#region NanoConvertDateTime class

	// Holds the DateTime at construction
	public class NanoDateTime
	{
		/// <summary>
		/// Captured once from local time at construction. Every string property formats this same
		/// instant, so the date and time parts of DateTimeStr always agree.
		/// </summary>
		DateTime m_Data;

		public NanoDateTime()
		{
			m_Data = DateTime.Now;
		}

		public DateTime Data
		{
			get { return m_Data; }
		}

		public string Date
		{
			get
			{
				return m_Data.ToString("yyyyMMdd");
			}
		}

		/// <summary>
		/// Joins the two fields with an underscore, giving the shape yyyyMMdd_HHmmss.
		/// </summary>
		public string DateTimeStr
		{
			get { return Date + "_" + Time; }
		}

		public string Time
		{
			get
			{
				return m_Data.ToString("HHmmss");
			}
		}

		public string TimeCS
		{
			get
			{
				return m_Data.ToString("HH:mm:ss");
			}
		}

		public string Year
		{
			get
			{
				return m_Data.ToString("yyyy");
			}
		}

		public string YearMonth
		{
			get
			{
				return m_Data.ToString("yyyyMM");
			}
		}

		/// <summary>
		/// Each access constructs a new instance, so NowDateTime reads the clock at the moment it
		/// is called.
		/// </summary>
		public static NanoDateTime Now
		{
			get { return new NanoDateTime(); }
		}

		public static string NowDateTime
		{
			get { return Now.DateTimeStr; }
		}
	}

	#endregion
}

namespace TalviTo.IO.Filtering
{
	#region NanoLogFilters

	/// <summary>
	/// Base filter. A DateRange of TimeSpan.Zero means no age limit. DetailLevel is the most
	/// verbose level allowed: any level with a larger numeric value is rejected.
	/// </summary>
	public class NanoEventLogFilter
	{
		public TimeSpan DateRange
		{
			get;
			set;
		}

		public StandardEventLevel DetailLevel
		{
			get;
			set;
		}

		#region Public Member Functions

		public virtual bool IsAllowed(EventLogEntry entry)
		{
			// EventLogEntry has no numeric level, so its entry type is first mapped by
			// ToStandardLevel.
			return IsAllowed(entry.TimeGenerated, ToStandardLevel(entry.EntryType));
		}

		public virtual bool IsAllowed(EventRecord record)
		{
			// A record without a level or a creation time is rejected rather than passed through.
			if ((record.Level == null) || (record.TimeCreated == null))
				return false;

			return IsAllowed(record.TimeCreated.Value, (StandardEventLevel)record.Level.Value);
		}
		#endregion

		#region Support Functions

		/// <summary>
		/// Age is measured against DateTime.Now at the time of the call. With a 30-day range, an
		/// entry that is 31 days old is rejected. LogAlways (0) is treated as Informational (4).
		/// With DetailLevel set to Warning (3), a LogAlways event is therefore rejected, while with
		/// Informational it passes.
		/// </summary>
		private bool IsAllowed(DateTime timeCreated, StandardEventLevel detailLevel)
		{
			// Date Range
			if (DateRange != TimeSpan.Zero)
			{
				if ((DateTime.Now - timeCreated) > DateRange)
				{
					return false;
				}
			}

			// Detail Level
			StandardEventLevel level = detailLevel;
			if (level == StandardEventLevel.LogAlways)
				level = StandardEventLevel.Informational;
			if (level > DetailLevel)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// TolerateQueryErrors lets the reader keep returning events when the query has an error.
		/// </summary>
		public EventLogQuery ToQuery(string logName)
		{
			string sQuery = ToQueryList(logName);
			EventLogQuery eventsQuery = new EventLogQuery(logName,PathType.LogName, sQuery);
			eventsQuery.TolerateQueryErrors = true;
			return eventsQuery;
		}

        /// <summary>
        /// Builds one Query whose Select and Suppress both target logName, which is inserted
        /// unchanged. The Select uses the XML-escaped form. For DetailLevel Warning with no
        /// DateRange, the Select content is "*[System[(Level=1 or Level=2 or Level=3)]]". The
        /// Suppress content is empty unless a subclass supplies one.
        /// </summary>
        public string ToQueryList(string logName)
        {
            string xmlquery = "<QueryList>  " +
                "<Query Id=\"0\" Path=\"" + logName + "\">" +
                "    <Select Path=\"" + logName + "\">" + ToQuerySelectContent() + "</Select>" +
                "    <Suppress Path=\"" + logName + "\">" + ToQuerySupressContent() + "</Suppress>" +
                "  </Query>" +
                "</QueryList>";
            return xmlquery;
        }
		#endregion

		#region XPath

		/// <summary>
		/// Lists the levels from 1 up to DetailLevel. It adds 0 (LogAlways) only when Informational
		/// or above is allowed, which mirrors how IsAllowed maps LogAlways. If DetailLevel is
		/// LogAlways, the list is empty and ToQuerySet returns an empty string.
		/// </summary>
		private string ToQueryLevel()
		{
			List<int> levels = new List<int>();
			int detailLevel = (int)DetailLevel;
			for (int i = 1; i <= detailLevel; i++)
			{
				levels.Add(i);
			}
			if (DetailLevel >= StandardEventLevel.Informational)
			{
				levels.Add(0);
			}

			return ToQuerySet(levels, "System", "Level", "or");
		}

		private string ToQueryAge(bool bXML)
		{
			string sLT = bXML ? "&lt;" : "<" ;
			long dateRangeMS = (long)DateRange.TotalMilliseconds;
			return string.Format("System/TimeCreated[timediff(@SystemTime){0}{1}]", sLT, dateRangeMS);
		}

		/// <summary>
		/// The age clause is added only when DateRange is non-zero, and the clauses are joined with
		/// " and ". The method is virtual so that subclasses can change the Select expression.
		/// </summary>
		protected virtual string ToQuerySelect(bool bXML)
		{
			string[] parts = (DateRange == TimeSpan.Zero) ? new string[] {ToQueryLevel()} : new string[] {ToQueryLevel(), ToQueryAge(bXML)};
			return "*[" + string.Join(" and ", parts) + "]";
		}

		private string ToQuerySelectContent()
		{
			return ToQuerySelect(true);
		}

		/// <summary>
		/// Gives the plain XPath form with a literal '&lt;'.
		/// </summary>
		private string ToQuerySelectXPath()
		{
			return ToQuerySelect(false);
		}

		/// <summary>
		/// The base filter suppresses nothing. NanoEventIdExcluder overrides this to suppress its
		/// excluded event IDs.
		/// </summary>
		protected virtual string ToQuerySupressContent()
		{
			return string.Empty;
		}
		#endregion

		#region Static Helpers

		/// <summary>
		/// Joins "element=value" terms with the operator and wraps them as parent[(...)]. Values
		/// are written with their ToString. For example, {1, 2} with "System", "Level" and "or"
		/// gives "System[(Level=1 or Level=2)]". An empty collection gives an empty string.
		/// </summary>
		protected static string ToQuerySet(System.Collections.ICollection collection, string parent, string element, string sOperator)
		{
			string result = string.Empty;
			 
			foreach (object o in collection)
			{
				if (!string.IsNullOrEmpty(result)) result += " " + sOperator + " ";
				result += (element + "=" + o);
			}

			if (!string.IsNullOrEmpty(result))
			{
				return parent + "[(" + result + ")]";
			}
			return string.Empty;
		}

		/// <summary>
		/// Error and Warning map directly. Every other entry type, including audit types, counts as
		/// Informational.
		/// </summary>
		private static StandardEventLevel ToStandardLevel(EventLogEntryType entryType)
		{
			if (entryType == EventLogEntryType.Error)
				return StandardEventLevel.Error;
			if (entryType == EventLogEntryType.Warning)
				return StandardEventLevel.Warning;

			return StandardEventLevel.Informational;
		}

		#endregion
	}
	#endregion

	#region NanoEventIdExcluder

	/// <summary>
	/// Adds rejection by event ID on top of the base age and level checks. A null list excludes
	/// nothing.
	/// </summary>
	public class NanoEventIdExcluder : NanoEventLogFilter
	{
		#region Public Member Functions

		public List<int> EventIDsToExclude { get; set; }

		public override bool IsAllowed(EventLogEntry entry)
		{
			if (!base.IsAllowed(entry))
				return false;

			// Keeps the low 28 bits of InstanceId, clearing the top four bits before comparing
			// against the list. For example, 0x40001234 becomes 4660.
			int eventId = (int)(entry.InstanceId & 0x0FFFFFFF);
			return IsAllowed(eventId);
		}

		private bool IsAllowed(int eventId)
		{
			if (EventIDsToExclude != null)
			{
				foreach (int id in EventIDsToExclude)
				{
					if (eventId == id)
					{
						return false;
					}
				}
			}

			return true;
		}

		public override bool IsAllowed(EventRecord record)
		{
			if (!base.IsAllowed(record))
				return false;

			return IsAllowed(record.Id);
		}
		#endregion

		#region XPath

		/// <summary>
		/// With IDs 7 and 9 this returns "*[System[(EventID=7 or EventID=9)]]". Non-empty base
		/// content is prepended with " or ". A null or empty list falls back to the base content.
		/// </summary>
		protected override string ToQuerySupressContent()
		{
			if (EventIDsToExclude == null || EventIDsToExclude.Count == 0)
				return base.ToQuerySupressContent();

			string result = ToQuerySet(EventIDsToExclude, "System", "EventID", "or");
			string baseXPath = base.ToQuerySupressContent();
			if (!string.IsNullOrEmpty(baseXPath))
			{
				result = baseXPath + " or " + result;
			}
			return "*[" + result + "]";
		}
		#endregion
	}

	#endregion

	#region NanoEventSourceIncluder

	/// <summary>
	/// Only the EventLogEntry check is overridden. EventRecord checks and generated queries keep
	/// the base behaviour.
	/// </summary>
	public class NanoEventSourceIncluder : NanoEventLogFilter
	{
		#region Public Member Functions

		public List<string> SourcesToInclude { get; set; }

		public override bool IsAllowed(EventLogEntry entry)
		{
			if (!base.IsAllowed(entry))
				return false;

			// A null list admits every source, but an empty list admits none. Matching ignores
			// case using the current culture.
			if (SourcesToInclude != null)
			{
				string source = entry.Source;
				foreach (string s in SourcesToInclude)
				{
					if (string.Equals(source, s, StringComparison.CurrentCultureIgnoreCase))
					{
						return true;
					}
				}
				return false; // not found
			}

			return true; // no list
		}
		#endregion
	}

	#endregion
}

namespace TalviTo.IO
{
	#region NanoEventLog

	/// <summary>
	/// Wraps the local machine's log named by the log type's ToString. m_Error holds the message
	/// from the most recent failed ExportTo or Write.
	/// </summary>
	public class NanoEventLog
	{
		private string m_Error;
		private EventLog m_EventLog;
		private NanoEventLogType m_LogType;
		private string m_Product;
		private bool m_ExportProductOnly;
		private uint m_DateRange;
		private bool m_ExportDateRange;

		public NanoEventLog(NanoEventLogType logType)
		{
			m_LogType = logType;
			m_EventLog = OpenEventLog(m_LogType);
			// m_Product has not been assigned yet here, so Source receives its default null. The
			// Product setter later sets the real source.
			m_EventLog.Source = m_Product;

			// Export Options
			m_ExportProductOnly = false;
			m_Product = null;
			m_ExportDateRange = true;
			// Measured in days. GetFilter converts it to a TimeSpan only when ExportDateRange is
			// true.
			m_DateRange = 30; // default to 30 day archives
		}

		public string Error
		{
			get { return m_Error; }
		}

		public EventLog EventLog
		{
			get { return m_EventLog; }
		}

		public NanoEventLogType LogType
		{
			get { return m_LogType; }
		}

		public bool ExportProductOnly
		{
			get { return m_ExportProductOnly; }
			set { m_ExportProductOnly = value; }
		}

		public string Product
		{
			get { return m_Product; }
			// Also updates EventLog.Source, so entries from Write carry this source and
			// ExportProductOnly filters on the same name.
			set { m_Product = value; m_EventLog.Source = value; }
		}

		public bool ExportDateRange
		{
			get { return m_ExportDateRange; }
			set { m_ExportDateRange = value; }
		}

		public uint DateRange
		{
			get { return m_DateRange; }
			set { m_DateRange = value; }
		}

		static EventLog OpenEventLog(NanoEventLogType logType)
		{
			return new EventLog(logType.ToString(), ".");
		}

		/// <summary>
		/// Creates the target folder, overwrites the file and writes a header line. It then jumps
		/// past old entries using GetStartingIndex and writes one line for each entry the filter
		/// allows.
		/// </summary>
		static void Export(EventLog eventLog, string filepath,
			NanoEventLogFilter filter)
		{
			StringBuilder csvLine = new StringBuilder(1024);
			NanoFileHelper.AssertFolderExists(filepath);

			using (System.IO.TextWriter swriter = new System.IO.StreamWriter(filepath, false))
			{
				swriter.WriteLine("Type, DateTime, Source, Message");

				// A zero DateRange maps to DateTime.MinValue. No entry is older than that, so the
				// search keeps low at 0 and the whole log is scanned.
				DateTime oldestAllowed = (filter.DateRange == TimeSpan.Zero) ? DateTime.MinValue : DateTime.Now - filter.DateRange;
				int iLoop = GetStartingIndex(eventLog.Entries, oldestAllowed);

				for (int i = iLoop; i < eventLog.Entries.Count; i++)
				{
					EventLogEntry entry = eventLog.Entries[i];
					if (filter.IsAllowed(entry))
					{
						// Type, DateTime, Source, Message
						csvLine.Length = 0;
						csvLine.Append(entry.EntryType);
						csvLine.Append(",");
						csvLine.Append(ExportToString(entry.TimeGenerated));
						csvLine.Append(",");
						csvLine.Append(entry.Source);
						csvLine.Append(",");
						csvLine.Append(entry.Message);
						swriter.WriteLine(csvLine.ToString());
					}
				}
			}
		}

		public static void Export(NanoEventLogType logType, string filepath, 
			NanoEventLogFilter filter)
		{
			using (EventLog eventLog = OpenEventLog(logType))
			{
				Export(eventLog, filepath, filter);
			}
		}

		/// <summary>
		/// The log service filters first through the generated query, and IsAllowed then checks
		/// each record again. If one record fails to serialize, an error line is written in its
		/// place and the export continues.
		/// </summary>
		public static void ExportViaQuery(NanoEventLogType logType, string filepath,
			NanoEventLogFilter filter)
		{
			EventLogQuery eventsQuery = filter.ToQuery(logType.ToString());

			EventLogReader logReader = new EventLogReader(eventsQuery);

			StringBuilder csvLine = new StringBuilder(1024);
			NanoFileHelper.AssertFolderExists(filepath);
			using (System.IO.TextWriter swriter = new System.IO.StreamWriter(filepath, false))
			{
				swriter.WriteLine("Type, DateTime, Source, Message");

				EventRecord eventRecord;
				while ((eventRecord = logReader.ReadEvent()) != null)
				{
					if (filter.IsAllowed(eventRecord))
					{
						try
						{
							csvLine.Length = 0;
							csvLine.Append(LevelToString(eventRecord.Level));
							csvLine.Append(",");
							// For the filters shown, base IsAllowed has already rejected records
							// with a null TimeCreated, so Value is present here.
							csvLine.Append(ExportToString(eventRecord.TimeCreated.Value));
							csvLine.Append(",");
							csvLine.Append(eventRecord.ProviderName);
							csvLine.Append(",");
							csvLine.Append(eventRecord.FormatDescription());
							swriter.WriteLine(csvLine.ToString());
						}
						catch (Exception ex)
						{
							swriter.WriteLine("Failed to serialize EventRecord: " + ex.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// Exports this instance's log with a filter built from the current options. Any exception
		/// becomes a false return with its message stored in Error.
		/// </summary>
		public bool ExportTo(string sFullFilePath)
		{
			try
			{
				Export(m_EventLog, sFullFilePath, GetFilter());
			}
			catch (Exception ex)
			{
				m_Error = "Failed to export EventLog: " + ex.Message;
				return false;
			}

			return true;
		}

		private static string ExportToString(DateTime dateTime)
		{
			return dateTime.ToString("yyyyMMdd HH:mm:ss");
		}

		/// <summary>
		/// Always returns a NanoEventSourceIncluder capped at Informational, so Verbose events are
		/// never exported. The age limit applies only when ExportDateRange is set. The source list
		/// contains just Product, and only when ExportProductOnly is set.
		/// </summary>
		private NanoEventLogFilter GetFilter()
		{
			NanoEventSourceIncluder filter = new NanoEventSourceIncluder();
			if (m_ExportDateRange)
			{
				filter.DateRange = TimeSpan.FromDays(m_DateRange);
			}
			if (m_ExportProductOnly)
			{
				if (filter.SourcesToInclude == null)
					filter.SourcesToInclude = new List<string>();
				filter.SourcesToInclude.Add(m_Product);
			}
			filter.DetailLevel = StandardEventLevel.Informational;

			return filter;
		}

		/// <summary>
		/// Treats entries as ordered oldest first and bisects until the window is at most 250
		/// entries wide. It returns low, which lies before the first in-range entry; the caller
		/// scans the rest linearly. Example with 1000 entries and a cutoff at entry 900: index 499
		/// is outside, so low becomes 499; index 749 is outside, so low becomes 749. The window is
		/// now 250, so the search stops and returns 749. An empty log returns 0.
		/// </summary>
		private static int GetStartingIndex(EventLogEntryCollection entries, DateTime oldestAllowed)
		{
			// binary search with windowing
			const int MaxWindowSize = 250;
			int iLoop = 0;

			int count = entries.Count;
			int low = 0;
			int high = count-1;
			while ((low < high) && (high-low > MaxWindowSize))
			{
				int index = (low + high) / 2;

				// Stops bisecting if the midpoint ever falls outside the collection.
				if (index < 0 || index >= count)
					break;

				bool outside = (entries[index].TimeGenerated < oldestAllowed);
				if (outside)
					low = index;
				else // if (inside)
					high = index;

				iLoop++;
			}
    
			System.Diagnostics.Debug.WriteLine(String.Format("Found {0} in {1} iterations", low, iLoop));
			return low;
		}

		/// <summary>
		/// Null gives "Null", and levels 0 to 5 get their names. Any other value is written as its
		/// number.
		/// </summary>
		private static string LevelToString(byte? level)
		{
			if (level == null)
				return "Null";

			switch (level.GetValueOrDefault())
			{
				case 0:
					return "LogAlways";
				case 1:
					return "Critical";
				case 2:
					return "Error";
				case 3:
					return "Warning";
				case 4:
					return "Information";
				case 5:
					return "Verbose";
			}

			return level.ToString();
		}

		/// <summary>
		/// Writes at Warning level. A failure returns false and stores its message in Error.
		/// </summary>
		public bool Write(string message)
		{
			try
			{
				m_EventLog.WriteEntry(message, EventLogEntryType.Warning);
				return true;
			}
			catch (Exception ex)
			{
				m_Error = "Failed to write message: " + ex.Message;
				return false;
			}
		}

		/// <summary>
		/// The message and the stack trace are separated by a newline.
		/// </summary>
		public bool Write(Exception ex)
		{
			try
			{
				m_EventLog.WriteEntry(ex.Message + "\n" + ex.StackTrace, 
					EventLogEntryType.Warning);
				return true;
			}
			catch (Exception e)
			{
				m_Error = "Failed to write exception: " + e.Message;
				return false;
			}
		}
	}
	#endregion
}

namespace TalviTo.IO
{
	#region NanoFileHelper class

	/// <summary>
	/// Has only static members and a private constructor, so it cannot be instantiated.
	/// </summary>
	public class NanoFileHelper
	{
		private NanoFileHelper() { }

		/// <summary>
		/// Takes a file path and ensures the file's parent directory exists. DirectoryInfo.Create
		/// also creates any missing intermediate directories.
		/// </summary>
		static public void AssertFolderExists(string file)
		{
			FileInfo info = new FileInfo(file);
			DirectoryInfo di = info.Directory;

			if (!di.Exists)
			{
				di.Create();
			}
		}

		static public void AssertFolderPathExists(string folder)
		{
			DirectoryInfo di = new DirectoryInfo(folder);
			if (!di.Exists)
			{
				di.Create();
			}
		}

		/// <summary>
		/// Null and empty entries are skipped.
		/// </summary>
		static public void AssertFolderPathsExist(List<string> folders)
		{
			foreach (string folder in folders)
			{
				if (!string.IsNullOrEmpty(folder))
				{
					AssertFolderPathExists(folder);
				}
			}
		}

		public static void CloseLogFile(NanoLogFile logFile)
		{
			if (logFile != null)
			{
				logFile.Flush();
				logFile.Close();
				logFile.Dispose();
				logFile = null;
			}
		}

		/// <summary>
		/// Returns false if File.Create throws. Any existing file is truncated, and the stream is
		/// closed in finally so the file is not left open.
		/// </summary>
		static public bool CreateEmptyFile(string filename)
		{
			bool isFileCreated = true;

			System.IO.FileStream fs = null;

			try
			{
				fs = System.IO.File.Create(filename);
			}

			catch (Exception)
			{
				isFileCreated = false;

			}

			finally
			{
				if (fs != null) fs.Close();
			}

			return (isFileCreated);
		}

		/// <summary>
		/// Only the length is checked, not the digits. For example, "12345678" gives
		/// root\1234-56\78; any other length returns null.
		/// </summary>
		static public string GetDatedPath(string root, string sYYYYMMDD)
		{
			if (sYYYYMMDD.Length != 8)
				return null;

			string sYYYY = sYYYYMMDD.Substring(0, 4);
			string sMM = sYYYYMMDD.Substring(4, 2);
			string sDD = sYYYYMMDD.Substring(6, 2);

			return string.Format("{0}\\{1}-{2}\\{3}", root, sYYYY, sMM, sDD);
		}

		/// <summary>
		/// Returns true for a null or empty path. Otherwise it returns true only if the file
		/// exists.
		/// </summary>
		static public bool IsFile(string strFile)
		{
			if (!string.IsNullOrEmpty(strFile))
			{
				FileInfo info = new FileInfo(strFile);
				if (!info.Exists)
				{
					return false;
				}
			}
			return true;
		}
	}
	#endregion
}

namespace TalviTo.IO
{
	#region NanoCartridgeTag, NanoLaneTag classes

	/// <summary>
	/// Identifies a cartridge by an integer date and an ID. Sorting compares date first, then the
	/// ID ignoring case.
	/// </summary>
	public class NanoCartridgeTag : ICartridgeTag, IComparable
	{
		#region properties, accessors, enumerations

		// Identification properties of the cartridge
		int m_Date;
		string m_CartridgeID;

		#endregion

		#region construction

		public NanoCartridgeTag()
		{
			m_Date = 0;
			m_CartridgeID = null;
		}

		public NanoCartridgeTag(ICartridgeTag iTag)
		{
			m_Date = iTag.Date;
			m_CartridgeID = iTag.CartridgeID;
		}

		#endregion

		#region ICartridgeTag Members

		public int Date
		{
			get
			{
				return m_Date;
			}
			set
			{
				m_Date = value;
			}
		}

		public String CartridgeID
		{
			get
			{
				return m_CartridgeID;
			}
			set
			{
				m_CartridgeID = value;
			}
		}
		#endregion

		#region IComparable Members

		/// <summary>
		/// A null argument throws. CompareTo passes null when the other object is not an
		/// ICartridgeTag, so that case also throws. The date difference is returned directly: date
		/// 5 against 3 gives 2.
		/// </summary>
		static public int Compare(ICartridgeTag a, ICartridgeTag b)
		{
			if ((null == a) || (null == b))
			{
				throw new ArgumentException("Invalid argument");
			}

			int diff = a.Date - b.Date;
			if (0 != diff)
			{
				return diff;
			}

			return string.Compare(a.CartridgeID, b.CartridgeID, true);
		}

		public int CompareTo(object obj)
		{
			return Compare(this, obj as ICartridgeTag);
		}
		#endregion

		#region helpers

		public string ToCartridgeKey()
		{
			return ToCartridgeKey(this);
		}

		/// <summary>
		/// Date 7 with ID "AB" gives "7_AB".
		/// </summary>
		static public string ToCartridgeKey(ICartridgeTag iTag)
		{
			return iTag.Date + "_" + iTag.CartridgeID;
		}
		#endregion
	}

	#endregion

	#region NanoLaneTag class

	public class NanoLaneTag : ILaneTag, IComparable
	{
		#region properties, accessors, enumerations

		// Identification properties of the lane
		int m_Date;
		string m_CartridgeID;
		int m_LaneID;

		#endregion

		#region construction

		public NanoLaneTag()
		{ 
			m_Date = 0; m_CartridgeID = null; m_LaneID = 0;
		}

		public NanoLaneTag(ILaneTag iTag)
		{
			m_Date = iTag.Date;
			m_CartridgeID = iTag.CartridgeID;
			m_LaneID = iTag.LaneID;
		}

		#endregion

		#region ILaneTag interface

		public int Date
		{
			get
			{
				return m_Date;
			}
			set
			{
				m_Date = value;
			}
		}

		public String CartridgeID
		{
			get
			{
				return m_CartridgeID;
			}
			set
			{
				m_CartridgeID = value;
			}
		}

		public int LaneID
		{
			get
			{
				return m_LaneID;
			}
			set
			{
				m_LaneID = value;
			}
		}
		#endregion

		#region IComparable<ILaneTag> Members

		/// <summary>
		/// Cartridge order decides first. Ties are broken by the lane difference.
		/// </summary>
		static public int Compare(ILaneTag a, ILaneTag b)
		{
			if ((null == a) || (null == b))
			{
				throw new ArgumentException("Invalid argument");
			}

			int diff = NanoCartridgeTag.Compare(a, b);
			if (0 != diff)
			{
				return diff;
			}

			return (a.LaneID - b.LaneID);
		}

		public int CompareTo(object obj)
		{
			return Compare(this, obj as ILaneTag);
		}
		#endregion

		#region helpers

		public string ToCartridgeKey()
		{
			return NanoCartridgeTag.ToCartridgeKey(this);
		}

		public string ToLaneKey()
		{
			return ToLaneKey(this);
		}

		/// <summary>
		/// Appends the lane, giving for example "7_AB_L3".
		/// </summary>
		static public string ToLaneKey(ILaneTag iTag)
		{
			return NanoCartridgeTag.ToCartridgeKey(iTag) + "_L" + iTag.LaneID;
		}
		#endregion
	}

	#endregion

	#region NanoLaneResultsTag, NanoLaneResultsTagParser classes

	/// <summary>
	/// A lane tag that also carries the source file and the sample ID parsed from the file name.
	/// </summary>
	public class NanoLaneResultsTag:NanoLaneTag
	{
		#region constructor

		public NanoLaneResultsTag():base()
		{
			m_Info = null;
			m_SampleID = null;
		}

		#endregion

		#region properties

		FileInfo m_Info;
		public FileInfo Info
		{
			get { return m_Info; }
			set { m_Info = value; }
		}

		string m_SampleID;
		public string SampleID
		{
			get { return (m_SampleID); }
			set { m_SampleID = value; }
		}
		#endregion
	}

	public class NanoLaneResultsTagParser
	{
		#region constructor

		public NanoLaneResultsTagParser()
		{
			// Expects eight digits, a cartridge ID, a sample ID and a lane number joined by
			// underscores, then a three-character extension. The pattern is anchored only at the
			// end, so a prefix before the digits is allowed.
			string sPattern = "(\\d{8})_([^_]+)_([^_]+)_(\\d+)\\.(\\w{3})$";
			m_Rx = new Regex(sPattern, RegexOptions.IgnoreCase);
		}

		#endregion

		#region parsing

		/// <summary>
		/// "12345678_C1_S9_4.CSV" gives Date 12345678, CartridgeID "C1", SampleID "S9" and LaneID
		/// 4. A name that does not match returns null. A lane number too large for int makes
		/// Convert.ToInt32 throw.
		/// </summary>
		public NanoLaneResultsTag Parse(FileInfo info)
		{
			NanoLaneResultsTag tag = null;
			Match match = m_Rx.Match(info.Name);
			if (match.Success)
			{
				tag = new NanoLaneResultsTag();
				tag.Date = Convert.ToInt32(match.Groups[1].Value);
				tag.CartridgeID = match.Groups[2].Value;
				tag.SampleID = match.Groups[3].Value;
				tag.LaneID = Convert.ToInt32(match.Groups[4].Value);
				tag.Info = info;
			}
			return (tag);
		}
		#endregion

		#region properties

		Regex m_Rx;

		#endregion
	}
	#endregion
}


namespace TalviTo.IO
{
	#region NanoFovTag class

	public class NanoFovTag : IFovTag, IComparable
	{
		#region properties, accessors, enumerations

		// Identification properties of the field of view
		int m_Date;
		string m_CartridgeID;
		int m_LaneID; 
		int m_FovID;

		#endregion

		#region construction

		public NanoFovTag()
		{
			m_Date = 0; m_CartridgeID = null; m_LaneID = 0; m_FovID = 0;
		}

		public NanoFovTag(IFovTag iTag)
		{
			m_Date = iTag.Date;
			m_CartridgeID = iTag.CartridgeID;
			m_LaneID = iTag.LaneID;
			m_FovID = iTag.FovID;
		}

		#endregion

		#region IFovTag interface

		public int Date
		{
			get
			{
				return m_Date;
			}
			set
			{
				m_Date = value;
			}
		}

		public String CartridgeID
		{
			get
			{
				return m_CartridgeID;
			}
			set
			{
				m_CartridgeID = value;
			}
		}

		public int LaneID
		{
			get
			{
				return m_LaneID;
			}
			set
			{
				m_LaneID = value;
			}
		}

		public int FovID
		{
			get
			{
				return m_FovID;
			}
			set
			{
				m_FovID = value;
			}
		}

		#endregion

		#region IComparable<IFovTag> Members

		/// <summary>
		/// Lane order, and through it cartridge order, decides first. Ties are broken by the FOV
		/// difference.
		/// </summary>
		static public int Compare(IFovTag a, IFovTag b)
		{
			if ((null == a) || (null == b))
			{
				throw new ArgumentException("Invalid argument");
			}

			int diff = NanoLaneTag.Compare(a, b);
			if (0 != diff)
			{
				return diff;
			}

			return (a.FovID - b.FovID);
		}

		public int CompareTo(object obj)
		{
			return Compare(this, obj as IFovTag);
		}
		#endregion

		#region helpers

		public string ToCartridgeKey()
		{
			return NanoCartridgeTag.ToCartridgeKey(this);
		}

		public string ToLaneKey()
		{
			return NanoLaneTag.ToLaneKey(this);
		}

		public string ToFovKey()
		{
			return ToFovKey(this);
		}

		/// <summary>
		/// Appends the FOV to the lane key, giving for example "7_AB_L3_F12".
		/// </summary>
		static public string ToFovKey(IFovTag iTag)
		{
			return NanoLaneTag.ToLaneKey(iTag) + "_F" + iTag.FovID;
		}

		#endregion
	}

	#endregion

	#region NanoFovImageTag, NanoFovImageTagParser classes

	/// <summary>
	/// An FOV tag that keeps the file and the raw FOV text. Setting Fov also parses it into FovID,
	/// and non-numeric text throws.
	/// </summary>
	public class NanoFovImageTag : NanoFovTag
	{
		#region construction

		public NanoFovImageTag()
		{
			m_Info = null;
			m_Fov = null;
		}

		#endregion

		#region properties

		FileInfo m_Info;
		string m_Fov;

		public FileInfo Info
		{
			get { return m_Info; }
			set { m_Info = value; }
		}

		public string Fov
		{
			get { return m_Fov; }
			set { m_Fov = value; FovID = Convert.ToInt32(value); }
		}

		#endregion
	}

	public class NanoFovImageTagParser
	{
		#region constructor

		public NanoFovImageTagParser()
		{
			// The FOV group takes everything up to the dot, and the .TIF extension is matched
			// ignoring case.
			string sPattern = "(\\d{8})_([^_]+)_L(\\d+)_F([^\\.]+)\\.TIF$";
			m_Rx = new Regex(sPattern, RegexOptions.IgnoreCase);
		}

		#endregion

		#region parsing

		public List<NanoFovImageTag> GetTags(string path)
		{
			return GetTags(path, SearchOption.TopDirectoryOnly);
		}

		/// <summary>
		/// Scans for *.TIF files and skips any whose name does not parse. It then sorts with the
		/// tags' own CompareTo, which orders by date, cartridge, lane and FOV.
		/// </summary>
		public List<NanoFovImageTag> GetTags(string path, SearchOption searchOption)
		{
			List<NanoFovImageTag> tags = new List<NanoFovImageTag>();

			DirectoryInfo di = new DirectoryInfo(path);
			FileInfo[] fis = di.GetFiles("*.TIF", searchOption);
			foreach (FileInfo fi in fis)
			{
				NanoFovImageTag tag = Parse(fi);
				if (null != tag)
				{
					tags.Add(tag);
				}
			}

			tags.Sort();

			return tags;
		}

		public NanoFovImageTag Parse(FileInfo info)
		{
			NanoFovImageTag tag = null;
			Match match = m_Rx.Match(info.Name);
			int fovId;
			// TryParse skips files whose FOV text is not numeric instead of letting the Fov setter
			// throw. For example, "12345678_C1_L2_F015.tif" gives FovID 15.
			if (match.Success && int.TryParse(match.Groups[4].Value, out fovId))
			{
				tag = new NanoFovImageTag();
				tag.Date = Convert.ToInt32(match.Groups[1].Value);
				tag.CartridgeID = match.Groups[2].Value;
				tag.LaneID = Convert.ToInt32(match.Groups[3].Value);
				tag.Fov = match.Groups[4].Value;
				tag.FovID = Convert.ToInt32(tag.Fov);
				tag.Info = info;
			}
			return (tag);
		}
		#endregion

		#region properties

		Regex m_Rx;

		#endregion
	}

	#endregion

	#region NanoFovImageTagSorter

	/// <summary>
	/// Optionally compares directory names first, using current-culture comparison with the chosen
	/// options, then falls back to tag order. Setting Ascending to false negates the result.
	/// </summary>
	public class NanoFovImageTagSorter : IComparer
	{
		#region constructor

		public NanoFovImageTagSorter()
		{
			m_CompareInfo = CultureInfo.CurrentCulture.CompareInfo;
			m_CompareOptions = CompareOptions.IgnoreCase;
			m_ComparePaths = false;
			m_SortAscending = true;
		}

		#endregion

		#region properties

		CompareInfo m_CompareInfo;
		CompareOptions m_CompareOptions;
		bool m_ComparePaths;
		bool m_SortAscending;

		public bool Ascending
		{
			get { return (m_SortAscending); }
			set { m_SortAscending = value; }
		}

		public bool ComparePaths
		{
			get { return (m_ComparePaths); }
			set { m_ComparePaths = value; }
		}

		public CompareOptions Options
		{
			get { return (m_CompareOptions); }
			set { m_CompareOptions = value; }
		}
		#endregion

		#region IComparer Members

		public int Compare(object x, object y)
		{
			// Both arguments are expected to be NanoFovImageTag instances. Anything else arrives
			// as null.
			int result = CompareCore(x as NanoFovImageTag, y as NanoFovImageTag);
			return (m_SortAscending ? result : -result);
		}

		private int CompareCore(NanoFovImageTag x, NanoFovImageTag y)
		{
			int result = 0;
			if (m_ComparePaths)
			{
				result = m_CompareInfo.Compare(x.Info.DirectoryName, y.Info.DirectoryName, 
					m_CompareOptions);
				if (result != 0)
				{
					return result;
				}
			}
			return x.CompareTo(y);
		}
		#endregion
	}

	#endregion

}

namespace TalviTo.IO
{
	#region NanoFovResultsTag, NanoFovResultsTagParser classes

	/// <summary>
	/// An FOV tag that also carries the source file and a type segment parsed from the file name.
	/// </summary>
	public class NanoFovResultsTag:NanoFovTag
	{
		#region constructor

		public NanoFovResultsTag():base()
		{
			m_Type = null;
		}

		#endregion

		#region properties

		FileInfo m_Info;
		public FileInfo Info
		{
			get { return m_Info; }
			set { m_Info = value; }
		}

		string m_Type;
		public string Type
		{
			get { return (m_Type); }
			set { m_Type = value; }
		}
		#endregion
	}

	public class NanoFovResultsTagParser
	{
		#region constructor

		public NanoFovResultsTagParser()
		{
			// The default type pattern "[^.]+" can itself contain underscores. The default
			// extension is any three word characters.
			m_Rx = null; SpecifyPattern("[^.]+", "\\w{3}");
		}
		#endregion

		#region parsing

		/// <summary>
		/// "12345678_C1_L2_F3_Spots.CSV" gives LaneID 2, FovID 3 and Type "Spots". A name that does
		/// not match returns null.
		/// </summary>
		public NanoFovResultsTag Parse(FileInfo info)
		{
			NanoFovResultsTag tag = null;
			Match match = m_Rx.Match(info.Name);
			if (match.Success)
			{
				tag = new NanoFovResultsTag();
				tag.Date = Convert.ToInt32(match.Groups[1].Value);
				tag.CartridgeID = match.Groups[2].Value;
				tag.LaneID = Convert.ToInt32(match.Groups[3].Value);
				tag.FovID = Convert.ToInt32(match.Groups[4].Value);
				tag.Type = match.Groups[5].Value;
				tag.Info = info;
			}
			return (tag);
		}

		public void SpecifyPattern(string sType, string sExt)
		{
			// sType and sExt are inserted as raw regex fragments. Groups 5 and 6 capture the type
			// and the extension.
			string sPattern = "(\\d{8})_([^_]+)_L(\\d+)_F(\\d+)_(" + sType + ")\\.(" + sExt + ")$";
			m_Rx = new Regex(sPattern, RegexOptions.IgnoreCase);
		}
		#endregion

		#region properties

		Regex m_Rx;

		#endregion
	}
	#endregion
}

namespace TalviTo.IO
{
	#region NanoINIAccessor class

	/// <summary>
	/// Reads and writes keys in the INI file at m_Path through the Win32 profile-string functions,
	/// passing ANSI strings.
	/// </summary>
	public class NanoINIAccessor
	{
		[System.Runtime.InteropServices.DllImport
		("kernel32", EntryPoint = "WritePrivateProfileString")]
		static extern int WritePrivateProfileString([System.Runtime.InteropServices.MarshalAs
		(System.Runtime.InteropServices.UnmanagedType.LPStr)]string section,
		[System.Runtime.InteropServices.MarshalAs
		(System.Runtime.InteropServices.UnmanagedType.LPStr)] string key,
		[System.Runtime.InteropServices.MarshalAs
		(System.Runtime.InteropServices.UnmanagedType.LPStr)] string val,
		[System.Runtime.InteropServices.MarshalAs
		(System.Runtime.InteropServices.UnmanagedType.LPStr)] string filePath);

		[System.Runtime.InteropServices.DllImport
		("kernel32", EntryPoint = "GetPrivateProfileString")]
		static extern int GetPrivateProfileString([System.Runtime.InteropServices.MarshalAs
		(System.Runtime.InteropServices.UnmanagedType.LPStr)] string section,
		[System.Runtime.InteropServices.MarshalAs
		(System.Runtime.InteropServices.UnmanagedType.LPStr)] string key,
		[System.Runtime.InteropServices.MarshalAs
		(System.Runtime.InteropServices.UnmanagedType.LPStr)] string def,
		StringBuilder retVal, int size, [System.Runtime.InteropServices.MarshalAs
		(System.Runtime.InteropServices.UnmanagedType.LPStr)] string filePath);

		public NanoINIAccessor(string INIPath)
		{
			m_Path = INIPath;
		}

		private string m_Path;

		public void Write(string section, string key, string sValue)
		{
			WritePrivateProfileString(section, key, sValue, m_Path);
		}

		/// <summary>
		/// The buffer size includes the terminator, so at most 254 characters are returned. A
		/// missing key yields the empty default.
		/// </summary>
		public string Read(string section, string key)
		{
			int iSize = 255;
			var sb = new StringBuilder(iSize);
			GetPrivateProfileString(section, key, "", sb, iSize, m_Path);
			return (sb.ToString());
		}
	}
	#endregion
}

namespace TalviTo.IO.Constants
{
	#region NanoScanConstants class

    /// <summary>
    /// File extensions, each with a leading dot, in upper case.
    /// </summary>
    public static class NanoScanConstants
	{
		public static string ExtDotCsvFile = ".CSV";
		public static string ExtDotConfigFile = ".INI";
		public static string ExtDotLogFile = ".LOG";
		public static string ExtDotRawImageFile = ".TIF";
	}
	#endregion
}
