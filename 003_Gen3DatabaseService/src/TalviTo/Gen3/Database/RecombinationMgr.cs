/*
 * Rebuilds a sample's count file against a new reporter library. The customer RCC first takes its
 * barcodes from the original RLF, its codes are merged into a working MTX, and the target RLF is
 * padded with each unused barcode from the NanoBarcodeList972 set. The MTX counts are then
 * relabelled with the target RLF's genes and classes. ReMapRlf loads the four inputs through
 * SystemTrackingMgr and passes them to RefactorRlf, which runs these steps in a fixed order and
 * writes the result as both RCC and MTX. A failing step stores a message in Error and returns
 * false, which ends the run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using TalviTo.IO;
using Constants = TalviTo.IO.Constants;
using TalviTo.nCounter.Pipeline;


namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// One recombination run: MtxFile, OriginalRccFile and the two CodeSets are stored documents
    /// read by DocumentID, NewRccFile and NewMtxFile are output paths, and SampleInfo supplies the
    /// sample name and comments stamped on the output.
    /// </summary>
    public class RecombinationJob
    {
        public SampleFile MtxFile { get; set; }

        public SampleFile OriginalRccFile { get; set; }
        public string NewRccFile { get; set; }

        public CodeSet OriginalRlfFile { get; set; }
        public CodeSet NewRlfFile { get; set; }

        public string NewMtxFile { get; set; }
        public Sample SampleInfo { get; set; }
    }

    //-----------------------------------------------------------------
    //  RecombinationMgr: re-apply RLFs
    //------------------------------------------------------------------

    public class RecombinationMgr
    {
        #region Properties
        /// <summary>
        /// Holds the message from the latest LogError call; it starts empty and is not reset
        /// between runs, so read it only after a method returns false.
        /// </summary>
        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Must be set before ReMapRlf runs; if it is null, the first OpenDocument call throws, and
        /// ReMapRlf catches that and returns false.
        /// </summary>
        public SampleTrackingMgr SystemTrackingMgr { get; set; }

        #endregion
        #region Methods
        private bool MatchingRlfClass(NanoCode nCodeRCC, NanoCode nCodeRLF, NanoLane rccLane, NanoRLFFile rlfFile)
        {
            // convert the key sets to a string that we can compare
            // as a character string the keys version and revision and class 
            // are all delimited the same, so we can jam them together and compare
            NanoCodeClass ncRCC = rccLane.CodeClassList[nCodeRCC.ClassKey] as NanoCodeClass;
            // Each class is looked up by its code's ClassKey in that file's own class table, so
            // the keys may differ between the files; only the class names, compared
            // case-sensitively, decide the match.
            NanoCodeClass ncRLF = rlfFile.Classifications[nCodeRLF.ClassKey] as NanoCodeClass;
            return ncRCC.Name.Equals(ncRLF.Name);
        }

        /// <summary>
        /// Gives each RCC code the barcode of the first RLF code that has the same gene name and
        /// class name, overwriting nCodeRCC.Code in place; AddCustomerCountsToMtx merges by these
        /// barcodes, so this step must run first.
        /// </summary>
        private bool ApplyBarcodes(NanoLane rccLane, NanoRLFFile rlfFile)
        {
            // match each RCC item to an RLF item to update the reporter code
            foreach (DictionaryEntry codeEntry in rccLane.CodeList)
            {
                NanoCode nCodeRCC = codeEntry.Value as NanoCode;

                string geneName = nCodeRCC.GeneName;

                bool fMatched = false;
                foreach (DictionaryEntry dictEntry in rlfFile.CodeList)
                {
                    NanoCode nCodeRLF = dictEntry.Value as NanoCode;
                    if (nCodeRLF.GeneName.Equals(geneName) &&
                                 MatchingRlfClass(nCodeRCC, nCodeRLF, rccLane, rlfFile))
                    {
                        nCodeRCC.Code = nCodeRLF.Code;
                        fMatched = true;
                        break;
                    }
                }

                // A single unmatched gene fails the whole lane, and codes updated before it keep
                // their new barcodes.
                if (!fMatched)
                {
                    LogError( "Code not found in RLF");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds an Extended class and one extended_code entry for each barcode in the full
        /// NanoBarcodeList972 set that the RLF does not already use, so that RepurposeMtx then
        /// needs an MTX count for every barcode in that set.
        /// </summary>
        private bool ExpandRlf(NanoRLFFile rlfFile)
        {            // if the support set becomes 972 codes long then we need to expand the RLF
            List<string> codeList = NanoBarcodeList972.GetCodes();
            NanoLane lane = new NanoLane();
            lane.CodeClassList = rlfFile.Classifications;
            lane.CodeList = rlfFile.CodeList;
            lane.Sample.SystemAPF = string.Format("n{0}_v{1}", rlfFile.NSpot, rlfFile.BackboneType);

            // remove existing RLF entries from the NanoCodeListInfo 
            for (int i = 0; i < rlfFile.CodeList.Count; i++)
            {
                NanoCode nCode = (NanoCode)rlfFile.CodeList.GetByIndex(i);
                // Used barcodes are blanked rather than removed; an RLF code that is absent from
                // the full set has an IndexOf of -1 and is skipped.
                int k = codeList.IndexOf(nCode.Code);
                if (k > -1)
                {
                    codeList[k] = "";
                }
            }

            // Ensure extended class is available in class list
            NanoCodeClass ncc = null;

            string extendedClassName = "Extended";
            for ( int i = 0; i < lane.CodeClassList.Count; i++)
            {
                NanoCodeClass cc = (NanoCodeClass)lane.CodeClassList.GetByIndex(i);
                // Names match ignoring case, and the loop does not break, so if several classes
                // qualify the last one is used.
                if (cc.Name.Equals(extendedClassName, StringComparison.OrdinalIgnoreCase))
                {
                    ncc = cc;
                }
            }

            // Create an extended class & code for the RLF if one does not exist
            if (ncc == null)
            {
                // A new class is added under key 972, and each appended code refers to the found
                // or created class through ncc.Key.
                ncc = new NanoCodeClass();
                // ##LaneClassDirective=ID:972, Name:Extended, Accession:NA,  Date:20150214, Preparer:nCounter, Source:NA, Active:1
                ncc.Active = 1;
                ncc.Date = "20150214";
                ncc.Key = 972;
                ncc.Name = extendedClassName;
                ncc.Preparer = "nCounter";
                ncc.Source = "NA";
                lane.CodeClassList.Add(ncc.Key, ncc);
            }

            //##LaneCodeListInfo=Name:972, Version:2011.12.15, Key:972, Active:1, Org:Homo sapiens, T1:4296 4, T2:7200 4, T3:7200 4, T4:null, T5:null
            //c_undef,5,725,NULL,3240,NULL,NA,NA,100260882,NA,NA,Extended,extended_code,1
            //ext001,5,725,7020,3240 ,NA,NA,NA,NA,NA,NA,Extended,extended_code,1
            SortedList stringClassifications = new SortedList();
			// Each StringClass enum value starts at 0; this table is the template for every new
			// code.
			foreach (int classEnum in Enum.GetValues(typeof(Constants.StringClass)))
			{
                stringClassifications.Add(classEnum, 0);
            }

            // append the unused barcode elements into the 960 RLF CodeList
            for (int i = 0; i < codeList.Count; i++)
            {
                string codeString = codeList[i];
                // Empty strings mark barcodes already in the RLF, so only unused barcodes become
                // new entries.
                if (!string.IsNullOrEmpty(codeString))
                {
                    // Each code receives its own clone of the zeroed table, not a shared instance.
                    NanoCode nCode = new NanoCode((SortedList)stringClassifications.Clone());
                    nCode.Accession = "NA";
                    nCode.ClassKey = ncc.Key;
                    nCode.Code = codeString;
                    nCode.Comments = extendedClassName;
                    nCode.GeneName = "extended_code";
                    nCode.Key = rlfFile.CodeList.Count;
                    nCode.ProbeID = "NA";
                    nCode.Species = "NA";
                    nCode.TargetSequence = "NA";
                    // Codes are keyed by barcode string, the same key RepurposeMtx uses to find
                    // them in the MTX.
                    lane.CodeList.Add(nCode.Code, nCode);
                }
            }

            // update the rlfFile with new data
            rlfFile.Classifications = lane.CodeClassList;
            rlfFile.CodeList = lane.CodeList;
            return true;
        }		
        
        /// <summary>
        /// Copies each RLF code's ValidCount from the MTX code stored under the same barcode, then
        /// gives the MTX lane the RLF's class and code lists. The MTX keeps its counts but takes
        /// the new gene names, classes and extended entries. If any RLF barcode is missing from the
        /// MTX, the step stops before the lists are swapped.
        /// </summary>
        private bool RepurposeMtx(NanoRCCFile mtxFileIn, NanoRLFFile rlfFileOut)
        {
            // turn the MTX into an RLF by renaming the gene names and building out the missing content
            // repurpose the existing counts
            foreach (DictionaryEntry dictEntryRlf in rlfFileOut.CodeList)
            {
                // get an RLF entry
                NanoCode nCodeRlf = dictEntryRlf.Value as NanoCode;

                // find a matching code in the RCC
                NanoCode nCodeMtx = mtxFileIn.Lane.CodeList[nCodeRlf.Code] as NanoCode;

                if (nCodeMtx != null)
                {
                    nCodeRlf.ValidCount = nCodeMtx.ValidCount;
                }
                else
                {
                    LogError(string.Format("RLF code not found in MTX CodeList: {0}", nCodeRlf.Code));
                    return false;
                }
            }

            mtxFileIn.Lane.CodeClassList = rlfFileOut.Classifications;
            mtxFileIn.Lane.CodeList = rlfFileOut.CodeList;
            return true;
        }

        private bool CreateMtx(NanoRCCFile mtxFileIn, NanoRLFFile rlf)
        {            // if the support set becomes 972 codes long then we need to expand the RLF
            List<string> codeList = NanoBarcodeList972.GetCodes();
            foreach (NanoCode nCode in rlf.CodeList)
            {
                int i = codeList.IndexOf(nCode.Code);
                if (i > -1)
                {
                    codeList[i] = string.Empty;
                }
            }

            return true;
        }
		
        /// <summary>
        /// Adds each RCC code whose barcode the MTX lacks, keyed by that barcode; if the barcode is
        /// already present, the MTX entry is kept. Each RCC code costs a linear scan of the MTX,
        /// and the method always returns true. For example, a 100-code MTX merged with a 5-code RCC
        /// that shares 2 barcodes ends with 103 codes.
        /// </summary>
        private bool AddCustomerCountsToMtx(NanoRCCFile rccFileIn, NanoRCCFile mtxFileIn)
        {
            LogMessage( string.Format("MTX contains {0} codes before including RCC content", mtxFileIn.Lane.CodeList.Count));

            // add RCC content to the MTX
            foreach (DictionaryEntry codeEntry in rccFileIn.Lane.CodeList)
            {
                NanoCode codeRcc = codeEntry.Value as NanoCode;
                
                bool fFound = false;
                foreach (DictionaryEntry codeEntryMtx in mtxFileIn.Lane.CodeList)
                {
                    NanoCode codeMtx = codeEntryMtx.Value as NanoCode;
                    if (codeRcc.Code.Equals(codeMtx.Code))
                    {
                        fFound = true;
                        break;
                    }
                }

                if (!fFound)
                {
                    mtxFileIn.Lane.CodeList.Add(codeRcc.Code, codeRcc);
                }
                else
                {
                    LogMessage(string.Format("MTX already contains {0} - {1}.", codeRcc.GeneName, codeRcc.Code));
                }
            }
            LogMessage(string.Format("MTX contains {0} codes after including RCC content", mtxFileIn.Lane.CodeList.Count));
            return true;
        }

        /// <summary>
        /// Loads the original RLF, the customer RCC, the working MTX and the target RLF by
        /// DocumentID, in that order, and stops at the first read error. Any exception, such as one
        /// caused by a null job member or an unset SystemTrackingMgr, is caught, and its message
        /// goes to Error.
        /// </summary>
        public bool ReMapRlf(RecombinationJob job)
        {
            try
            {
                // load the original RLF
                NanoRLFFile rlfOrig = new NanoRLFFile("Orignal.rlf");
                using (Stream fileStream = SystemTrackingMgr.OpenDocument(job.OriginalRlfFile.DocumentID))
                {
                    if (!rlfOrig.Read(fileStream))
                    {
                        LogError("Original RLF Read Error: " + rlfOrig.Error);
                        return false;
                    }
                }

                // load the original RCC
                NanoRCCFile rccOrig = new NanoRCCFile(job.OriginalRccFile.Name);
                using (Stream file = SystemTrackingMgr.OpenDocument(job.OriginalRccFile.DocumentID))
                {
                    if (!rccOrig.Read(file))
                    {
                        LogError("RCC Read Error: " + rccOrig.Error);
                        return false;
                    }
                }

                // load the working MTX
                NanoRCCFile mtxWorking = new NanoRCCFile(job.MtxFile.Filepath);
                using (Stream file = SystemTrackingMgr.OpenDocument(job.MtxFile.DocumentID))
                {
                    if (!mtxWorking.Read(file))
                    {
                        LogError("MTX Read Error: " + mtxWorking.Error);
                        return false;
                    }
                }

                // load the target RLF
                NanoRLFFile rlfNew = new NanoRLFFile( job.NewRlfFile.Name);
                using (Stream file = SystemTrackingMgr.OpenDocument(job.NewRlfFile.DocumentID))
                {
                    if (!rlfNew.Read(file))
                    {
                        LogError("New RLF Read Error: " + rlfNew.Error);
                        return false;
                    }
                }

                // Set before RefactorRlf runs, so both written files carry the new RLF name and
                // the job's sample identity; RepurposeMtx replaces only the lane's class and code
                // lists.
                mtxWorking.Lane.Sample.GeneRLF = rlfNew.FileName;
                mtxWorking.Lane.Sample.Comments = job.SampleInfo.Comments;
                mtxWorking.Lane.Sample.ID = job.SampleInfo.Name;

                if (!RefactorRlf(rlfOrig, rlfNew, rccOrig, mtxWorking, job.NewRccFile, job.NewMtxFile))
                {
                    return false;
                }
                
                LogMessage("Recombination complete.");
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The path is set on the file before writing; it stays set, so after RefactorRlf the
        /// working file points at the MTX name.
        /// </summary>
        private bool WriteFile(NanoRCCFile file, Constants.LaneFileType type, string path, string version)
        {
            file.FilePath = path;
            if (!file.Write(type, version ))
            {
                LogError(string.Format("Write File {0} : {1}", file.FilePath, file.Error));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works on already loaded files in the order the data depends on: barcodes onto the RCC,
        /// RCC codes into the MTX, expansion of the target RLF, then relabelling of the MTX. Unlike
        /// ReMapRlf it catches no exceptions, and it changes rccFileIn, newRlfFile and workingFile
        /// in place.
        /// </summary>
        public bool RefactorRlf(NanoRLFFile origRlfFile, NanoRLFFile newRlfFile, 
            NanoRCCFile rccFileIn, NanoRCCFile workingFile,
            string newRccName, string newMtxName)
        {
            if (!ApplyBarcodes(rccFileIn.Lane, origRlfFile))
            {
                return false;
            }

            // add the customer counts to the MTX
            if (!AddCustomerCountsToMtx(rccFileIn, workingFile))
            {
                return false;
            }

            // expand the barcode set if needed
            if (!ExpandRlf(newRlfFile))
            {
                return false;
            }

            // re-purpose the MTX with the new RLF
            if (!RepurposeMtx(workingFile, newRlfFile))
            {
                return false;
            }

            // The same working file is written twice, first as RCC with the input RCC's version
            // and then as MTX with its own version; && skips the MTX write if the RCC write fails.
            if (WriteFile(workingFile, Constants.LaneFileType.RCC, newRccName, rccFileIn.FileVersion) &&
                WriteFile(workingFile, Constants.LaneFileType.MTX, newMtxName, workingFile.FileVersion))
            {
                return true;
            }

            return false;
        }
        
        #endregion

        #region Members

        private string m_Error = string.Empty;
        #endregion

        #region Message Log Methods

        /// <summary>
        /// Keeps only the latest error and overwrites any earlier message.
        /// </summary>
        private void LogError(string msg)
        {
            m_Error = msg;
        }

        private void LogMessage(string msg)
        {
        }
        #endregion
    }
}
