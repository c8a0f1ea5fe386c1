/*
 * Reads and writes multi-page 16-bit image stacks: Read builds a native TiffReader on the file
 * path, after which ImageCount, GetNanoImage and GetNanoImageInfo pull single images and their
 * metadata out of it, while AddPage collects NanoImage pages in a buffer that Write passes to
 * NanoImageWriter. The static converters open several stacks, regroup page k of every input into
 * new output stacks, and write them through the same instance methods. Instance failures are kept
 * as text in m_Error and static ones in m_StaticError, and most methods return null or false
 * instead of throwing. Dispose, or the finalizer, destroys the native reader.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using TalviTo.NanoCore;
using TalviTo.NanoIO.Constants;
using TalviTo.NanoIO.Utilities;
using TalviTo.Utilities;

namespace TalviTo.NanoIO
{
	public partial class NanoImageFile : IDisposable
	{
		/// <summary>
		/// Last failure message of this instance; it starts empty and is only ever assigned on
		/// failure, so a later successful call does not clear it.
		/// </summary>
		public string Error
		{
			get
			{
				return this.m_Error;
			}
		}

		/// <summary>
		/// Handed to NanoImageWriter by Write; WriteStk itself refuses to replace an existing file
		/// when this is WriteNewOnly.
		/// </summary>
		public NanoImageFileWriteMode WriteMode
		{
			get
			{
				return this.m_WriteMode;
			}
			set
			{
				this.m_WriteMode = value;
			}
		}

		public NanoImageFileType FileType
		{
			get
			{
				return this.m_FileType;
			}
			set
			{
				this.m_FileType = value;
			}
		}

		public string FileName
		{
			get
			{
				return this.m_FileName;
			}
			set
			{
				this.m_FileName = value;
			}
		}

		public string FilePath
		{
			get
			{
				return this.m_FilePath;
			}
			set
			{
				this.m_FilePath = value;
			}
		}

		/// <summary>
		/// Queries the native reader, so it depends on Read having set m_pTiffFile first.
		/// </summary>
		public unsafe int ImageCount
		{
			get
			{
				return TiffReader.GetImageCount(this.m_pTiffFile);
			}
		}

		/// <summary>
		/// Counts pages buffered for writing, not images in the opened file.
		/// </summary>
		public int PageCount
		{
			get
			{
				return this.m_BufferedPages.Count;
			}
		}

		/// <summary>
		/// Only stores the path and the defaults TIF and Overwrite; nothing is opened until Read. A
		/// null or empty path leaves FileName null.
		/// </summary>
		public NanoImageFile(string FilePath)
		{
			this.m_Error = "";
			this.m_FilePath = FilePath;
			if (!string.IsNullOrEmpty(FilePath))
			{
				FileInfo fileInfo = new FileInfo(FilePath);
				this.m_FileName = fileInfo.Name;
			}
			this.m_FileType = NanoImageFileType.TIF;
			this.m_WriteMode = NanoImageFileWriteMode.Overwrite;
			this.m_BufferedPages = new ArrayList();
		}

		/// <summary>
		/// Loads image index as a one-channel 16-bit image: a SafeIplImage of the directory's width
		/// and height is allocated, its buffer address is written into the TiffImage data field so
		/// ReadImageData fills it, and then metadata is copied into the new NanoImage. Returns null
		/// when no image exists at index, when reading or metadata fails, or on an exception, which
		/// also sets m_Error.
		/// </summary>
		public unsafe NanoImage GetNanoImage(int index)
		{
			try
			{
				TiffImage* tiffImage = TiffReader.GetTiffImage(this.m_pTiffFile, index);
				if (tiffImage == null)
				{
					return null;
				}
				SafeIplImage safeIplImage = SafeIplImage.CreateNew(tiffImage->width, tiffImage->height, SafeIplImage.k_IPL_DEPTH_16U, 1);
				tiffImage->data = (int)safeIplImage.imageData;
				if (!TiffReader.ReadImageData(this.m_pTiffFile, tiffImage))
				{
					return null;
				}
				// Detaches the buffer, now held by the NanoImage built next, from the native image
				// before that image is deleted.
				tiffImage->data = 0;
				NanoImage image = new NanoImage(safeIplImage);
				if (!this.GetNanoImageInfo(tiffImage, image.MetaData))
				{
					return null;
				}
				TiffImage.Delete(tiffImage, 1u);
				return image;
			}
			catch (Exception ex)
			{
				this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Same lookup as GetNanoImage, but only fills a fresh NanoImageMetaData through the
		/// pointer overload of GetNanoImageInfo, without reading any pixels.
		/// </summary>
		public unsafe NanoImageMetaData GetNanoImageInfo(int index)
		{
			try
			{
				TiffImage* tiffImage = TiffReader.GetTiffImage(this.m_pTiffFile, index);
				if (tiffImage == null)
				{
					return null;
				}
				NanoImageMetaData nanoImageMetaData = new NanoImageMetaData();
				if (!this.GetNanoImageInfo(tiffImage, nanoImageMetaData))
				{
					return null;
				}
				TiffImage.Delete(tiffImage, 1u);
				return nanoImageMetaData;
			}
			catch (Exception ex)
			{
				this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Merges four 8-bit images, taken in list order as blue, green, yellow and red, into one
		/// 3-channel 8-bit image written B, G, R per pixel. Blue is copied unchanged; yellow adds
		/// yellow*yellow/(2*max(sum,1)) to both green and red, where sum is yellow+green+red, and
		/// each result is capped at 255. Returns null unless exactly four images of depth 8 are
		/// given. Width and height come from the first image, and all four buffers are walked for
		/// that many pixels.
		/// </summary>
		public static unsafe NanoImage Convert8BitImagesTo24BitBGR(ArrayList images)
		{
			if (images == null || images.Count != 4)
			{
				return null;
			}
			NanoImage[] channelImages = new NanoImage[4];
			for (int i = 0; i < 4; i++)
			{
				NanoImage nanoImage;
				channelImages[i] = (nanoImage = (NanoImage)images[i]);
				if (nanoImage.IplImagePtr.depth != 8)
				{
					return null;
				}
			}
			int height = channelImages[0].Height;
			int width = channelImages[0].Width;
			SafeIplImage safeIplImage = SafeIplImage.CreateNew(width, height, 8, 3);
			byte* dst = (byte*)safeIplImage.imageData;
			byte* srcBlue = (byte*)channelImages[0].ImageDataPtr;
			byte* srcGreen = (byte*)channelImages[1].ImageDataPtr;
			byte* srcYellow = (byte*)channelImages[2].ImageDataPtr;
			byte* srcRed = (byte*)channelImages[3].ImageDataPtr;
			int pixelsLeft = width * height;
			if (pixelsLeft != 0)
			{
				do
				{
					pixelsLeft--;
					float green = (float)(*srcGreen);
					srcGreen++;
					float yellow = (float)(*srcYellow);
					srcYellow++;
					float red = (float)(*srcRed);
					srcRed++;
					// Example: green 100, yellow 60, red 40 gives sum 200 and yellowShare
					// 60/400*60 = 9, so the pixel becomes blue, 109, 49. A sum of 1 or less uses
					// divisor 1 so the division never uses zero.
					double sum = (double)yellow + (double)green + (double)red;
					float divisor;
					if (sum > 1.0)
					{
						divisor = (float)sum;
					}
					else
					{
						divisor = 1f;
					}
					float yellowShare = (float)((double)yellow / ((double)divisor * 2.0) * (double)yellow);
					*dst = *srcBlue;
					dst++;
					srcBlue++;
					double greenSum = (double)yellowShare + (double)green;
					float greenValue;
					if (greenSum < 255.0)
					{
						greenValue = (float)greenSum;
					}
					else
					{
						greenValue = 255f;
					}
					*dst = (byte)((uint)greenValue & 255u);
					dst++;
					double redSum = (double)yellowShare + (double)red;
					float redValue;
					if (redSum < 255.0)
					{
						redValue = (float)redSum;
					}
					else
					{
						redValue = 255f;
					}
					*dst = (byte)((uint)redValue & 255u);
					dst++;
				}
				while (pixelsLeft != 0);
			}
			return new NanoImage(safeIplImage);
		}

		/// <summary>
		/// Turns per-channel stacks into per-field-of-view stacks: each input holds one image per
		/// field of view, and output file k+1 receives image k from each input, in input order. The
		/// first input's name must split on '_' into exactly three parts and all inputs must hold
		/// the same image count; otherwise, or on any read or write failure, m_StaticError is set
		/// and false is returned. Each output file is written with WriteNewOnly.
		/// </summary>
		public static bool ConvertStacksFromChannelToFov(ArrayList channelStackNames, string outputDir)
		{
			ArrayList imageFiles = null;
			try
			{
				if (channelStackNames == null || channelStackNames.Count == 0)
				{
					NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data");
					return false;
				}
				imageFiles = new ArrayList();
				for (int i = 0; i < channelStackNames.Count; i++)
				{
					string stackName = (string)channelStackNames[i];
					NanoImageFile stackFile = new NanoImageFile(stackName);
					stackFile.Read();
					imageFiles.Add(stackFile);
				}
				NanoImageFile imageFile = (NanoImageFile)imageFiles[0];
				string fileName = imageFile.m_FileName;
				int imageCount = imageFile.ImageCount;
				char[] separators = new char[]
				{
					'_'
				};
				string[] nameParts = fileName.Split(separators);
				if (nameParts == null || nameParts.Length != 3)
				{
					NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data file name format");
					return false;
				}
				string separator = "_";
				// Example: a first input named "S1_W2_488.stk" gives the prefix "S1_W2_", so
				// outputs are outputDir\S1_W2_F1.stk, outputDir\S1_W2_F2.stk and so on.
				string namePrefix = nameParts[0] + separator + nameParts[1] + separator;
				for (int j = 0; j < imageFiles.Count; j++)
				{
					if ((imageFile = (NanoImageFile)imageFiles[j]).ImageCount != imageCount)
					{
						NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Mismatching FOV count in input data");
						return false;
					}
				}
				// Pages of exactly 1472 rows by 2184 columns are rotated by 270 before being
				// buffered, and the unrotated image is disposed.
				int landscapeHeight = 1472;
				int landscapeWidth = 2184;
				for (int k = 0; k < imageCount; k++)
				{
					string fovStackName = outputDir + "\\" + namePrefix + string.Format("F{0}.stk", k + 1);
					NanoImageFile fovFile = new NanoImageFile(fovStackName);
					for (int l = 0; l < imageFiles.Count; l++)
					{
						imageFile = (NanoImageFile)imageFiles[l];
						NanoImage nanoImage;
						if ((nanoImage = imageFile.GetNanoImage(k)) == null)
						{
							NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Error extracting image from input data");
							return false;
						}
						// Software is stamped and Comments and DateTime are blanked in each page's
						// metadata before it is buffered.
						nanoImage.MetaData.Software = "NanoIO - NanoImageFile::ConvertStacksFromChannelToFov";
						nanoImage.MetaData.Comments = "";
						nanoImage.MetaData.DateTime = "";
						if (nanoImage.Height == landscapeHeight && nanoImage.Width == landscapeWidth)
						{
							NanoImage rotatedImage = nanoImage.RotateImage(270);
							nanoImage.Dispose();
							nanoImage = rotatedImage;
						}
						fovFile.AddPage(nanoImage);
					}
					fovFile.m_WriteMode = NanoImageFileWriteMode.WriteNewOnly;
					if (!fovFile.Write())
					{
						NanoImageFile.m_StaticError = fovFile.Error;
						fovFile.Dispose();
						return false;
					}
					fovFile.Dispose();
				}
				return true;
			}
			catch (Exception ex)
			{
				NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Reverse of ConvertStacksFromChannelToFov: each input name must end in a part like
		/// "F3.stk", whose number orders the inputs, and channel stack k, named from the list 488,
		/// Cy3, 594, 647, receives page k of every input in that order. Only pages 0 to 3 of each
		/// input are used. Inputs must share one image count and name prefix layout; failures set
		/// m_StaticError and return false.
		/// </summary>
		public static bool ConvertStacksFromFovToChannel(ArrayList fovStackNames, string outputDir)
		{
			NanoImageFile imageFile = null;
			ArrayList imageFiles = null;
			try
			{
				if (fovStackNames == null || fovStackNames.Count == 0)
				{
					NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data");
					return false;
				}
				imageFiles = new ArrayList();
				for (int i = 0; i < fovStackNames.Count; i++)
				{
					string filePath = (string)fovStackNames[i];
					NanoImageFile stackFile;
					stackFile = new NanoImageFile(filePath);
					stackFile.Read();
					char[] separators = new char[]
					{
						'_'
					};
					string[] nameParts = stackFile.m_FileName.Split(separators);
					if (nameParts == null || nameParts.Length != 3)
					{
						NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data file name format");
						return false;
					}
					// Example: "F3.stk" becomes ".3.stk", which splits on '.' into "", "3" and
					// "stk", giving number 3. A non-numeric middle part makes Convert.ToInt32
					// throw, which the catch turns into false.
					string fovPart = nameParts[2].Replace('F', '.');
					char[] dots = new char[]
					{
						'.'
					};
					string[] fovParts = fovPart.Split(dots);
					if (fovParts == null || fovParts.Length != 3)
					{
						NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data file name format");
						return false;
					}
					string fovNumber = fovParts[1];
					KeyValuePair keyValuePair = new KeyValuePair(Convert.ToInt32(fovNumber), stackFile);
					imageFiles.Add(keyValuePair);
				}
				// Sorting uses the pairs' own comparison; the loop after it replaces each pair by
				// its file, so later code sees the files in sorted order.
				imageFiles.Sort();
				for (int j = 0; j < imageFiles.Count; j++)
				{
					KeyValuePair keyValuePair = (KeyValuePair)imageFiles[j];
					imageFiles[j] = (NanoImageFile)keyValuePair.GetValue();
					IDisposable disposable = keyValuePair as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				imageFile = (NanoImageFile)imageFiles[0];
				string fileName = imageFile.m_FileName;
				int imageCount = imageFile.ImageCount;
				char[] nameSeparators = new char[]
				{
					'_'
				};
				string[] firstNameParts = fileName.Split(nameSeparators);
				if (firstNameParts != null && firstNameParts.Length == 3)
				{
					string separator = "_";
					string namePrefix = firstNameParts[0] + separator + firstNameParts[1] + separator;
					for (int j = 0; j < imageFiles.Count; j++)
					{
						if ((imageFile = (NanoImageFile)imageFiles[j]).ImageCount != imageCount)
						{
							NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Mismatching FOV count in input data");
							return false;
						}
					}
					string[] channelNames = new string[]
					{
						"488",
						"Cy3",
						"594",
						"647"
					};
					// Exactly four channel files are produced, one per entry of channelNames, each
					// built from page k of every sorted input.
					for (int k = 0; k < 4; k++)
					{
						string channelStackName = outputDir + "\\" + namePrefix + string.Format("{0}.stk", channelNames[k]);
						NanoImageFile channelFile = new NanoImageFile(channelStackName);
						for (int l = 0; l < imageFiles.Count; l++)
						{
							imageFile = (NanoImageFile)imageFiles[l];
							NanoImage nanoImage;
							if ((nanoImage = imageFile.GetNanoImage(k)) == null)
							{
								NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Error extracting image from input data");
								return false;
							}
							channelFile.AddPage(nanoImage);
						}
						if (!channelFile.Write())
						{
							NanoImageFile.m_StaticError = channelFile.Error;
							channelFile.Dispose();
							return false;
						}
						channelFile.Dispose();
					}
					return true;
				}
				NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data file name format");
				return false;
			}
			catch (Exception ex)
			{
				NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Wraps the caller's pixel memory in a new IplImage header, passing width, height, bf as
		/// depth and colorDepth as channel count in the same order as SafeIplImage.CreateNew
		/// elsewhere, and buffers it. Any exception leaves the buffer unchanged and stores the raw
		/// exception message in m_Error.
		/// </summary>
		public unsafe bool AddPage(void* imageData, int h, int w, NanoImageBitFormat bf, int colorDepth)
		{
			try
			{
				NanoImage value = new NanoImage(SafeIplImage.CreateNewHeader(w, h, (int)bf, colorDepth, imageData));
				this.m_BufferedPages.Add(value);
				return true;
			}
			catch (Exception ex)
			{
				this.m_Error = ex.Message;
			}
			return false;
		}

		/// <summary>
		/// Buffers the given object itself; no check is made, so a null image is buffered too.
		/// </summary>
		public bool AddPage(NanoImage image)
		{
			this.m_BufferedPages.Add(image);
			return true;
		}

		/// <summary>
		/// Returns null for any index outside 0 to Count-1.
		/// </summary>
		public NanoImage GetPage(int index)
		{
			if (this.m_BufferedPages != null)
			{
				if (index >= 0 && index < this.m_BufferedPages.Count)
				{
					return (NanoImage)this.m_BufferedPages[index];
				}
				return null;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Removes references only; the buffered NanoImage pages are not disposed here.
		/// </summary>
		public bool ClearPageBuffer()
		{
			this.m_BufferedPages.Clear();
			return true;
		}

		/// <summary>
		/// Opens m_FilePath with a native TiffReader constructed in a 48-byte NativeHeap block; an
		/// empty path returns true without opening anything. When the reader reports the file as
		/// not open, the error text is read from the native string whose pointer sits 4 bytes into
		/// the reader, the path is appended, and false is returned.
		/// </summary>
		public unsafe bool Read()
		{
			try
			{
				if (!string.IsNullOrEmpty(this.m_FilePath))
				{
					IntPtr ansiPath = Marshal.StringToCoTaskMemAnsi(this.m_FilePath);
					sbyte* pPath = (sbyte*)ansiPath.ToPointer();
					TiffReader* pMemory = (TiffReader*)NativeHeap.New(48u);
					TiffReader* pTiffFile;
					bool constructed = false;
					// If Construct throws, constructed stays false and the finally block frees the
					// raw block; on success the block is freed later by ReleaseTiffReader.
					try
					{
						if (pMemory != null)
						{
							pTiffFile = TiffReader.Construct(pMemory, pPath);
						}
						else
						{
							pTiffFile = null;
						}
						constructed = true;
					}
					finally
					{
						if (!constructed)
						{
							NativeHeap.Delete(pMemory);
						}
					}
					this.m_pTiffFile = pTiffFile;
					Marshal.FreeCoTaskMem(ansiPath);
					if (!TiffReader.IsOpen(this.m_pTiffFile))
					{
						this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), new string(*(sbyte**)((byte*)this.m_pTiffFile + 4)));
						this.m_Error += " - File: ";
						this.m_Error += this.m_FilePath;
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// When scaleMax is 0, both bounds come from per-index tables and any index outside 0 to 3
		/// becomes 1, which also changes the image read. Example: index 2 with scaleMax 0 scales
		/// image 2 over 250 to 400; index 7 reads image 1 over 250 to 400. The 16-bit source is
		/// disposed by the using block once the 8-bit copy exists.
		/// </summary>
		public NanoImage ScaleImageTo8Bit(int index, int scaleMin, int scaleMax)
		{
			if (scaleMax == 0)
			{
				if (index < 0 || index > 3)
				{
					index = 1;
				}
				int[] scaleMinDefaults = new int[]
				{
					300,
					250,
					250,
					240
				};
				int[] scaleMaxDefaults = new int[]
				{
					500,
					400,
					400,
					300
				};
				scaleMin = scaleMinDefaults[index];
				scaleMax = scaleMaxDefaults[index];
			}
			NanoImage nanoImage;
			NanoImage result;
			using (nanoImage = this.GetNanoImage(index))
			{
				if (nanoImage == null)
				{
					return null;
				}
				result = nanoImage.ScaleImageTo8Bit(scaleMin, scaleMax);
			}
			return result;
		}

		/// <summary>
		/// Scales image index to 8 bits, expands it to BGR with the given channel weights and
		/// disposes the intermediate image; null is returned if scaling failed.
		/// </summary>
		public NanoImage ScaleImageTo24BitBGR(int index, int scaleMin, int scaleMax, float weightB, float weightG, float weightR)
		{
			NanoImage image;
			if ((image = this.ScaleImageTo8Bit(index, scaleMin, scaleMax)) == null)
			{
				return null;
			}
			NanoImage result = image.Convert8BitImageTo24BitBGR(weightB, weightG, weightR);
			image.Dispose();
			return result;
		}

		/// <summary>
		/// Hands path, file type, page buffer and write mode to a NanoImageWriter; a writer error
		/// is wrapped into m_Error and the writer is disposed on both paths.
		/// </summary>
		public bool Write()
		{
			NanoImageWriter writer = new NanoImageWriter();
			writer.SetFilename(this.m_FilePath);
			writer.SetFileType(this.m_FileType);
			writer.SetPageBuffer(this.m_BufferedPages);
			writer.SetWriteMode(this.m_WriteMode);
			if (!writer.Write())
			{
				this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), writer.GetError());
				writer.Dispose();
				return false;
			}
			writer.Dispose();
			return true;
		}

		/// <summary>
		/// Writes the buffered pages as one uncompressed 16-bit stack: all pixel data first, from
		/// offset 8, then a single directory of ten entries whose out-of-line arrays follow it.
		/// Rows are grouped three per strip, and strip offsets and counts are computed from the
		/// first page's size. On success the page buffer is cleared.
		/// </summary>
		private unsafe bool WriteStk()
		{
			int pageCount = this.m_BufferedPages.Count;
			if (pageCount == 0)
			{
				this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No pages to write");
				return false;
			}
			NanoImage nanoImage;
			if (!((nanoImage = (NanoImage)this.m_BufferedPages[0]).Height < 0) && !(nanoImage.Width < 0))
			{
				if (File.Exists(this.m_FilePath) && this.m_WriteMode == NanoImageFileWriteMode.WriteNewOnly)
				{
					this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Current WriteMode forbids overwriting files");
					return false;
				}
				FileStream fileStream = new FileStream(this.m_FilePath, FileMode.Create);
				BinaryWriter binaryWriter = new BinaryWriter(fileStream);
				int height = nanoImage.Height;
				int width = nanoImage.Width;
				// Example: width 100 and height 10 give 600-byte strips and 2000-byte pages, so
				// stripCount = ceil(3.33) = 4, offsets 8, 608, 1208, 1808 and byte counts 600,
				// 600, 600, 200.
				int bytesPerStrip = width * 2 * 3;
				int bytesPerPage = width * 2 * height;
				int stripCount = (int)Math.Ceiling((float)bytesPerPage / (float)bytesPerStrip);
				// TIFF header: byte-order mark, identifier 42, then the directory offset, which
				// points just past all page data.
				binaryWriter.Write((ushort)18761);
				binaryWriter.Write((ushort)42);
				uint firstIfdOffset = (uint)(bytesPerPage * pageCount + 8);
				binaryWriter.Write(firstIfdOffset);
				int stripOffset = 8;
				int bytesRemaining = bytesPerPage;
				ArrayList stripOffsets = new ArrayList();
				ArrayList stripByteCounts = new ArrayList();
				if (bytesPerPage > 0)
				{
					do
					{
						stripOffsets.Add((uint)stripOffset);
						if (bytesRemaining > bytesPerStrip)
						{
							stripByteCounts.Add((uint)bytesPerStrip);
							stripOffset += bytesPerStrip;
						}
						else
						{
							stripByteCounts.Add((uint)bytesRemaining);
							stripOffset += bytesRemaining;
						}
						bytesRemaining -= bytesPerStrip;
					}
					while (bytesRemaining > 0);
				}
				int entryOffset = 8;
				int pageIndex = 0;
				if (pageIndex < pageCount)
				{
					entryOffset = (int)firstIfdOffset;
					do
					{
						nanoImage = (NanoImage)this.m_BufferedPages[pageIndex];
						// Each page contributes its own Height*Width 16-bit values, written
						// little-endian as BinaryWriter always does.
						ushort* ptr = (ushort*)nanoImage.ImageDataPtr;
						int pixelsLeft = nanoImage.Height * nanoImage.Width;
						if (pixelsLeft != 0)
						{
							do
							{
								pixelsLeft--;
								binaryWriter.Write(*ptr);
								ptr++;
							}
							while (pixelsLeft != 0);
						}
						pageIndex++;
					}
					while (pageIndex < pageCount);
				}
				binaryWriter.Write((ushort)10);
				entryOffset += 2;
				// Ten 12-byte entries plus the 4-byte next-directory pointer follow the 2-byte
				// count, so dataOffset lands directly after the directory, where array values are
				// placed.
				int dataOffset = entryOffset + 124;
				binaryWriter.Write((ushort)TiffDE_Tag.NewSubFileType);
				binaryWriter.Write((ushort)TiffDE_Type.LONG);
				binaryWriter.Write(1u);
				binaryWriter.Write(0u);
				binaryWriter.Write((ushort)TiffDE_Tag.ImageWidth);
				binaryWriter.Write((ushort)TiffDE_Type.LONG);
				binaryWriter.Write(1u);
				binaryWriter.Write((uint)width);
				binaryWriter.Write((ushort)TiffDE_Tag.ImageHeight);
				binaryWriter.Write((ushort)TiffDE_Type.LONG);
				binaryWriter.Write(1u);
				binaryWriter.Write((uint)height);
				binaryWriter.Write((ushort)TiffDE_Tag.BitsPerSample);
				binaryWriter.Write((ushort)TiffDE_Type.SHORT);
				binaryWriter.Write(1u);
				binaryWriter.Write((ushort)16);
				binaryWriter.Write((ushort)0);
				binaryWriter.Write((ushort)TiffDE_Tag.StripOffsets);
				binaryWriter.Write((ushort)TiffDE_Type.LONG);
				binaryWriter.Write((uint)stripOffsets.Count);
				binaryWriter.Write((uint)dataOffset);
				// Five 12-byte entries have been written since the count; from here the writer
				// jumps to dataOffset for each array and back to entryOffset for the next entry.
				entryOffset += 60;
				binaryWriter.Seek(dataOffset, SeekOrigin.Begin);
				int offsetIndex = 0;
				if (offsetIndex < stripOffsets.Count)
				{
					do
					{
						binaryWriter.Write((uint)stripOffsets[offsetIndex]);
						dataOffset += 4;
						offsetIndex++;
					}
					while (offsetIndex < stripOffsets.Count);
				}
				binaryWriter.Seek(entryOffset, SeekOrigin.Begin);
				binaryWriter.Write((ushort)TiffDE_Tag.RowsPerStrip);
				binaryWriter.Write((ushort)TiffDE_Type.LONG);
				binaryWriter.Write(1u);
				binaryWriter.Write(3u);
				binaryWriter.Write((ushort)TiffDE_Tag.BytesPerStrip);
				binaryWriter.Write((ushort)TiffDE_Type.LONG);
				binaryWriter.Write((uint)stripCount);
				binaryWriter.Write((uint)dataOffset);
				entryOffset += 24;
				binaryWriter.Seek(dataOffset, SeekOrigin.Begin);
				int countIndex = 0;
				if (countIndex < stripByteCounts.Count)
				{
					do
					{
						binaryWriter.Write((uint)stripByteCounts[countIndex]);
						dataOffset += 4;
						countIndex++;
					}
					while (countIndex < stripByteCounts.Count);
				}
				binaryWriter.Seek(entryOffset, SeekOrigin.Begin);
				string software = "NanoIO v1.0.0";
				binaryWriter.Write((ushort)TiffDE_Tag.Software);
				binaryWriter.Write((ushort)TiffDE_Type.ASCII);
				// Stored as ASCII with a terminating zero, so the count is Length+1 and dataOffset
				// advances by the same amount below.
				uint softwareLength = (uint)(software.Length + 1);
				binaryWriter.Write(softwareLength);
				binaryWriter.Write((uint)dataOffset);
				entryOffset += 12;
				binaryWriter.Seek(dataOffset, SeekOrigin.Begin);
				this.WriteStringToFile(software, binaryWriter);
				dataOffset = software.Length + dataOffset + 1;
				binaryWriter.Seek(entryOffset, SeekOrigin.Begin);
				binaryWriter.Write((ushort)TiffDE_Tag.PredictorForCompression);
				binaryWriter.Write((ushort)TiffDE_Type.SHORT);
				binaryWriter.Write(1u);
				binaryWriter.Write((ushort)1);
				binaryWriter.Write((ushort)0);
				binaryWriter.Write((ushort)TiffDE_Tag.MetamorphStackDecleration);
				binaryWriter.Write((ushort)TiffDE_Type.RATIONAL);
				binaryWriter.Write((uint)pageCount);
				binaryWriter.Write((uint)dataOffset);
				entryOffset += 24;
				binaryWriter.Seek(dataOffset, SeekOrigin.Begin);
				// Six zero 32-bit words per page are written as the data of the stack declaration
				// entry.
				int stackValueCount = pageCount * 6;
				if (stackValueCount > 0)
				{
					uint valuesLeft = (uint)stackValueCount;
					do
					{
						binaryWriter.Write(0u);
						valuesLeft -= 1u;
					}
					while (valuesLeft > 0u);
				}
				binaryWriter.Seek(entryOffset, SeekOrigin.Begin);
				// Entries now end 122 bytes past the directory start, so this zero next-directory
				// pointer fills its last 4 bytes and ends the chain.
				binaryWriter.Write(0u);
				binaryWriter.Close();
				fileStream.Close();
				this.m_BufferedPages.Clear();
				return true;
			}
			this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Negative image dimension");
			return false;
		}

		/// <summary>
		/// Writes each character as its low 8 bits followed by a zero byte; an empty string writes
		/// only the zero.
		/// </summary>
		private bool WriteStringToFile(string s, BinaryWriter w)
		{
			int i = 0;
			if (s.Length > 0)
			{
				do
				{
					w.Write((byte)s[i]);
					i++;
				}
				while (i < s.Length);
			}
			w.Write((byte)0);
			return true;
		}

		/// <summary>
		/// With disposing true the page buffer and the native reader are released; from the
		/// finalizer only the native reader is released and managed objects are left alone.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.ReleaseResources();
			}
			else
			{
				this.ReleaseTiffReader();
			}
		}

		/// <summary>
		/// Drops buffered page references without disposing the pages, then destroys the reader.
		/// </summary>
		private void ReleaseResources()
		{
			ArrayList bufferedPages = this.m_BufferedPages;
			if (bufferedPages != null)
			{
				bufferedPages.Clear();
				IDisposable disposable;
				if ((disposable = (this.m_BufferedPages as IDisposable)) != null)
				{
					disposable.Dispose();
				}
			}
			this.ReleaseTiffReader();
		}

		/// <summary>
		/// Destroys the reader, then frees its block, matching the NativeHeap allocation in Read.
		/// </summary>
		private unsafe void ReleaseTiffReader()
		{
			TiffReader* pTiffFile = this.m_pTiffFile;
			if (pTiffFile != null)
			{
				TiffReader.Destroy(pTiffFile);
				NativeHeap.Delete(pTiffFile);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		~NanoImageFile()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Set only on failure by the static converters and shared by every caller of them.
		/// </summary>
		private static string m_StaticError = "";

		private NanoImageFileType m_FileType;

		private NanoImageFileWriteMode m_WriteMode;

		/// <summary>
		/// Pages waiting for Write or WriteStk, in page order.
		/// </summary>
		private ArrayList m_BufferedPages;

		private string m_Error;

		private string m_FilePath;

		private string m_FileName;

		/// <summary>
		/// Native reader set by Read; null until Read has run, and also null when its allocation
		/// failed.
		/// </summary>
		private unsafe TiffReader* m_pTiffFile;
	}
}
