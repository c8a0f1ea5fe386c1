/*
 * Reads a file or stream divided into sections headed by [name] or <name> lines, one section at a
 * time. MoveToNextSection scans raw lines for the next header. ReadLine and ReadSection then
 * return that section's non-empty lines that do not start with ';', until a bracket-led line or
 * the stream end stops them. Peek reads a whole line ahead into a one-line buffer, which the next
 * private ReadLine returns. Open rewinds to the start by reopening the file or seeking the stream.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using TalviTo.IO.Constants;


namespace TalviTo.IO
{	
	/// <summary>
	/// NanoSSVReader is a class for extracting sections from a .ini file or .rcc file.
	/// </summary>
	public class NanoSSVReader : IDisposable
	{
		private bool disposed;
		
		private FileShare m_ShareMode;
		private SSVBracketType m_BracketType;
		private string m_Filepath;
		private string m_Section;
		/// <summary>
		/// Holds the line Peek read ahead; while m_ConsumeBufferedLine is set, the next
		/// ReadLine(true) returns this line instead of reading the stream.
		/// </summary>
		private string m_BufferedLine;
		private StreamReader m_StreamReader;
		private Regex m_RxSectionTag;
		private bool m_ConsumeBufferedLine;
		/// <summary>
		/// This is 1 while a section is open to ReadLine, and 0 after that section's end, the next
		/// header or the stream end.
		/// </summary>
		private int m_SectionActive;
		/// <summary>
		/// Counts lines returned since the last Open, not counting Peek; MoveToSection reads 0 as
		/// being at the top.
		/// </summary>
		private int m_LineNumber;
		
		#region Constructors
		/// <summary>
		/// Close and Dispose close this stream through the StreamReader, and Open seeks it back to
		/// 0, so the rewinding calls need a seekable stream.
		/// </summary>
		public NanoSSVReader (Stream stream, SSVBracketType bracketType)
		{
			m_ShareMode = FileShare.Read;
			m_BracketType = bracketType;
			this.Open(stream);
			// This call must follow the m_BracketType assignment, because InitializeRegex reads
			// the field, not its argument.
			this.InitializeRegex(bracketType);
		}// NanoSSVReader
		
		
		public NanoSSVReader (string filepath, SSVBracketType bracketType)
		{
			m_ShareMode = FileShare.Read;
			
			m_Filepath = filepath;
			m_BracketType = bracketType;
			
			this.Open();
			this.InitializeRegex(bracketType);
		}// NanoSSVReader
		
		
		private NanoSSVReader (string filepath, SSVBracketType bracketType, FileShare shareMode)
		{
			m_ShareMode = shareMode;
			
			m_Filepath = filepath;
			m_BracketType = bracketType;
			
			this.Open();
			this.InitializeRegex(bracketType);
		}// NanoSSVReader
		#endregion
		
		
		#region IDisposable members
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.Close();
				}
				
				this.disposed = true;
			}
		}// Dispose
		#endregion
		
		#region Public Methods
		public void Close()
		{
			if(m_StreamReader != null)
			{
				m_StreamReader.Close();
			}
		}// Close
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}// Dispose
		#endregion
		
		
		#region Public Properties
		public string Section
		{
			get { return m_Section; }
		}// Section
		#endregion
		
		#region Section methods
		/// <summary>
		/// Drops any open section and reads raw lines, comments included, until one matches,
		/// returning null at end of stream; for example "[Lanes]" gives "Lanes", while
		/// "&lt;/Lanes&gt;" never matches in angled mode.
		/// </summary>
		public string MoveToNextSection()
		{
			string line;
			
			m_Section = null;
			m_SectionActive = 0;
			
			while((line = this.ReadLine(true)) != null)
			{
				Match m = m_RxSectionTag.Match(line);
				if(m.Success)
				{
					m_Section = m.Groups[1].Value;
					m_SectionActive = 1;
					break;
				}
			}// while
			return m_Section;
		}// MoveToNextSection
		
		/// <summary>
		/// Searches forward, then once more from the top if lines had already been read. With
		/// m_LineNumber at 12, a miss reopens and the counter drops to 0. The second pass clears
		/// bReopen, and a second miss returns false.
		/// </summary>
		public bool MoveToSection(string name)
		{
			bool bReopen = true;
			string strSectionName;
			while (bReopen)
			{
				if (m_LineNumber == 0)
					bReopen = false;

				while ((strSectionName = this.MoveToNextSection()) != null)
				{
					if (strSectionName.Equals(name))
						return true;
				}

				if (bReopen)
					this.Open();
			}
			return false;
		}// MoveToSection

		public void Open()
		{
			this.Open(m_ShareMode);
		}
		
		public string ReadLine()
		{
			return this.GetNextActiveSectionLine();
		}// ReadLine
		
		public ArrayList ReadSection()
		{
			ArrayList section = new ArrayList();
			string line;
			
			while((line = this.ReadLine()) != null) section.Add(line);
			
			return section;
		}// ReadSection
		
		public ArrayList ReadSectionHeaders()
		{
			ArrayList headers = new ArrayList();
			string tag;
			
			// Rewinds before and after listing, so the reader ends at the start with no section
			// open.
			this.Open();
			while((tag = this.MoveToNextSection()) != null) headers.Add(tag);
			this.Open();
			
			return headers;
		}// ReadSectionHeaders
		
		public SortedList ReadSections()
		{
			SortedList sections = new SortedList();
			string tag;
			
			this.Open();
			while((tag = this.MoveToNextSection()) != null) sections.Add(tag, this.ReadSection());
			
			return sections;
		}// ReadSections
		#endregion
		
		#region Static methods
		/// <summary>
		/// The line is assumed to contain a comma-delimited .ini value.
		/// </summary>
		/// <param name="line">Input line</param>
		/// <returns>String[]: actual values</returns>
		public static string[] ConvertCSVLineToArray(string line)
		{
			// There is no quote handling: "a,,b" yields three items, and the middle one is empty.
			return line.Split(new Char[] { ','});
		}// ConvertCSVLineToArray
		
		public static DictionaryEntry ConvertINILineToEntry(string line)
		{
			DictionaryEntry entry = new DictionaryEntry();
			
			if(!(string.IsNullOrEmpty(line)))
			{
				// The key stops at the first '=', so "a=b=c" gives key "a" and value "b=c"; a null
				// or empty line, or one without '=', leaves Key null.
				Match m = Regex.Match(line, @"^([^=]+)=(.*)$");
				if(m.Success)
				{
					entry.Key = m.Groups[1].Value;
					entry.Value = m.Groups[2].Value;
				}
				else
				{
					entry.Key = null;
					entry.Value = null;
				}
			}// if
			
			return entry;
		}// ConvertINILineToEntry
		
		public static SortedList ConvertINISectionToSortedList(ArrayList section)
		{
			SortedList sortedList = new SortedList(section.Count);
			for(int i=0; i<section.Count; i++)
			{
				string line = (string) section[i];
				DictionaryEntry entry = NanoSSVReader.ConvertINILineToEntry(line);
				// Keyless lines are skipped, and a repeated key makes SortedList.Add throw
				// ArgumentException.
				if(entry.Key != null) sortedList.Add(entry.Key, entry.Value);
			}// for
			return sortedList;
		}// ConvertINISectionToSortedList
		#endregion
		
		#region Private Methods
		private string GetNextActiveSectionLine()
		{
			int i = -1;
			string line = null;
			if(m_SectionActive != 0)
			{
				while( (i=this.Peek()) >= 0 )
				{
					// In square mode a '[' line stays buffered, so MoveToNextSection reads it next
					// as the header; in angled mode the '<' line is consumed here.
					if(m_BracketType==SSVBracketType.Square)
					{
						if(i==(int)INICtrlVal.BracketLeft) // [
					    {
							m_SectionActive = 0;
					    }
					}// SSVBracketType.Square
					else
					{
						if(i==(int)INICtrlVal.AngleLeft) // <
						{
							m_SectionActive = 0;
							line = this.ReadLine(true);
						}
					}
					
					if(m_SectionActive != 0)
					{
						line = this.ReadLine(true);
						// Empty lines and lines starting with ';' are dropped, and the loop peeks
						// again.
						if((!(string.IsNullOrEmpty(line))) && (i != (int)INICtrlVal.Semicolon))
						{
							return line;
						}
					}
					else return null;
				}// while
				
				// The stream ended inside the section, so the section closes and null is returned.
				m_SectionActive = 0;
				line = null;
			}// if m_SectionActive
			return line;
		}// GetNextActiveSectionLine
		
		private void Initialize()
		{
			m_ConsumeBufferedLine = false;
			m_BufferedLine = null;
			m_Section = null;
			m_StreamReader = null;
			m_SectionActive = 0;
			m_LineNumber = 0;
		}// Initialize
		
		private void InitializeRegex(SSVBracketType bracketType)
		{
			if(m_BracketType == SSVBracketType.Angled)
			{
				m_RxSectionTag = new Regex(@"^\<([^/].+)>");
			}
			else
			{
				m_RxSectionTag = new Regex(@"^\[(.+)]");
			}
		}// InitializeRegex
		
		private void Open(FileShare shareMode)
		{
			// A stream-backed reader has no path, so this rewinds the same stream and discards
			// data buffered before the seek; the reader is kept aside because Initialize nulls
			// m_StreamReader.
			if(m_Filepath == null && m_StreamReader != null)
			{
				StreamReader reader = m_StreamReader;
				reader.BaseStream.Seek(0, SeekOrigin.Begin);
				reader.DiscardBufferedData();
				this.Initialize();
				m_StreamReader = reader;
				return;
			}
			if(m_StreamReader != null)
			{
				this.Close();
			}
			this.Initialize();
			FileStream fStream = new FileStream(
				m_Filepath,
				FileMode.Open,
				FileAccess.Read,
				shareMode
			);
			m_StreamReader = new StreamReader(fStream);
		}// Open
		
		private void Open(Stream fStream)
		{
			if(m_StreamReader != null)
			{
				this.Close();
			}
			this.Initialize();
			m_StreamReader = new StreamReader(fStream);
		}// Open
		#endregion
		
		#region Private methods
		private int Peek()
		{
			m_ConsumeBufferedLine = true;
			m_BufferedLine = m_StreamReader.ReadLine();
			
			if(m_BufferedLine != null)
			{
				// Returns the next line's first character code, 0 for an empty line and -1 at end
				// of stream.
				if(m_BufferedLine.Length > 0) return (int) m_BufferedLine[0];
				else return 0;
			}
			else return -1;
		}// Peek
		
		private string ReadLine(bool server)
		{
			m_LineNumber++;
			if(m_ConsumeBufferedLine)
			{
				m_ConsumeBufferedLine = false;
				
				string bufferedLine = m_BufferedLine;
			    m_BufferedLine = null;
			    return bufferedLine;
			}
			else return m_StreamReader.ReadLine();
		}// ReadLine
		#endregion
	}// NanoSSVReader
}// TalviTo.IO
