/*
 * Reads and writes a cartridge definition text file that is split into angle-bracketed sections,
 * filling or serializing a NanoCartridge and its lanes and samples. Read checks the path, lets
 * ReadHeader open a NanoSSVReader in m_in and parse the Header section, then picks a
 * version-specific parser that continues from the same reader position and adds NanoLane entries
 * to the cartridge's LaneList. Write opens m_out through Open with FileMode.Create, builds the 1.3
 * layout in Write_1_3, emits each section through AppendSection, then flushes. Close releases both
 * streams. Failures mostly come back as a false result with a message left in Error rather than as
 * exceptions.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using TalviTo.IO.Constants;

namespace TalviTo.IO
{
	#region -- NanoCDFReader_v1_0 --

	/// <summary>
	/// Holds one file path, one cartridge object and at most one reader and one writer; Read fills
	/// Cartridge from the file and Write serializes it back.
	/// </summary>
	public class NanoCDFFile : IDisposable
	{
		/// <summary>
		/// Guards Dispose(bool) so Close runs only on the first disposal.
		/// </summary>
		private Boolean disposed = false;

		/// <summary>
		/// Created by ReadHeader and left positioned just after the Header section; each Read_x
		/// method continues reading from that position.
		/// </summary>
		NanoSSVReader m_in = null;
		/// <summary>
		/// Created by Open; AppendSection writes into it, so a successful Open must come before any
		/// section is appended.
		/// </summary>
		StreamWriter m_out = null;

		/// <summary>
		/// Records the mode last passed to Open; Write always passes Create, so Append is only the
		/// initial value.
		/// </summary>
		System.IO.FileMode m_FileMode = System.IO.FileMode.Append;

		/// <summary>
		/// While set, Open returns true at once without opening another stream; Close clears it.
		/// </summary>
		Boolean m_bOpened = false;

		/// <summary>
		/// When true, the writers add a StagePosition header row, and the 1.2 and 1.3 writers also
		/// add CartridgeBarcode; ReadHeader reads these back as the fifth and sixth header rows.
		/// </summary>
		Boolean m_SaveSystemValues = false;

		/// <summary>
		/// Holds the last failure message; nothing clears it on success, so it is meaningful only
		/// after a method has returned false.
		/// </summary>
		String m_Error = "";
		String m_FilePath = "";
		String m_Version = "";
		NanoCartridge m_Cartridge = null;

		/// <summary>
		/// Inclusive upper bound for a lane's FovCount when reading: 10000 is accepted and 10001 is
		/// rejected.
		/// </summary>
		Int32 m_MaxFovCout = 10000;
		/// <summary>
		/// Appended to every invalid-SampleID message so the user sees which characters
		/// NanoCartridgeRules rejects.
		/// </summary>
		String m_InvalidCharInfoStr = "Please remove any of the following invalid characters.\n" + NanoCartridgeRules.GetInvalidCartridgeChars();

		#region --- Constructors ---
		/// <summary>
		/// Only stores the path and creates an empty cartridge; no file is touched until Read or
		/// Write.
		/// </summary>
		public NanoCDFFile(String filepath)
		{
			this.m_FilePath = filepath;
			this.m_Cartridge = new NanoCartridge();
		}
		#endregion

		#region --- IDisposable Implementation ---

		/// <summary>
		/// Only the disposing path closes the streams; the other path just sets the flag.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					Close();
				}
				this.disposed = true;
			}
		}

		/// <summary>
		/// Suppresses finalization after the streams have been closed through Dispose(true).
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region --- Public properties ---
		public String Error
		{
			get { return m_Error; }
		}

		public String FilePath
		{
			set { this.m_FilePath = value; }
			get { return this.m_FilePath; }
		}

		public String FileVersion
		{
			set { this.m_Version = value; }
			get { return this.m_Version; }
		}

		/// <summary>
		/// Replacing the cartridge changes what Write serializes and what Read fills; a null value
		/// makes Write fail with a no-cartridge message and makes ReadHeader fail with the
		/// exception's message.
		/// </summary>
		public NanoCartridge Cartridge
		{
			set { this.m_Cartridge = value; }
			get { return this.m_Cartridge; }
		}

		/// <summary>
		/// Affects only the header rows that the writers emit.
		/// </summary>
		public Boolean SaveSystemValues
		{
			get { return m_SaveSystemValues; }
			set { m_SaveSystemValues = value; }
		}

		#endregion

		/// <summary>
		/// Close
		/// </summary>
		public void Close()
		{
			// Closes the writer first, then the reader; any exception is kept in m_Error instead
			// of being thrown. The fields keep their objects afterwards, and Open can run again
			// because the flag is cleared.
			try
			{
				m_bOpened = false;

				if (m_out != null) m_out.Close();
				if (m_in != null) m_in.Close();

			}
			catch(Exception e)
			{
				m_Error = e.Message;
			}
		}

		/// <summary>
		/// Open
		/// </summary>
		public Boolean Open(System.IO.FileMode fileMode)
		{
			// If a stream is already open, the requested mode is ignored and the earlier stream
			// stays in use.
			if (m_bOpened) return true;

			if (String.IsNullOrEmpty(this.m_FilePath))
			{
				m_Error = "Filepath cannot be empty";
				return false;
			}
			try
			{
				m_FileMode = fileMode;
				// The file is opened for writing only, while FileShare.Read still lets other
				// readers open it during the write.
				FileStream fs = new FileStream(this.m_FilePath, m_FileMode, FileAccess.Write, FileShare.Read);
				m_out = new StreamWriter(fs);
			}
			catch(Exception e)
			{
				if (m_out != null) m_out.Close();

				// The exception text is prefixed so callers can tell an open failure apart from a
				// later write failure.
				m_Error = "Open failed: " + e.Message;
				return false;
			}
			m_bOpened = true;

			return true;
		}

		/// <summary>
		/// Read
		/// </summary>
		public Boolean Read()
		{
			// Read does not use Open; its reader is created later, inside ReadHeader.
			if (String.IsNullOrEmpty(this.m_FilePath))
			{
				m_Error = "Filepath cannot be empty";
				return false;
			}

			FileInfo fi1 = new FileInfo(this.m_FilePath);
			if (!fi1.Exists)
			{
				m_Error = "File does not exist: " + this.m_FilePath;
				return false;
			}

			// ReadHeader must run first, because it sets m_Version for the choice below and moves
			// m_in past the Header section.
			Boolean bret = ReadHeader();

			if (bret)
			{
				// Versions are compared as exact strings: "1" and "1.0" use Read_1_0, "1.1" and
				// "1.2" share Read_1_1, and "1.3" uses Read_1_3. Any other value, such as "2.0",
				// is reported as unsupported.
				if (m_Version == "1.0" || m_Version == "1")
					bret = Read_1_0();
                else if (m_Version == "1.1" || m_Version == "1.2")
					bret = Read_1_1();
				else if (m_Version == "1.3")
					bret = Read_1_3();
				else
				{
					m_Error = "Unsupported file version: " + m_Version;
					bret = false;
				}
			}

			// Runs whether parsing succeeded or not, so the reader is released in both cases.
			Close();

			return bret; 
		}

		/// <summary>
		/// Write
		/// </summary>
		public Boolean Write()
		{
			if (String.IsNullOrEmpty(this.m_FilePath))
			{
				m_Error = "Filepath cannot be empty";
				return false;
			}						

			// Create makes a new file or truncates an existing one, unless an earlier Open is
			// still active, in which case that stream is reused.
			if (!Open(System.IO.FileMode.Create))
				return false;

			// Write always emits the 1.3 layout; it does not call the other writers.
			Boolean bret = Write_1_3();

			if (bret)
			{
				try
				{
					// Flush is attempted only when every section was built; a failing flush still
					// turns the result into false, and Close runs in either case.
					m_out.Flush();
				}
				catch(Exception e)
				{
					m_Error = e.Message;
					bret = false;
				}
			}

			Close();

			return bret;
		}

		#region --- Helper methods ---
		/// <summary>
		/// AppendSection
		/// </summary>
		private Boolean AppendSection(String SectionTag, ArrayList Entries)
		{
			try
			{
				// Each section is written as an opening <Tag> line, one line per entry, a closing
				// </Tag> line and a blank line; for example, four header entries produce seven
				// lines.
				m_out.WriteLine(String.Format("<{0}>", SectionTag));

				// Every entry is cast to String, so a non-string element throws and ends in the
				// catch below with a false result.
				foreach(String s in Entries)
					m_out.WriteLine(s);

				m_out.WriteLine(String.Format("</{0}>", SectionTag));
				m_out.WriteLine("");
			}
			catch(Exception e)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads and checks the Header section and copies its values into m_Version and
		/// m_Cartridge; it leaves m_in open just past the section so the caller's version parser
		/// can continue.
		/// </summary>
		private Boolean ReadHeader()
		{
			Boolean bret = true;
			String sec = "";
			String sec_needed = "";
			String[] m;
			String[] reqCDFHEaderSectionTags;

			try
			{				
				// Closing any earlier reader lets a repeated Read start again from the beginning
				// of the file.
				if (m_in != null) m_in.Close();
				// Angled brackets match the <Tag> lines that AppendSection writes.
				this.m_in = new NanoSSVReader(this.m_FilePath, Constants.SSVBracketType.Angled);

				sec = this.m_in.MoveToNextSection();
				sec_needed = Constants.CDFSectionTags.Header.ToString();

				if (String.IsNullOrEmpty(sec))
				{
					this.m_Error = String.Format("Missing <{0}> section.", sec_needed);
					return false;
				}

				// The header must be the very first section; a file that starts with Samples fails
				// here.
				if (!sec.Equals(sec_needed))
				{
					this.m_Error = String.Format("<{0}> must be the first section.", sec_needed);
					return false;
				}

				ArrayList al = m_in.ReadSection();

				// The minimum entry count is the number of names in CDFHeaderTags.
				reqCDFHEaderSectionTags = Enum.GetNames(typeof(TalviTo.IO.Constants.CDFHeaderTags));

				// When the section has too few entries, each required name is looked up in the
				// first field of every entry so that the error can name the first missing one.
				if (al.Count < reqCDFHEaderSectionTags.Length)
				{
					m_Error = String.Format("<{0}> section should have at least {1} entries.", sec_needed, reqCDFHEaderSectionTags.Length);

					for (int i=0; i<reqCDFHEaderSectionTags.Length; i++)
					{
						Boolean found = false;
						for(int j=0; j<al.Count; j++)
						{
							m = NanoSSVReader.ConvertCSVLineToArray((String)al[j]);
							if (reqCDFHEaderSectionTags[i] == m[0])
							{
								found = true;
								break;
							}
						}
			
						if (!found)
						{
							m_Error = String.Format("<{0}> section is missing {1} entry.", sec_needed, reqCDFHEaderSectionTags[i]);
							return false;
						}
					}
					
					m_Error = "Error code region reached while reading CDF";
					return false;
				}

				// Values are taken by row position, not by tag: row 0 gives the version, 1 the
				// cartridge ID, 2 the email and 3 the archive folder, each from the field after
				// the tag. For example, "FileVersion,1.3" sets m_Version to "1.3".
				m = NanoSSVReader.ConvertCSVLineToArray((String)al[0]);
				m_Version = m[1];

				m = NanoSSVReader.ConvertCSVLineToArray((String)al[1]);
				m_Cartridge.ID = m[1];

				m = NanoSSVReader.ConvertCSVLineToArray((String)al[2]);
				m_Cartridge.Email = m[1];

				m = NanoSSVReader.ConvertCSVLineToArray((String)al[3]);
				m_Cartridge.ArchiveFolder = m[1];

				// The optional fifth row is where the writers put StagePosition. It is stored as a
				// zero-based Index, so a value of 3 gives Index 2, and the writers add 1 back. A
				// non-numeric value throws and is caught below.
				if (al.Count>=5)
				{
					m = NanoSSVReader.ConvertCSVLineToArray((String)al[4]);
					m_Cartridge.Index = System.Convert.ToInt32(m[1]) - 1;
				}

				// The optional sixth row is where the 1.2 and 1.3 writers put CartridgeBarcode.
				if (al.Count>=6 )
				{
					m = NanoSSVReader.ConvertCSVLineToArray((String)al[5]);
					m_Cartridge.Barcode = m[1];
				}
			}
			catch (Exception e)
			{
				bret = false;
				m_Error = e.Message;
			}
			return bret;
		}

		/// <summary>
		/// Parses the 1.0 layout, which has a Samples section followed by a Lanes section: samples
		/// are collected by ID first, and then each lane row must refer to one of them.
		/// </summary>
		private Boolean Read_1_0()
		{
			String sec = "";
			String sec_needed = "";
			String[] m = null, reqSamplesSectionTags = null, reqLanesSectionTags = null;

			try
			{
				// Guards against being called without ReadHeader having opened the reader.
				if (this.m_in == null)
				{
					this.m_Error = "File stream should already be open";
					return false;
				}

				sec = m_in.MoveToNextSection();
				sec_needed = Constants.CDFSectionTags.Samples.ToString();

				if (String.IsNullOrEmpty(sec))
				{
					m_Error = String.Format("Missing <{0}> section.", sec_needed);
					return false;
				}

				if (!sec.Equals(sec_needed))
				{
					m_Error = String.Format("<{0}> must be the second section.", sec_needed);
					return false;
				}

				ArrayList al = this.m_in.ReadSection();
				// The first row of the section holds column names, so at least two rows are needed
				// to carry any sample data.
				if (al.Count == 0)
				{
					m_Error = String.Format("<{0}> section has no data.", sec_needed);
					return false;
				}

				if (al.Count == 1)
				{
					m_Error = String.Format("<{0}> section does not contain any sample information.", sec_needed);
					return false;
				}

				// Each name in CDFSamplesTags must appear somewhere in the column row, in any
				// order, but the values below are still read by fixed position (ID, Owner,
				// Comments, Date, GeneRLF at 0 to 4).
				reqSamplesSectionTags = Enum.GetNames(typeof(TalviTo.IO.Constants.CDFSamplesTags));
				m = NanoSSVReader.ConvertCSVLineToArray((String)al[0]);

				for (int i=0; i<reqSamplesSectionTags.Length; i++)
				{
					Boolean found = false;
					for(int j=0; j<m.Length; j++)
					{
						if (reqSamplesSectionTags[i] == m[j])
						{
							found = true;
							break;
						}
					}
			
					if (!found)
					{
						m_Error = String.Format("<{0}> section is missing {1} column.", sec_needed, reqSamplesSectionTags[i]);
						return false;
					}
				}

				SortedList sl = new SortedList();
				for (Int32 i=1; i<al.Count; i++)
				{
					String s = (String)al[i];
					m = NanoSSVReader.ConvertCSVLineToArray(s);

					if (m.Length < reqSamplesSectionTags.Length)
					{
						m_Error = String.Format("<{0}> section line {1}, must contain at least {2} entries.", sec_needed, (i+1), reqSamplesSectionTags.Length);
						return false;
					}

					NanoSample sample = new NanoSample();
					sample.ID = m[0];

					// The SampleID is checked against the cartridge rules before the empty check
					// further down.
					if (!NanoCartridgeRules.IsSampleIDValid(sample.ID))
					{
						m_Error = String.Format("<{0}> section line {1}, Invalid SampleID.\n{2}", sec_needed, (i+1), m_InvalidCharInfoStr);
						return false;
					}

					sample.Owner = m[1];
					sample.Comments = m[2];
					sample.Date = m[3];
					sample.GeneRLF = m[4];

                    // A trailing ".RLF" is removed regardless of case, so "Panel.rlf" is stored as
                    // "Panel".
                    if (sample.GeneRLF.EndsWith(".RLF", StringComparison.CurrentCultureIgnoreCase))
                        sample.GeneRLF = sample.GeneRLF.Substring(0, sample.GeneRLF.Length - 4);

					if (String.IsNullOrEmpty(sample.ID))
					{
						m_Error = String.Format("<{0}> section line {1}, SampleID cannot be empty.", sec_needed, (i+1));
						return false;
					}

					// Sample IDs must be unique within the section; checking first gives a
					// readable message instead of the exception SortedList.Add would throw.
					if (sl.Contains(sample.ID))
					{
						m_Error = String.Format("<{0}> section line {1}, SampleID {2} is already defined.", sec_needed, (i+1), sample.ID);
						return false;
					}

					sl.Add(sample.ID, sample);
				}

				//
				// Lanes section
				//
				sec = m_in.MoveToNextSection();
				sec_needed = Constants.CDFSectionTags.Lanes.ToString();

				if (String.IsNullOrEmpty(sec))
				{
					m_Error = String.Format("Missing <{0}> section.", sec_needed);
					return false;
				}

				// The Lanes section must come immediately after Samples.
				if (!sec.Equals(sec_needed))
				{
					m_Error = String.Format("<{0}> must be the third section.", sec_needed);
					return false;
				}

				al = m_in.ReadSection();
				if (al.Count == 0)
				{
					m_Error = String.Format("<{0}> section has no data", sec_needed);
					return false;
				}

				if (al.Count == 1)
				{
					m_Error = String.Format("<{0}> section does not contain any lane information", sec_needed);
					return false;
				}

				// Lane columns are checked by name, in the same way as the sample columns, but
				// read by position: SampleID, LaneID, FovCount.
				reqLanesSectionTags = Enum.GetNames(typeof(TalviTo.IO.Constants.CDFLanesTags));
				m = NanoSSVReader.ConvertCSVLineToArray((String)al[0]);

				for (int i=0; i<reqLanesSectionTags.Length; i++)
				{
					Boolean found = false;
					for(int j=0; j<m.Length; j++)
					{
						if (reqLanesSectionTags[i] == m[j])
						{
							found = true;
							break;
						}
					}
			
					if (!found)
					{
						m_Error = String.Format("<{0}> section is missing {1} column.", sec_needed, reqLanesSectionTags[i]);
						return false;
					}
				}

				for (Int32 i=1; i<al.Count; i++)
				{
					String s = (String)al[i];
					m = NanoSSVReader.ConvertCSVLineToArray(s);

					if (m.Length < reqLanesSectionTags.Length)
					{
						m_Error = String.Format("<{0}> section line {1}, must contain at least {2} entries.", sec_needed, (i+1), reqLanesSectionTags.Length);
						return false;
					}


					NanoLane lane = new NanoLane();
					try
					{
						lane.SampleID = m[0];

						try
						{
							lane.ID = System.Convert.ToInt32(m[1]);
							// Lane IDs must lie from 1 to 12 inclusive: "0" and "13" are rejected,
							// and non-numeric text ends in the catch below with the same message.
							if (lane.ID <= 0 || lane.ID > 12)
							{
								m_Error = String.Format("<{0}> section line {1}, LaneID must be a number between 1 and 12", sec_needed, (i+1));
								return false;
							}
						}
						catch(Exception)
						{
							m_Error = String.Format("<{0}> section line {1}, LaneID must be a number between 1 and 12", sec_needed, (i+1));
							return false;
						}

						try
						{							
							lane.FovCount = System.Convert.ToInt32(m[2]);

							// FovCount may be from 0 to m_MaxFovCout inclusive; a negative or
							// non-numeric value produces the same message.
							if (lane.FovCount < 0 || lane.FovCount > m_MaxFovCout)
							{
								m_Error = String.Format("<{0}> section line {1}, FovCount must be a number between 0 and {2}", sec_needed, (i+1), m_MaxFovCout);
								return false;
							}
						}
						catch(Exception )
						{
							m_Error = String.Format("<{0}> section line {1}, FovCount must be a number between 0 and {2}", sec_needed, (i+1), m_MaxFovCout);
							return false;
						}
					}
					catch(Exception e2)
					{
						this.m_Error = String.Format("<{0}> section line {1}, conversion error: {2}", sec_needed, (i+1), e2.Message);
						return false;
					}

					if (String.IsNullOrEmpty(lane.SampleID))
					{
						m_Error = String.Format("<{0}> section line {1}, SampleID cannot be empty.", sec_needed, (i+1));
						return false;
					}


					NanoSample sample = null;
					{
						// The SortedList indexer returns null for an unknown key, which is how a
						// lane that names an undefined sample is detected.
						sample = (NanoSample)sl[lane.SampleID];

						if (sample == null)
						{
							m_Error = String.Format("<{0}> section line {1}, SampleID {2} is not defined.", sec_needed, (i+1), lane.SampleID);
							return false;
						}

						// Lanes share the NanoSample object from the Samples section, so several
						// lanes can point at one sample.
						lane.Sample = sample;
					}

					// LaneList is not emptied before reading, so IDs already present in this
					// cartridge also count as duplicates.
					if (!m_Cartridge.LaneList.Contains(lane.ID))
                    {
                        m_Cartridge.LaneList.Add(lane.ID,lane);
                    }
					else
					{
						m_Error = String.Format("<{0}> section line {1}, LaneID {2} is already defined.", sec_needed, (i+1), lane.ID);
						return false;
					}
				}
			}
			catch(Exception e)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to read CDF file - {0}", e.Message));
				return false;
			}
			return true;
		}

		// 1.1 and 1.2 identical during read
		private Boolean Read_1_1()
		{
			String sec = "";
			String sec_needed = "";
			String[] m = null, reqSamplesSectionTags = null;

			try
			{
				if (this.m_in == null)
				{
					this.m_Error = "File stream should already be open";
					return false;
				}

				sec = m_in.MoveToNextSection();
				sec_needed = Constants.CDFSectionTags.Samples.ToString();

				if (String.IsNullOrEmpty(sec))
				{
					m_Error = String.Format("Missing <{0}> section.", sec_needed);
					return false;
				}

				if (!sec.Equals(sec_needed))
				{
					m_Error = String.Format("<{0}> must be the second section.", sec_needed);
					return false;
				}

				ArrayList al = m_in.ReadSection();
				if (al.Count == 0)
				{
					m_Error = String.Format("<{0}> section has no data.", sec_needed);
					return false;
				}

				if (al.Count == 1)
				{
					m_Error = String.Format("<{0}> section does not contain any sample information.", sec_needed);
					return false;
				}

				reqSamplesSectionTags = Enum.GetNames(typeof(TalviTo.IO.Constants.CDFSamplesTags_1_1));
				m = NanoSSVReader.ConvertCSVLineToArray((String)al[0]);

				for (int i=0; i<reqSamplesSectionTags.Length; i++)
				{
					Boolean found = false;
					for(int j=0; j<m.Length; j++)
					{
						if (reqSamplesSectionTags[i] == m[j])
						{
							found = true;
							break;
						}
					}
			
					if (!found)
					{
						m_Error = String.Format("<{0}> section is missing {1} column.", sec_needed, reqSamplesSectionTags[i]);
						return false;
					}
				}

				for (Int32 i=1; i<al.Count; i++)
				{
					String s = (String)al[i];
					m = NanoSSVReader.ConvertCSVLineToArray(s);

					if (m.Length < reqSamplesSectionTags.Length)
					{
						m_Error = String.Format("<{0}> section line {1}, must contain at least {2} entries.", sec_needed, (i+1), reqSamplesSectionTags.Length);
						return false;
					}

					NanoSample sample = new NanoSample();
					// Unlike 1.0, there is no sample table: each row builds its own NanoSample, so
					// the same SampleID may appear on several lanes.
					sample.ID = m[1];

					if (!NanoCartridgeRules.IsSampleIDValid(sample.ID))
					{
						m_Error = String.Format("<{0}> section line {1}, Invalid SampleID.\n{2}", sec_needed, (i+1), m_InvalidCharInfoStr);
						return false;
					}

					sample.Owner = m[2];
					sample.Comments = m[3];
					sample.Date = m[4];
					sample.GeneRLF = m[6];

                    if (sample.GeneRLF.EndsWith(".RLF", StringComparison.CurrentCultureIgnoreCase))
                        sample.GeneRLF = sample.GeneRLF.Substring(0, sample.GeneRLF.Length - 4);

					if (String.IsNullOrEmpty(sample.ID))
					{
						m_Error = String.Format("<{0}> section line {1}, SampleID cannot be empty.", sec_needed, (i+1));
						return false;
					}

					//
					// Lane
					//
					NanoLane lane = new NanoLane();
					lane.Sample = sample;
					lane.SampleID = sample.ID;
					// Index was set by ReadHeader; adding 1 restores the file's one-based stage
					// position, so Index 2 gives StagePosition 3.
					lane.StagePosition = m_Cartridge.Index+1;

					try
					{
						lane.ID = System.Convert.ToInt32(m[0]);
						if (lane.ID <= 0 || lane.ID > 12)
						{
							m_Error = String.Format("<{0}> section line {1}, LaneID must be a number between 1 and 12", sec_needed, (i+1));
							return false;
						}
					}
					catch(Exception)
					{
						m_Error = String.Format("<{0}> section line {1}, LaneID must be a number between 1 and 12", sec_needed, (i+1));
						return false;
					}

					try
					{							
						// FovCount is in the sixth field, before GeneRLF in the seventh, matching
						// the column order Write_1_1 and Write_1_2 produce.
						lane.FovCount = System.Convert.ToInt32(m[5]);

						if (lane.FovCount < 0 || lane.FovCount > m_MaxFovCout)
						{
							m_Error = String.Format("<{0}> section line {1}, FovCount must be a number between 0 and {2}", sec_needed, (i+1), m_MaxFovCout);
							return false;
						}
					}
					catch(Exception )
					{
						m_Error = String.Format("<{0}> section line {1}, FovCount must be a number between 0 and {2}", sec_needed, (i+1), m_MaxFovCout);
						return false;
					}

					// A repeated lane ID fails the whole read, with the section line number in the
					// message.
					if (m_Cartridge.LaneList.Contains(lane.ID))
                    {
						m_Error = String.Format("<{0}> section line {1}, LaneID {2} is already defined.", sec_needed, (i+1), lane.ID);
						return false;
                    }

                    m_Cartridge.LaneList.Add(lane.ID,lane);
				}
			}
			catch(Exception e)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to read CDF file - {0}", e.Message));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same row layout as Read_1_1 with an eighth field, AssayType; the required column names
		/// come from CDFSamplesTags_1_3.
		/// </summary>
		private Boolean Read_1_3()
		{
			String sec = "";
			String sec_needed = "";
			String[] m = null, reqSamplesSectionTags = null;

			try
			{
				if (this.m_in == null)
				{
					this.m_Error = "File stream should already be open";
					return false;
				}

				sec = m_in.MoveToNextSection();
				sec_needed = Constants.CDFSectionTags.Samples.ToString();

				if (String.IsNullOrEmpty(sec))
				{
					m_Error = String.Format("Missing <{0}> section.", sec_needed);
					return false;
				}

				if (!sec.Equals(sec_needed))
				{
					m_Error = String.Format("<{0}> must be the second section.", sec_needed);
					return false;
				}

				ArrayList al = m_in.ReadSection();
				if (al.Count == 0)
				{
					m_Error = String.Format("<{0}> section has no data.", sec_needed);
					return false;
				}

				if (al.Count == 1)
				{
					m_Error = String.Format("<{0}> section does not contain any sample information.", sec_needed);
					return false;
				}

				reqSamplesSectionTags = Enum.GetNames(typeof(TalviTo.IO.Constants.CDFSamplesTags_1_3));
				m = NanoSSVReader.ConvertCSVLineToArray((String)al[0]);

				for (int i=0; i<reqSamplesSectionTags.Length; i++)
				{
					Boolean found = false;
					for(int j=0; j<m.Length; j++)
					{
						if (reqSamplesSectionTags[i] == m[j])
						{
							found = true;
							break;
						}
					}
			
					if (!found)
					{
						m_Error = String.Format("<{0}> section is missing {1} column.", sec_needed, reqSamplesSectionTags[i]);
						return false;
					}
				}

				for (Int32 i=1; i<al.Count; i++)
				{
					String s = (String)al[i];
					m = NanoSSVReader.ConvertCSVLineToArray(s);

					if (m.Length < reqSamplesSectionTags.Length)
					{
						m_Error = String.Format("<{0}> section line {1}, must contain at least {2} entries.", sec_needed, (i+1), reqSamplesSectionTags.Length);
						return false;
					}

					NanoSample sample = new NanoSample();
					sample.ID = m[1];

					if (!NanoCartridgeRules.IsSampleIDValid(sample.ID))
					{
						m_Error = String.Format("<{0}> section line {1}, Invalid SampleID.\n{2}", sec_needed, (i+1), m_InvalidCharInfoStr);
						return false;
					}

					sample.Owner = m[2];
					sample.Comments = m[3];
					sample.Date = m[4];
					sample.GeneRLF = m[6];
					// AssayType is read from the eighth field, so every data row must have at
					// least as many fields as CDFSamplesTags_1_3 has names.
					sample.AssayType = m[7];

					if (sample.GeneRLF.EndsWith(".RLF", StringComparison.CurrentCultureIgnoreCase))
						sample.GeneRLF = sample.GeneRLF.Substring(0, sample.GeneRLF.Length - 4);

					if (String.IsNullOrEmpty(sample.ID))
					{
						m_Error = String.Format("<{0}> section line {1}, SampleID cannot be empty.", sec_needed, (i+1));
						return false;
					}

					//
					// Lane
					//
					NanoLane lane = new NanoLane();
					lane.Sample = sample;
					lane.SampleID = sample.ID;
					lane.StagePosition = m_Cartridge.Index+1;

					try
					{
						lane.ID = System.Convert.ToInt32(m[0]);
						if (lane.ID <= 0 || lane.ID > 12)
						{
							m_Error = String.Format("<{0}> section line {1}, LaneID must be a number between 1 and 12", sec_needed, (i+1));
							return false;
						}
					}
					catch(Exception)
					{
						m_Error = String.Format("<{0}> section line {1}, LaneID must be a number between 1 and 12", sec_needed, (i+1));
						return false;
					}

					try
					{							
						lane.FovCount = System.Convert.ToInt32(m[5]);

						if (lane.FovCount < 0 || lane.FovCount > m_MaxFovCout)
						{
							m_Error = String.Format("<{0}> section line {1}, FovCount must be a number between 0 and {2}", sec_needed, (i+1), m_MaxFovCout);
							return false;
						}
					}
					catch(Exception )
					{
						m_Error = String.Format("<{0}> section line {1}, FovCount must be a number between 0 and {2}", sec_needed, (i+1), m_MaxFovCout);
						return false;
					}

					if (m_Cartridge.LaneList.Contains(lane.ID))
					{
						m_Error = String.Format("<{0}> section line {1}, LaneID {2} is already defined.", sec_needed, (i+1), lane.ID);
						return false;
					}

					m_Cartridge.LaneList.Add(lane.ID,lane);
				}
			}
			catch(Exception e)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to read CDF file - {0}", e.Message));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the 1.0 layout, with Header, Samples and Lanes sections, in the field order
		/// Read_1_0 reads back.
		/// </summary>
		private Boolean Write_1_0()
		{
			ArrayList al = new ArrayList();
			String s;

			// The cartridge must exist and hold at least one lane before anything is written.
			if (this.m_Cartridge == null)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no cartridge information"));
				return false;
			}

			if (this.m_Cartridge.LaneList == null)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no lane information"));
				return false;
			}
			
			if (this.m_Cartridge.LaneList.Count == 0)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no lane information"));
				return false;
			}
			
			try
			{
				//
				// Header
				//
				al.Add(String.Format("{0},1.0", Constants.CDFHeaderTags.FileVersion.ToString()));
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.CartridgeID.ToString(), m_Cartridge.ID) );
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.Email.ToString(), m_Cartridge.Email) );
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.ArchiveFolder.ToString(), m_Cartridge.ArchiveFolder) );
				AppendSection(Constants.CDFSectionTags.Header.ToString(), al);
				al.Clear();

				//
				// Samples
				//
				String f = "{0},{1},{2},{3},{4}";
				s = String.Format(f, 
					Constants.CDFSamplesTags.SampleID.ToString(),					
					Constants.CDFSamplesTags.Owner.ToString(),
					Constants.CDFSamplesTags.Comments.ToString(),
					Constants.CDFSamplesTags.Date.ToString(),
					Constants.CDFSamplesTags.GeneRLF.ToString());
				al.Add(s);

				// Keyed by sample ID, so each sample row is written once even when several lanes
				// use it; only the first lane's sample object for a given ID is written.
				SortedList sl = new SortedList();
				foreach(NanoLane lane in m_Cartridge.LaneList.Values)
				{
					if (!sl.ContainsKey(lane.Sample.ID))
					{
						sl.Add(lane.Sample.ID, lane.Sample.ID);

						NanoSample sample = lane.Sample;

						s = String.Format("{0}", sample.ID);
						s += String.Format(",{0}", sample.Owner);
						s += String.Format(",{0}", sample.Comments);
						s += String.Format(",{0}", sample.Date);
						s += String.Format(",{0}", sample.GeneRLF);
						al.Add(s);
					}
				}
				sl.Clear();
				
				AppendSection(Constants.CDFSectionTags.Samples.ToString(), al);
				al.Clear();

				//
				// Lanes
				//
				f = "{0},{1},{2}";
				s = String.Format(f, 
					Constants.CDFLanesTags.SampleID.ToString(),
					Constants.CDFLanesTags.LaneID.ToString(),
					Constants.CDFLanesTags.FovCount.ToString());
				al.Add(s);

				// One row per lane, in the SampleID, LaneID, FovCount order that Read_1_0 takes by
				// position.
				foreach(NanoLane lane in m_Cartridge.LaneList.Values)
				{
					s = String.Format("{0}", lane.SampleID);
					s += String.Format(",{0}", lane.ID);
					s += String.Format(",{0}", lane.FovCount);
					al.Add(s);
				}

				AppendSection(Constants.CDFSectionTags.Lanes.ToString(), al);
				al.Clear();
			}
			catch(Exception e)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - {0}", e.Message));
				return false;
			}		
			return true;
		}

		/// <summary>
		/// Builds the 1.1 layout: a header and a single Samples section with one row per lane, in
		/// the field order Read_1_1 expects.
		/// </summary>
		private Boolean Write_1_1()
		{
			ArrayList al = new ArrayList();
			String s;

			if (this.m_Cartridge == null)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no cartridge information"));
				return false;
			}

			if (this.m_Cartridge.LaneList == null)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no lane information"));
				return false;
			}
			
			if (this.m_Cartridge.LaneList.Count == 0)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no lane information"));
				return false;
			}
			
			try
			{
				//
				// Header
				//
				al.Add(String.Format("{0},1.1", Constants.CDFHeaderTags.FileVersion.ToString()));
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.CartridgeID.ToString(), m_Cartridge.ID) );
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.Email.ToString(), m_Cartridge.Email));
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.ArchiveFolder.ToString(), m_Cartridge.ArchiveFolder));

				// Written as Index+1, which ReadHeader turns back into Index by subtracting 1; it
				// always follows the four fixed header rows, so it lands in the fifth position
				// that ReadHeader reads.
				if (this.m_SaveSystemValues)
				{
					al.Add(String.Format("{0},{1}", "StagePosition", (m_Cartridge.Index+1)));
				}

				AppendSection(Constants.CDFSectionTags.Header.ToString(), al);
				al.Clear();

				//
				// Samples
				//
				String f = "{0},{1},{2},{3},{4},{5},{6}";
				s = String.Format(f, 
                    Constants.CDFSamplesTags_1_1.LaneID.ToString(),
					Constants.CDFSamplesTags_1_1.SampleID.ToString(),
					Constants.CDFSamplesTags_1_1.Owner.ToString(),
					Constants.CDFSamplesTags_1_1.Comments.ToString(),
					Constants.CDFSamplesTags_1_1.Date.ToString(),
					Constants.CDFSamplesTags_1_1.FovCount.ToString(),					
					Constants.CDFSamplesTags_1_1.GeneRLF.ToString());
				al.Add(s);

				// Each lane's own sample is written on its row, so a sample used by two lanes
				// appears twice; a lane without a sample throws here and ends in the catch.
				foreach(NanoLane lane in m_Cartridge.LaneList.Values)
				{
                    s = String.Format("{0}", lane.ID);
					s += String.Format(",{0}", lane.SampleID);
					s += String.Format(",{0}", lane.Sample.Owner);
					s += String.Format(",{0}", lane.Sample.Comments);
					s += String.Format(",{0}", lane.Sample.Date);
					s += String.Format(",{0}", lane.FovCount);
					s += String.Format(",{0}", lane.Sample.GeneRLF);
					al.Add(s);
				}

				AppendSection(Constants.CDFSectionTags.Samples.ToString(), al);
				al.Clear();
			}
			catch(Exception e)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file: {0}", e.Message));
				return false;
			}		
			return true;
		}

		/// <summary>
		/// Same as Write_1_1 except that the header says 1.2 and, when system values are saved, a
		/// CartridgeBarcode row follows StagePosition as the sixth header row.
		/// </summary>
		private Boolean Write_1_2()
		{
			ArrayList al = new ArrayList();
			String s;

			if (this.m_Cartridge == null)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no cartridge information"));
				return false;
			}

			if (this.m_Cartridge.LaneList == null)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no lane information"));
				return false;
			}
			
			if (this.m_Cartridge.LaneList.Count == 0)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no lane information"));
				return false;
			}
			
			try
			{
				//
				// Header
				//
				al.Add(String.Format("{0},1.2", Constants.CDFHeaderTags.FileVersion.ToString()));
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.CartridgeID.ToString(), m_Cartridge.ID) );
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.Email.ToString(), m_Cartridge.Email));
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.ArchiveFolder.ToString(), m_Cartridge.ArchiveFolder));

				if (this.m_SaveSystemValues)
				{
					al.Add(String.Format("{0},{1}", "StagePosition", (m_Cartridge.Index+1)));
					al.Add(String.Format("{0},{1}", "CartridgeBarcode", (m_Cartridge.Barcode)));
				}

				AppendSection(Constants.CDFSectionTags.Header.ToString(), al);
				al.Clear();

				//
				// Samples
				//
				String f = "{0},{1},{2},{3},{4},{5},{6}";
				s = String.Format(f, 
					Constants.CDFSamplesTags_1_1.LaneID.ToString(),
					Constants.CDFSamplesTags_1_1.SampleID.ToString(),
					Constants.CDFSamplesTags_1_1.Owner.ToString(),
					Constants.CDFSamplesTags_1_1.Comments.ToString(),
					Constants.CDFSamplesTags_1_1.Date.ToString(),
					Constants.CDFSamplesTags_1_1.FovCount.ToString(),					
					Constants.CDFSamplesTags_1_1.GeneRLF.ToString());
				al.Add(s);

				foreach(NanoLane lane in m_Cartridge.LaneList.Values)
				{
					s = String.Format("{0}", lane.ID);
					s += String.Format(",{0}", lane.SampleID);
					s += String.Format(",{0}", lane.Sample.Owner);
					s += String.Format(",{0}", lane.Sample.Comments);
					s += String.Format(",{0}", lane.Sample.Date);
					s += String.Format(",{0}", lane.FovCount);
					s += String.Format(",{0}", lane.Sample.GeneRLF);
					al.Add(s);
				}

				AppendSection(Constants.CDFSectionTags.Samples.ToString(), al);
				al.Clear();
			}
			catch(Exception e)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file: {0}", e.Message));
				return false;
			}		
			return true;
		}

		/// <summary>
		/// Builds the 1.3 layout that Write uses: the 1.1 layout plus an AssayType column. Unlike
		/// the older writers, it stops as soon as AppendSection fails, leaving that method's
		/// message in m_Error.
		/// </summary>
		private Boolean Write_1_3()
		{
			ArrayList al = new ArrayList();
			String s;

			if (this.m_Cartridge == null)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no cartridge information"));
				return false;
			}

			if (this.m_Cartridge.LaneList == null)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no lane information"));
				return false;
			}
			
			if (this.m_Cartridge.LaneList.Count == 0)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file - no lane information"));
				return false;
			}
			
			try
			{
				//
				// Header
				//
                string v = "1.3";
                // "1.3" is the exact string that Read sends to Read_1_3.
                al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.FileVersion.ToString(), v));
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.CartridgeID.ToString(), m_Cartridge.ID) );
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.Email.ToString(), m_Cartridge.Email));
				al.Add(String.Format("{0},{1}", Constants.CDFHeaderTags.ArchiveFolder.ToString(), m_Cartridge.ArchiveFolder));

				if (this.m_SaveSystemValues)
				{
					al.Add(String.Format("{0},{1}", "StagePosition", (m_Cartridge.Index+1)));
					al.Add(String.Format("{0},{1}", "CartridgeBarcode", (m_Cartridge.Barcode)));
				}

				if (!AppendSection(Constants.CDFSectionTags.Header.ToString(), al))
					return false;
				al.Clear();

				//
				// Samples
				//
				String f = "{0},{1},{2},{3},{4},{5},{6},{7}";
				s = String.Format(f, 
					Constants.CDFSamplesTags_1_3.LaneID.ToString(),
					Constants.CDFSamplesTags_1_3.SampleID.ToString(),
					Constants.CDFSamplesTags_1_3.Owner.ToString(),
					Constants.CDFSamplesTags_1_3.Comments.ToString(),
					Constants.CDFSamplesTags_1_3.Date.ToString(),
					Constants.CDFSamplesTags_1_3.FovCount.ToString(),					
					Constants.CDFSamplesTags_1_3.GeneRLF.ToString(),
					Constants.CDFSamplesTags_1_3.AssayType.ToString());
				al.Add(s);

				// Values are joined with plain commas; String.Format turns a null value into an
				// empty field, so a missing Owner or AssayType is written as nothing between the
				// commas.
				foreach(NanoLane lane in m_Cartridge.LaneList.Values)
				{
					s = String.Format("{0}", lane.ID);
					s += String.Format(",{0}", lane.SampleID);
					s += String.Format(",{0}", lane.Sample.Owner);
					s += String.Format(",{0}", lane.Sample.Comments);
					s += String.Format(",{0}", lane.Sample.Date);
					s += String.Format(",{0}", lane.FovCount);
					s += String.Format(",{0}", lane.Sample.GeneRLF);
					s += String.Format(",{0}", lane.Sample.AssayType);
					al.Add(s);
				}

				if (!AppendSection(Constants.CDFSectionTags.Samples.ToString(), al))
					return false;
				al.Clear();
			}
			catch(Exception e)
			{
				m_Error = Utilities.NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), String.Format("Failed to write CDF file: {0}", e.Message));
				return false;
			}		
			return true;
		}
		#endregion
	}

	#endregion
}
