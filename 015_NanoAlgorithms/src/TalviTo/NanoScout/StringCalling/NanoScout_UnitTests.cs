/*
 * Runs the image processor end to end on one FOV and checks its per-gene valid counts against a
 * stored expected RCC file. The test reads a multi-channel TIF, an APF parameter file and an RLF
 * code file from a fixed test folder, and builds a one-FOV lane and analysis arguments from them.
 * It processes the images, writes the observed counts to an RCC file, then reads the expected RCC
 * and compares codes by gene name. The finally block disposes the channel images, the image file
 * and the processor whether or not an assertion failed.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using TalviTo.IO;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using NUnit.Framework;

namespace TalviTo.NanoScout.StringCalling
{
	[TestFixture]
	[Category("Algorithms")]
	[Platform("NET-2.0")]
	// ReSharper disable once InconsistentNaming
	public class NanoImageProcessor_UnitTests : IDisposable
	{
		private string m_Error;

		private string m_RootTestFolder;

		public NanoImageProcessor_UnitTests()
		{
		  string prefix = "C";
		  // The root is built from the first character of prefix, giving a C-drive path, and every
		  // input and output file below lives under it.
		  m_RootTestFolder = string.Format("{0}:\\SWBuilds\\UnitTest", prefix[0]);
		  m_Error = "";
		}

	    public void Dispose()
	    {
	      Dispose(true);
	      GC.SuppressFinalize(this);
	    }

	    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	    {
	    }

		[SetUp]
		public void Init()
		{
		}

		[TearDown]
		public void Cleanup()
		{
		}

		[Test]
		public void Test_Process_Good()
		{
		  bool success = true;
		  NanoLane               lane         = null;
		  NanoAnalysisArgs       analArgs     = null;
		  NanoImageFile          imgFile      = null;
		  NanoImageProcessor     proc         = null;
		  
		  try
		  {
		    string                 rlfPath;
		    string                 rccPath;
		    string                 apfPath;
		    string                 observedRccPath;
		    string                 rlfFileBasename   = "n6_vDV1-pBBs-972c";

		    rlfPath =
		      m_RootTestFolder + @"\FilesRLF\"
		      + rlfFileBasename + @".RLF";
		    apfPath =
		      m_RootTestFolder
		      + @"\FilesAPF\20080327_dil-set-II_L8_F2.APF";
		    rccPath =
		      m_RootTestFolder
		      + @"\FilesRCC\20080327_dil-set-II_L8_F2.Exp.RCC";
		    observedRccPath =
		      m_RootTestFolder
		      + @"\FilesRCC\20080327_dil-set-II_L8_F2.Obs.RCC";
		    string tifPath =
		      m_RootTestFolder
		      + @"\FilesTIF\20080327_dil-set-II_L8_F2.TIF";

		    FileInfo fi2 = new FileInfo(tifPath);
		    // Strips the four-character extension from the TIF file name to get the image name
		    // used in processing and in error messages.
		    string imageName = fi2.Name.Substring(0, fi2.Name.Length - 4);

		    int fovId = 2;
		    imgFile                            = new NanoImageFile(tifPath);
		    if (!imgFile.Read())
		    {
		      Assert.Fail("Failed to read image - " + imgFile.Error);
		      return;
		    }
		    ArrayList imageList                = new ArrayList();

		    int ind = 0;
		    // Each image in the TIF becomes one channel image, in file order.
		    while (ind < imgFile.ImageCount)
		    {
		      imageList.Add(imgFile.GetNanoImage(ind));
		      ++ind;
		    }

		    NanoAPFFile apfFile                = new NanoAPFFile(apfPath);
		    success                            = apfFile.Read();
		    Assert.IsTrue(success, "Read APF - " + apfFile.Error);

		    NanoRLFFile rlfFile                = new NanoRLFFile(rlfPath);
		    success                            = rlfFile.Read();
		    Assert.IsTrue(success, "Read RLF - " + rlfFile.Error);

		    NanoSample sample                  = new NanoSample();
		    sample.ID                          = "Test Sample";
		    sample.GeneRLF                     = rlfFileBasename;

		    NanoFovMetrix fov                  = new NanoFovMetrix();
		    fov.ID                             = fovId;

		    lane                               = new NanoLane();
		    lane.ID                            = 8;
		    lane.FovCount                      = 1;
		    lane.SampleID                      = sample.ID;
		    lane.Sample                        = sample;
		    // Clone copies the lists but not the code objects, so the lane's codes are the objects
		    // the RLF file loaded; the comparison below reads counts from these lane codes.
		    lane.CodeList                      = (SortedList) rlfFile.CodeList.Clone();
		    lane.CodeClassList                 = (SortedList) rlfFile.Classifications.Clone();
		    // The FOV is keyed by the same ID that is passed in analArgs.FovID.
		    lane.FovList.Add(fovId, fov);

		    analArgs                           = new NanoAnalysisArgs();
		    analArgs.ChannelImages             = imageList;
		    analArgs.FovID                     = fovId;
		    analArgs.ImageName                 = imageName;
		    analArgs.Lane                      = lane;
		    analArgs.Parameters                = apfFile.Parameters;
		    analArgs.ResultsPath               = @"C:\Temp";
		    analArgs.WriteResults              = false;

		    rlfFile.Close();

		    proc                               = new NanoImageProcessor();
		    if (!proc.Process(analArgs))
		    {
		      Assert.Fail(string.Format("Failed to process {0} - {1}", imageName, proc.GetError()));
		      return;
		    }

		    NanoRCCFile outRccFile             = new NanoRCCFile(observedRccPath);
		    outRccFile.Lane                    = lane;
		    // Writes the processed lane as an observed-type RCC in format 1.4 at observedRccPath,
		    // and the test fails if writing fails.
		    success                            = outRccFile.Write(Constants.LaneFileType.Observed, "1.4");
		    Assert.IsTrue(success, "Write RCC - " + outRccFile.Error);

		    NanoRCCFile rccFile                = new NanoRCCFile(rccPath);
		    success                            = rccFile.Read();
		    Assert.IsTrue(success, "Read RCC - " + rccFile.Error);

		    // Equal counts are checked first because the inner search below indexes the expected
		    // list with the lane list's count.
		    Assert.AreEqual(rccFile.Lane.CodeList.Count, lane.CodeList.Count, "unexpected number of codes");

		    for (int i = 0; i < lane.CodeList.Count; i++)
		    {
		      NanoCode obsCode = (NanoCode) lane.CodeList.GetByIndex(i);
		      if (obsCode == null)
		      {
			Assert.Fail("Observed code not found to compare against");
		      }

		      NanoCode expCode = null;
		      int j;
		      
		      // Linear search of the expected codes for the first one with the same gene name, so
		      // the two lists need not share an order.
		      for (j = 0; j < lane.CodeList.Count; ++j)
		      {
			NanoCode thisCode = (NanoCode) rccFile.Lane.CodeList.GetByIndex(j);
			if (thisCode.GeneName.Equals(obsCode.GeneName))
			{
			  expCode = thisCode;
			  break;
			}
		      }
		      if (expCode == null)
		      {
			Assert.Fail("Expected code not found to compare against - " + obsCode.GeneName);
		      }

		      // Only ValidCount is compared, so other code fields may differ without failing the
		      // test.
		      Assert.AreEqual(obsCode.ValidCount, expCode.ValidCount, "valid code count differs for " + expCode.GeneName);
		    }

		  }
		  finally
		  {
		    if (analArgs != null)
		    {
		      // Walks backwards so RemoveAt does not shift entries not yet visited. Null entries
		      // are skipped here and removed by the Clear that follows.
		      for (int i = analArgs.ChannelImages.Count; --i >= 0; )
		      {
		        NanoImage image = (NanoImage) analArgs.ChannelImages[i];
		        if (image != null)
		        {
			  analArgs.ChannelImages.RemoveAt(i);
			  image.Dispose();
		        }
		      }
			   analArgs.ChannelImages.Clear();
		    }

            if (imgFile != null)
		      imgFile.Dispose();
		    if (proc != null)
		      proc.Dispose();
		  }
		}
	}
}
