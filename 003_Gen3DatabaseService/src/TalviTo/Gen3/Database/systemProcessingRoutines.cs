/*
 * Reads sample-file records for the system level, found by consumable barcode, by a scan ID inside
 * the file name, by sample name or by sample ID, and returns them as SampleFile arrays. Each
 * public method builds a SQL SELECT by formatting schema enum names into text and runs it through
 * the caller's SqlCommand. It then checks that every row has the expected column count and maps
 * each row with SQLEditor.MapRecordToFile. On no rows, a bad row width or any exception, a method
 * returns null and leaves a message in the shared m_Error field. m_Error is not cleared on
 * success, so it can still hold the message from an earlier call.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Linq;
using System.Data.SqlClient;
using System.ServiceModel;

namespace TalviTo.Gen3.Database
{
	/// <summary>
	/// Provides routines for the System level data routines in SystemProcessData.cs.
	/// </summary>
	public partial class SystemProcessData
	{
		#region Add System Processing GetSampleFiles routines.
		/// <summary>
		///  Get an array of Sample Files given a cartridge barcode
		/// </summary>
		/// <param name="barcode"></param>
		/// <param name="filetype"></param>
		/// <param name="dateType"></param>
		/// <returns></returns>
		public SampleFile[] GetSystemSampleFilesByBarcode(SqlCommand cmd, string barcode, FileType filetype, DateFilterType dateType)
		{
			// Mapped rows collect here and become a typed array only after the reader loop
			// finishes, so a row that fails a check discards everything gathered so far.
			ArrayList alist = new ArrayList();
			SampleFile file = null;
			SampleFile[] ret = null;
			SqlDataReader reader = null;
			string SqlString = "";
			// A null barcode becomes an empty string, and each single quote is doubled so the
			// value can sit inside a quoted SQL literal; for example, AB'12 is written as
			// 'AB''12'.
			string safeBarcode = (barcode ?? "").Replace("'", "''");
			
			int addNumCol = SQLEditor.FileJoinColCount;
			// Expected width of every result row: one column per name in the
			// SchemaTableSampleFiles enum plus SQLEditor.FileJoinColCount. For example, 12 names
			// and a count of 4 require 16 fields per row. Changing the SELECT lists or the table
			// without changing these counts makes every call fail the width check.
			int realNumCol = Enum.GetNames(typeof(SchemaTableSampleFiles)).Length + addNumCol;
		

			try
			{
				// Set the SQL view to use.
				if (filetype == FileType.ALL)
				{
				    // All returns every matching file. Any other dateType keeps, per group, only
				    // the files whose creation date equals the chosen maximum or minimum.
				    if (dateType == DateFilterType.All)
				    {
						// After fileTbl.* come four columns: the document's file type ID, the
						// Content column read through SQL Server's FILESTREAM PathName(), which
						// yields a path rather than the bytes, and the type name and description.
						SqlString = string.Format("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
							SchemaTableDocuments.FileTypeID,
							SchemaTableDocuments.Content,
							SchemaTableFileTypes.Type,
							SchemaTableFileTypes.Description);
						SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
					    SqlString += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
						    SchemaTables.Documents,
						    SchemaTableSampleFiles.DocumentID,
						    SchemaTableDocuments.DocumentID);
					    SqlString += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} ",
						    SchemaTables.FileTypes,
						    SchemaTableDocuments.FileTypeID,
						    SchemaTableFileTypes.FileTypeID);
					    // The inner joins walk file to sample to run to consumable. A file with no
					    // sample, no run or no matching consumable drops out.
					    SqlString += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} ",
						    SchemaTables.Samples,
						    SchemaTableSampleFiles.SampleID,
						    SchemaTableSamples.SampleID);
					    SqlString += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
						    SchemaTables.Runs,
						    SchemaTableSamples.RunID,
						    SchemaTableRuns.RunID);
					    // The barcode test sits in the ON clause of the last inner join. It
					    // therefore filters exactly as a WHERE would: only files whose run's card
					    // consumable carries this barcode remain.
					    SqlString += string.Format("INNER JOIN {0} conTbl ON runTbl.{1} = conTbl.{2} AND conTbl.{3} = '{4}'",
						    SchemaTables.Consumables,
						    SchemaTableRuns.CardConsumableID,
						    SchemaTableConsumables.ConsumableID,
						    SchemaTableConsumables.Barcode,
						    safeBarcode);
				    }
				    else
				    {
						// The outer query rebuilds full file rows from the grouped dates. DISTINCT
						// collapses duplicate rows that appear when two groups of one sample end
						// up with the same date.
						SqlString = string.Format("SELECT DISTINCT fileTbl1.*, docTbl1.{0}, docTbl1.{1}.PathName(), fileTypeTbl1.{2}, fileTypeTbl1.{3} ",
							SchemaTableDocuments.FileTypeID,
							SchemaTableDocuments.Content,
							SchemaTableFileTypes.Type,
							SchemaTableFileTypes.Description);
						SqlString += string.Format("FROM ");
						SqlString += string.Format("(");
					    // MostRecent takes MAX of the creation date; every other non-All value
					    // falls to the else branch and takes MIN.
					    if (dateType == DateFilterType.MostRecent)
						    SqlString += string.Format("SELECT fileTbl.{0}, MAX(fileTbl.{1}) as {2} ",
							    SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
					    else
						    SqlString += string.Format("SELECT fileTbl.{0}, MIN(fileTbl.{1}) as {2} ",
							    SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
						SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
					    SqlString += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
						    SchemaTables.Documents,
						    SchemaTableSampleFiles.DocumentID,
						    SchemaTableDocuments.DocumentID);
					    SqlString += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} ",
						    SchemaTables.Samples,
						    SchemaTableSampleFiles.SampleID,
						    SchemaTableSamples.SampleID);
					    SqlString += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
						    SchemaTables.Runs,
						    SchemaTableSamples.RunID,
						    SchemaTableRuns.RunID);
					    SqlString += string.Format("INNER JOIN {0} conTbl ON runTbl.{1} = conTbl.{2} AND conTbl.{3} = '{4}' ",
						    SchemaTables.Consumables,
						    SchemaTableRuns.CardConsumableID,
						    SchemaTableConsumables.ConsumableID,
						    SchemaTableConsumables.Barcode,
						    safeBarcode);
					    // Grouping by sample and document file type picks one date per sample per
					    // type. For example, a sample with type-X files on days 1 and 3 and a
					    // type-Y file on day 2 yields day 3 and day 2 under MostRecent.
					    SqlString += string.Format("GROUP BY fileTbl.{0}, docTbl.{1}",
						    SchemaTableSampleFiles.SampleID, SchemaTableDocuments.FileTypeID);
					    SqlString += string.Format(") as ResultSet ");
					    // Joining back on sample ID and creation date recovers whole file rows.
					    // Every file of that sample stamped with exactly the chosen date matches,
					    // so several files can come back for one group.
					    SqlString += string.Format("INNER JOIN {0} fileTbl1 ON fileTbl1.{1} = ResultSet.{2} AND fileTbl1.{3} = ResultSet.{4} ",
						    SchemaTables.SampleFiles,
						    SchemaTableSampleFiles.SampleID,
						    SchemaTableSampleFiles.SampleID,
						    SchemaTableSampleFiles.CreatedDate,
						    SchemaTableSampleFiles.CreatedDate);
					    // Documents and file types are joined again under new aliases because the
					    // inner aliases are not visible outside the derived table ResultSet.
					    SqlString += string.Format("INNER JOIN {0} docTbl1 ON fileTbl1.{1} = docTbl1.{2} ",
						    SchemaTables.Documents,
						    SchemaTableSampleFiles.DocumentID,
						    SchemaTableDocuments.DocumentID);
					    SqlString += string.Format("INNER JOIN {0} fileTypeTbl1 ON docTbl1.{1} = fileTypeTbl1.{2} ",
						    SchemaTables.FileTypes,
						    SchemaTableDocuments.FileTypeID,
						    SchemaTableFileTypes.FileTypeID);
				    }
				}
				else
				{
				    if (dateType == DateFilterType.All)
				    {
						SqlString = string.Format("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
							SchemaTableDocuments.FileTypeID,
							SchemaTableDocuments.Content,
							SchemaTableFileTypes.Type,
							SchemaTableFileTypes.Description);
						SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
					    SqlString += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
						    SchemaTables.Documents,
						    SchemaTableSampleFiles.DocumentID,
						    SchemaTableDocuments.DocumentID);
					    // The enum is formatted by its member name, so the Type column must hold
					    // that exact text for any row to match.
					    SqlString += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2}  AND fileTypeTbl.{3} = '{4}' ",
						    SchemaTables.FileTypes,
						    SchemaTableDocuments.FileTypeID,
						    SchemaTableFileTypes.FileTypeID,
						    SchemaTableFileTypes.Type,
						    filetype);
					    SqlString += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} ",
						    SchemaTables.Samples,
						    SchemaTableSampleFiles.SampleID,
						    SchemaTableSamples.SampleID);
					    SqlString += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
						    SchemaTables.Runs,
						    SchemaTableSamples.RunID,
						    SchemaTableRuns.RunID);
					    SqlString += string.Format("INNER JOIN {0} conTbl ON runTbl.{1} = conTbl.{2} AND conTbl.{3} = '{4}' ",
						    SchemaTables.Consumables,
						    SchemaTableRuns.CardConsumableID,
						    SchemaTableConsumables.ConsumableID,
						    SchemaTableConsumables.Barcode,
						    safeBarcode);
					}
				    else
				    {
						// This has the same shape as the all-types date query. Here the type
						// filter appears both inside the subquery and on the outer join.
						SqlString = string.Format("SELECT DISTINCT fileTbl1.*, docTbl1.{0}, docTbl1.{1}.PathName(), fileTypeTbl1.{2}, fileTypeTbl1.{3} ",
							 SchemaTableDocuments.FileTypeID,
							 SchemaTableDocuments.Content,
							 SchemaTableFileTypes.Type,
							 SchemaTableFileTypes.Description);
						SqlString += string.Format("FROM ");
						SqlString += string.Format("(");
					    if (dateType == DateFilterType.MostRecent)
						    SqlString += string.Format("SELECT fileTbl.{0}, MAX(fileTbl.{1}) as {2} ",
							    SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
					    else
						    SqlString += string.Format("SELECT fileTbl.{0}, MIN(fileTbl.{1}) as {2} ",
							    SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
						SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
					    SqlString += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
						    SchemaTables.Documents,
						    SchemaTableSampleFiles.DocumentID,
						    SchemaTableDocuments.DocumentID);
					    SqlString += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2}  AND fileTypeTbl.{3} = '{4}' ",
						    SchemaTables.FileTypes,
						    SchemaTableDocuments.FileTypeID,
						    SchemaTableFileTypes.FileTypeID,
						    SchemaTableFileTypes.Type,
						    filetype);
					    SqlString += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} ",
						    SchemaTables.Samples,
						    SchemaTableSampleFiles.SampleID,
						    SchemaTableSamples.SampleID);
					    SqlString += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
						    SchemaTables.Runs,
						    SchemaTableSamples.RunID,
						    SchemaTableRuns.RunID);
					    SqlString += string.Format("INNER JOIN {0} conTbl ON runTbl.{1} = conTbl.{2} AND conTbl.{3} = '{4}' ",
						    SchemaTables.Consumables,
						    SchemaTableRuns.CardConsumableID,
						    SchemaTableConsumables.ConsumableID,
						    SchemaTableConsumables.Barcode,
						    safeBarcode);
					    // Grouping is by sample only, because the inner type join already limits
					    // the candidates to one file type.
					    SqlString += string.Format("GROUP BY fileTbl.{0}",
						    SchemaTableSampleFiles.SampleID);
					    SqlString += string.Format(") as ResultSet ");
					    SqlString += string.Format("INNER JOIN {0} fileTbl1 ON fileTbl1.{1} = ResultSet.{2} AND fileTbl1.{3} = ResultSet.{4} ",
						    SchemaTables.SampleFiles,
						    SchemaTableSampleFiles.SampleID,
						    SchemaTableSampleFiles.SampleID,
						    SchemaTableSampleFiles.CreatedDate,
						    SchemaTableSampleFiles.CreatedDate);
					    SqlString += string.Format("INNER JOIN {0} docTbl1 ON fileTbl1.{1} = docTbl1.{2} ",
						    SchemaTables.Documents,
						    SchemaTableSampleFiles.DocumentID,
						    SchemaTableDocuments.DocumentID);
					    // The type is tested again on the outer join. The join back by sample and
					    // date alone could also pick up a file of another type created at the same
					    // moment.
					    SqlString += string.Format("INNER JOIN {0} fileTypeTbl1 ON docTbl1.{1} = fileTypeTbl1.{2} AND fileTypeTbl1.{3} = '{4}' ",
						    SchemaTables.FileTypes,
						    SchemaTableDocuments.FileTypeID,
						    SchemaTableFileTypes.FileTypeID,
						    SchemaTableFileTypes.Type,
						    filetype);
					} // End if NOT All date types.

				} // End if NOT ALL fil etypes

				// Only CommandText is set. The connection, transaction and timeout are whatever
				// the caller gave the command.
				cmd.CommandText = SqlString;
				reader = cmd.ExecuteReader();


				// An empty result returns null rather than an empty array, the same value as an
				// error. Only m_Error tells the two apart.
				if (!reader.HasRows)
				{
                    m_Error = string.Format("No files. (Barcode: {0}  File Type:{1}  Data Type: {2})", barcode, filetype, dateType);
					return null;
				}

				while (reader.Read())
				{
					if (0 == reader.FieldCount)
					{
						// The reader is still open at this return; the finally block closes it.
						m_Error = "Unable to get files - no fields returned.";
						return null;
					}

                    // System gets additional columns returned.
					if (reader.FieldCount != realNumCol)
					{
						// The message shows actual and expected widths, for example 15/16, when
						// fileTbl.* and the four appended columns do not add up to realNumCol.
						m_Error = string.Format("Unable to get Sample files by Barcode - invalid number of fields returned {0}/{1}", reader.FieldCount, realNumCol);
						return null;
					}

					// read the sample info
					file = SQLEditor.MapRecordToFile(reader);
					// MapRecordToFile reads the reader's current row, so it must run inside the
					// Read loop before the next Read moves on.
					alist.Add(file);
				}

				// Closing here lets the finally block see IsClosed and skip a second Close.
				reader.Close();

				// ToArray(Type) returns a plain Array of SampleFile elements, so the cast to
				// SampleFile[] is needed.
				ret = (SampleFile[])alist.ToArray(typeof(SampleFile));
				alist.Clear();

				return ret;
			}
			catch (Exception ex)
			{
                // Any failure, from building the text, executing or mapping, is caught here. The
                // full exception text goes into m_Error and the caller gets null.
                m_Error = string.Format("Failed to get files - {0}", ex.ToString());
				return null;
			}
			finally
			{
				// This runs on every exit, including the early returns inside the loop. The
				// command and its connection are left open for the caller.
				if (null != reader)
				{
					if (!reader.IsClosed) reader.Close();
				}
			}
		}



		/// <summary>
		///  Get an array of Sample Files given a scan ID
		/// </summary>
		/// <param name="scanID"></param>
		/// <param name="filetype"></param>
		/// <returns></returns>
		public SampleFile[] GetSystemSampleFilesByScanID(SqlCommand cmd, string scanID, FileType filetype)
		{
			ArrayList alist = new ArrayList();
			SampleFile file = null;
			SampleFile[] ret = null;
			SqlDataReader reader = null;
			string SqlString = "";

			int addNumCol = SQLEditor.FileJoinColCount;
			int realNumCol = Enum.GetNames(typeof(SchemaTableSampleFiles)).Length + addNumCol;
		
			// scanID is read before the try block, so a null scanID throws to the caller instead
			// of setting m_Error.
			int scanIDLength = scanID.Length;
			// The length comes from the unescaped value, which still matches the SQL literal
			// because SQL reads '' as one character. For example, A'B has length 3, and 'A''B'
			// also holds 3 characters.
			string safeScanID = scanID.Replace("'", "''");
			try
			{
				// The status ID is looked up through the same command before its CommandText is
				// replaced with the file query. A failure there lands in the catch below.
				int status = GetStatusIdByName(cmd, StatusClassType.FileCurrent);
				// Set the SQL view to use.
				if (filetype == FileType.ALL)
				{
					SqlString = string.Format("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
						SchemaTableDocuments.FileTypeID,
						SchemaTableDocuments.Content,
						SchemaTableFileTypes.Type,
						SchemaTableFileTypes.Description);
					SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
					// SQL SUBSTRING counts from 1, so this compares the file name's characters
					// from position 10 onward, as many as the scan ID has. For example, scan ID
					// S123 is matched against characters 10 to 13. The test sits in the document
					// join's ON clause and acts as the file filter.
					SqlString += string.Format("INNER JOIN {0} docTbl ON SUBSTRING(fileTbl.{1}, 10,{2}) = '{3}' AND fileTbl.{4} = docTbl.{5} ",
						SchemaTables.Documents,
						SchemaTableSampleFiles.Name,
						scanIDLength,
						safeScanID,
						SchemaTableSampleFiles.DocumentID,
						SchemaTableDocuments.DocumentID);
					SqlString += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} ",
						SchemaTables.FileTypes,
						SchemaTableDocuments.FileTypeID,
						SchemaTableFileTypes.FileTypeID);
					// Only files whose CurrentStatus equals the looked-up current-file status are
					// returned. This method has no date grouping.
					SqlString += string.Format("WHERE fileTbl.CurrentStatus = {0} ", status);
				}
				else
				{
					SqlString = string.Format("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
						SchemaTableDocuments.FileTypeID,
						SchemaTableDocuments.Content,
						SchemaTableFileTypes.Type,
						SchemaTableFileTypes.Description);
					SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
					SqlString += string.Format("INNER JOIN {0} docTbl ON SUBSTRING(fileTbl.{1}, 10,{2}) = '{3}' AND fileTbl.{4} = docTbl.{5} ",
						SchemaTables.Documents,
						SchemaTableSampleFiles.Name,
						scanIDLength,
						safeScanID,
						SchemaTableSampleFiles.DocumentID,
						SchemaTableDocuments.DocumentID);
					// This adds the file type test to the same query shape used for all types.
					SqlString += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2}  AND fileTypeTbl.{3} = '{4}' ",
						SchemaTables.FileTypes,
						SchemaTableDocuments.FileTypeID,
						SchemaTableFileTypes.FileTypeID,
						SchemaTableFileTypes.Type,
						filetype);
					SqlString += string.Format("WHERE fileTbl.CurrentStatus = {0} ", status);
				}

				cmd.CommandText = SqlString;
				reader = cmd.ExecuteReader();
				// As with the barcode query, no rows yields null with a message naming the scan ID
				// and type.
				if (!reader.HasRows)
				{
                    m_Error = string.Format("No files. (Scan ID:{0} File Type:{1})", scanID, filetype);
					return null;
				}

				while (reader.Read())
				{
					if (0 == reader.FieldCount)
					{
						m_Error = "Unable to get files - no fields returned.";
						return null;
					}

                    // System gets additional columns returned.
					if (reader.FieldCount != realNumCol)
					{
						// The width check mirrors the barcode method. The columns come from
						// fileTbl.* plus the same four appended columns.
						m_Error = string.Format("Unable to get sample files by Scan ID - invalid number of fields returned {0}/{1}",
							reader.FieldCount, realNumCol);
						return null;
					}

					// read the sample info
					file = SQLEditor.MapRecordToFile(reader);

					alist.Add(file);
				}

				reader.Close();

				// The rows are copied into a typed array; the ArrayList is then cleared.
				ret = (SampleFile[])alist.ToArray(typeof(SampleFile));
				alist.Clear();

				return ret;
			}
			catch (Exception ex)
			{
				// The exception text is kept whole in m_Error so the caller can report it.
				m_Error = string.Format("Failed to get files - {0}", ex.ToString());
				return null;
			}
			finally
			{
				if (null != reader)
				{
					if (!reader.IsClosed) reader.Close();
				}
			}
		}


		/// <summary>
		/// Get an array of Sample Files given a name
		/// </summary>
		/// <param name="name"></param>
		/// <param name="filetype"></param>
		/// <param name="dateType"></param>
		/// <returns></returns>
		public SampleFile[] GetSystemFilesBySampleName(SqlCommand cmd, string name, FileType filetype, DateFilterType dateType)
		{
			ArrayList alist = new ArrayList();
			SampleFile file = null;
			SampleFile[] ret = null;
			SqlDataReader reader = null;
			string SqlString = "";
			// A null name becomes an empty string, and quotes are doubled for the literal, as with
			// the barcode.
			string safeName = (name ?? "").Replace("'", "''");

			int addNumCol = SQLEditor.FileJoinColCount;
			int realNumCol = Enum.GetNames(typeof(SchemaTableSampleFiles)).Length + addNumCol;
		
			try
			{
				// Set the SQL view to use.
				if (filetype == FileType.ALL)
				{
					if (dateType == DateFilterType.All)
					{
						SqlString = string.Format("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
							SchemaTableDocuments.FileTypeID,
							SchemaTableDocuments.Content,
							SchemaTableFileTypes.Type,
							SchemaTableFileTypes.Description);
						SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
						SqlString += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
							SchemaTables.Documents,
							SchemaTableSampleFiles.DocumentID,
							SchemaTableDocuments.DocumentID);
						SqlString += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} ",
							SchemaTables.FileTypes,
							SchemaTableDocuments.FileTypeID,
							SchemaTableFileTypes.FileTypeID);
						// Matching is on the sample's Name column only. Runs and consumables are
						// not joined, so every sample with this name contributes its files.
						SqlString += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} AND sampleTbl.{3} = '{4}'",
							SchemaTables.Samples,
							SchemaTableSampleFiles.SampleID,
							SchemaTableSamples.SampleID,
							SchemaTableSamples.Name,
							safeName);
					}
					else
					{
						SqlString = string.Format("SELECT DISTINCT fileTbl1.*, docTbl1.{0}, docTbl1.{1}.PathName(), fileTypeTbl1.{2}, fileTypeTbl1.{3} ",
							SchemaTableDocuments.FileTypeID,
							SchemaTableDocuments.Content,
							SchemaTableFileTypes.Type,
							SchemaTableFileTypes.Description);
						SqlString += string.Format("FROM ");
						SqlString += string.Format("(");
						if (dateType == DateFilterType.MostRecent)
							SqlString += string.Format("SELECT fileTbl.{0}, MAX(fileTbl.{1}) as {2} ",
								SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
						else
							SqlString += string.Format("SELECT fileTbl.{0}, MIN(fileTbl.{1}) as {2} ",
								SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
						SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
						SqlString += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
							SchemaTables.Documents,
							SchemaTableSampleFiles.DocumentID,
							SchemaTableDocuments.DocumentID);
						// The name filter lives inside the subquery. The outer join back by sample
						// ID therefore only reaches samples that passed it.
						SqlString += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} AND sampleTbl.{3} = '{4}' ",
							SchemaTables.Samples,
							SchemaTableSampleFiles.SampleID,
							SchemaTableSamples.SampleID,
							SchemaTableSamples.Name,
							safeName);
						// One date is chosen per sample and file type, as in the barcode query.
						SqlString += string.Format("GROUP BY fileTbl.{0}, docTbl.{1}",
							SchemaTableSampleFiles.SampleID, SchemaTableDocuments.FileTypeID);
						SqlString += string.Format(") as ResultSet ");
						SqlString += string.Format("INNER JOIN {0} fileTbl1 ON fileTbl1.{1} = ResultSet.{2} AND fileTbl1.{3} = ResultSet.{4} ",
							SchemaTables.SampleFiles,
							SchemaTableSampleFiles.SampleID,
							SchemaTableSampleFiles.SampleID,
							SchemaTableSampleFiles.CreatedDate,
							SchemaTableSampleFiles.CreatedDate);
						SqlString += string.Format("INNER JOIN {0} docTbl1 ON fileTbl1.{1} = docTbl1.{2} ",
							SchemaTables.Documents,
							SchemaTableSampleFiles.DocumentID,
							SchemaTableDocuments.DocumentID);
						SqlString += string.Format("INNER JOIN {0} fileTypeTbl1 ON docTbl1.{1} = fileTypeTbl1.{2} ",
							SchemaTables.FileTypes,
							SchemaTableDocuments.FileTypeID,
							SchemaTableFileTypes.FileTypeID);
					}
				}
				else
				{
					if (dateType == DateFilterType.All)
					{
						SqlString = string.Format("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
							SchemaTableDocuments.FileTypeID,
							SchemaTableDocuments.Content,
							SchemaTableFileTypes.Type,
							SchemaTableFileTypes.Description);
						SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
						SqlString += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
							SchemaTables.Documents,
							SchemaTableSampleFiles.DocumentID,
							SchemaTableDocuments.DocumentID);
						SqlString += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2}  AND fileTypeTbl.{3} = '{4}' ",
							SchemaTables.FileTypes,
							SchemaTableDocuments.FileTypeID,
							SchemaTableFileTypes.FileTypeID,
							SchemaTableFileTypes.Type,
							filetype);
						SqlString += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} AND sampleTbl.{3} = '{4}'",
							SchemaTables.Samples,
							SchemaTableSampleFiles.SampleID,
							SchemaTableSamples.SampleID,
							SchemaTableSamples.Name,
							safeName);
					}
					else
					{
						SqlString = string.Format("SELECT DISTINCT fileTbl1.*, docTbl1.{0}, docTbl1.{1}.PathName(), fileTypeTbl1.{2}, fileTypeTbl1.{3} ",
							SchemaTableDocuments.FileTypeID,
							SchemaTableDocuments.Content,
							SchemaTableFileTypes.Type,
							SchemaTableFileTypes.Description);
						SqlString += string.Format("FROM ");
						SqlString += string.Format("(");
						if (dateType == DateFilterType.MostRecent)
							SqlString += string.Format("SELECT fileTbl.{0}, MAX(fileTbl.{1}) as {2} ",
								SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
						else
							SqlString += string.Format("SELECT fileTbl.{0}, MIN(fileTbl.{1}) as {2} ",
								SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
						SqlString += string.Format("FROM {0} fileTbl ", SchemaTables.SampleFiles);
						SqlString += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
							SchemaTables.Documents,
							SchemaTableSampleFiles.DocumentID,
							SchemaTableDocuments.DocumentID);
						// The requested type narrows the candidates before grouping, so each
						// sample gets a single chosen date.
						SqlString += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} AND fileTypeTbl.{3} = '{4}' ",
							SchemaTables.FileTypes,
							SchemaTableDocuments.FileTypeID,
							SchemaTableFileTypes.FileTypeID,
							SchemaTableFileTypes.Type,
							filetype);
						SqlString += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} AND sampleTbl.{3} = '{4}' ",
							SchemaTables.Samples,
							SchemaTableSampleFiles.SampleID,
							SchemaTableSamples.SampleID,
							SchemaTableSamples.Name,
							safeName);
						// Grouping is by sample alone because only one type remains after the join
						// above.
						SqlString += string.Format("GROUP BY fileTbl.{0}",
							SchemaTableSampleFiles.SampleID);
						SqlString += string.Format(") as ResultSet ");
						SqlString += string.Format("INNER JOIN {0} fileTbl1 ON fileTbl1.{1} = ResultSet.{2} AND fileTbl1.{3} = ResultSet.{4} ",
							SchemaTables.SampleFiles,
							SchemaTableSampleFiles.SampleID,
							SchemaTableSampleFiles.SampleID,
							SchemaTableSampleFiles.CreatedDate,
							SchemaTableSampleFiles.CreatedDate);
						SqlString += string.Format("INNER JOIN {0} docTbl1 ON fileTbl1.{1} = docTbl1.{2} ",
							SchemaTables.Documents,
							SchemaTableSampleFiles.DocumentID,
							SchemaTableDocuments.DocumentID);
						// The type is repeated on the outer join so that files of other types
						// stamped with the same date are not returned.
						SqlString += string.Format("INNER JOIN {0} fileTypeTbl1 ON docTbl1.{1} = fileTypeTbl1.{2} AND fileTypeTbl1.{3} = '{4}' ",
							SchemaTables.FileTypes,
							SchemaTableDocuments.FileTypeID,
							SchemaTableFileTypes.FileTypeID,
							SchemaTableFileTypes.Type,
							filetype);
					}
				}

				cmd.CommandText = SqlString;
				reader = cmd.ExecuteReader();
				if (!reader.HasRows)
				{
                    // The message records the original, unescaped name.
                    m_Error = string.Format("No files. (Sample:{0}  File Type:{1} Data Type:{2})", name, filetype, dateType);
					return null;
				}

				while (reader.Read())
				{
					if (0 == reader.FieldCount)
					{
						m_Error = "Unable to get files - no fields returned.";
						return null;
					}

                    // System gets additional columns returned.
					if (reader.FieldCount != realNumCol)
					{
						m_Error = string.Format("Unable to get Sample files by Name - invalid number of fields returned {0}/{1}",
							reader.FieldCount, realNumCol);
						return null;
					}

					// read the sample info
					file = SQLEditor.MapRecordToFile(reader);

					alist.Add(file);
				}

				reader.Close();

				ret = (SampleFile[])alist.ToArray(typeof(SampleFile));
				alist.Clear();

				return ret;
			}
			catch (Exception ex)
			{
                m_Error = string.Format("Failed to get files - {0}", ex.ToString());
				return null;
			}
			finally
			{
				if (null != reader)
				{
					if (!reader.IsClosed) reader.Close();
				}
			}
		}

        //Debug code
        private void QuickLog(string sqlString)
        {
            // File.AppendAllText creates the file if it is missing but throws if the directory
            // does not exist. Nothing here catches that.
            String logLocation = @"c:\Talvito\Gen3\LogData\SqlLogs.log";
            // Each entry is the local time, formatted with the current culture's month
            // abbreviation, followed by the SQL text and a CRLF.
            string myData = string.Format("{0:yyyy MMM dd HH:mm:ss} {1}\r\n", DateTime.Now, sqlString);
            System.IO.File.AppendAllText(logLocation, myData);
        }

        /// <summary>
        /// Get a list of files from sample id and datatype (most recent and current)
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="id"></param>
        /// <param name="filetype"></param>
        /// <param name="dateType"></param>
        /// <returns></returns>
        public SampleFile[] GetSystemFilesBySampleID(SqlCommand cmd, int id, FileType filetype, DateFilterType dateType)
		{
			ArrayList alist = new ArrayList();
			SampleFile file = null;
			SampleFile[] ret = null;
			SqlDataReader reader = null;
			// The StringBuilder is declared outside the try block so the catch block can include
			// the SQL text in its message.
			StringBuilder sqlString = new StringBuilder();

			int addNumCol = SQLEditor.FileJoinColCount;
			int realNumCol = Enum.GetNames(typeof(SchemaTableSampleFiles)).Length + addNumCol;
			try
			{
				// The current-file status ID is fetched first through the same command; it is used
				// only when dateType is MostRecent.
				int status = GetStatusIdByName(cmd, StatusClassType.FileCurrent);
				sqlString.AppendFormat("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
					SchemaTableDocuments.FileTypeID,
					SchemaTableDocuments.Content,
					SchemaTableFileTypes.Type,
					SchemaTableFileTypes.Description);
				sqlString.AppendFormat("FROM {0} fileTbl ", SchemaTables.SampleFiles);
				sqlString.AppendFormat("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
					SchemaTables.Documents,
					SchemaTableSampleFiles.DocumentID,
					SchemaTableDocuments.DocumentID);
				sqlString.AppendFormat("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} ",
					SchemaTables.FileTypes,
					SchemaTableDocuments.FileTypeID,
					SchemaTableFileTypes.FileTypeID);
				// id is an int and goes into the text unquoted, so no escaping is needed here.
				sqlString.AppendFormat("WHERE fileTbl.{0} = {1} ",
					SchemaTableSampleFiles.SampleID, id);
				// Here MostRecent means the file's CurrentStatus equals the current-file status,
				// not the latest creation date. Every other dateType, All included, adds no
				// condition and returns every file of the sample.
				if (dateType == DateFilterType.MostRecent)
				    sqlString.AppendFormat("AND fileTbl.CurrentStatus = {0} ",
					    status);
			    // The type filter is added as a WHERE condition. FileType.ALL skips it and returns
			    // all types.
			    if (filetype != FileType.ALL)
					sqlString.AppendFormat("AND fileTypeTbl.{0} = '{1}' ",
						SchemaTableFileTypes.Type, filetype);

				// All conditions are appended before the text is assigned, so the command carries
				// the complete filter.
				cmd.CommandText = sqlString.ToString();

				reader = cmd.ExecuteReader();
                // No rows returns null with a message naming the sample ID, type and date filter.
                if (!reader.HasRows)

				{
                    m_Error = string.Format("No files. (Sample ID:{0}  File Type:{1} Data Type:{2})", id, filetype, dateType);
					return null;
				}

				while (reader.Read())
				{
					if (0 == reader.FieldCount)
					{
						m_Error = "Unable to get files - no fields returned.";
						return null;
					}

                    // System gets additional columns returned.
					if (reader.FieldCount != realNumCol)
					{
						// The width check is the same as in the other lookups. All four methods
						// share realNumCol's formula.
						m_Error = string.Format("Unable to get Sample files by Sample ID - invalid number of fields returned {0}/{1}",
							reader.FieldCount, realNumCol);
						return null;
					}

					// read the sample info
					file = SQLEditor.MapRecordToFile(reader);

					alist.Add(file);
				}

				reader.Close();

				// The rows are copied into a typed SampleFile array in reader order.
				ret = (SampleFile[])alist.ToArray(typeof(SampleFile));
				alist.Clear();

				return ret;
			}
			catch (Exception ex)
			{
                // Placeholder {1} takes the SQL text and {0} the exception, so the message reads
                // as the query followed by the error.
                m_Error = string.Format("Failed to get files with {1} - {0}", ex.ToString(), sqlString);
				return null;
			}
			finally
			{
				// This closes the reader on every path. The caller keeps ownership of cmd.
				if (null != reader)
				{
					if (!reader.IsClosed) reader.Close();
				}
			}
		}

		#endregion

    }
}
