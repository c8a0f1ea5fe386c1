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
		public string Error
		{
			get
			{
				return this.m_Error;
			}
		}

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

		public unsafe int ImageCount
		{
			get
			{
				return TiffReader.GetImageCount(this.m_pTiffFile);
			}
		}

		public int PageCount
		{
			get
			{
				return this.m_BufferedPages.Count;
			}
		}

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

		public unsafe NanoImage GetNanoImage(int index)
		{
			try
			{
				TiffImage* i = TiffReader.GetTiffImage(this.m_pTiffFile, index);
				if (i == null)
				{
					return null;
				}
				SafeIplImage safeIplImage = SafeIplImage.CreateNew(i->width, i->height, 16, 1);
				i->data = (int)safeIplImage.imageData;
				if (!TiffReader.ReadImageData(this.m_pTiffFile, i))
				{
					return null;
				}
				i->data = 0;
				NanoImage image = new NanoImage(safeIplImage);
				if (!this.GetNanoImageInfo(i, image.MetaData))
				{
					return null;
				}
				TiffImage.Delete(i, 1u);
				return image;
			}
			catch (Exception ex)
			{
				this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
			}
			return null;
		}

		public unsafe NanoImageMetaData GetNanoImageInfo(int index)
		{
			try
			{
				TiffImage* i = TiffReader.GetTiffImage(this.m_pTiffFile, index);
				if (i == null)
				{
					return null;
				}
				NanoImageMetaData nanoImageMetaData = new NanoImageMetaData();
				if (!this.GetNanoImageInfo(i, nanoImageMetaData))
				{
					return null;
				}
				TiffImage.Delete(i, 1u);
				return nanoImageMetaData;
			}
			catch (Exception ex)
			{
				this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
			}
			return null;
		}

		public static unsafe NanoImage Convert8BitImagesTo24BitBGR(ArrayList images)
		{
			if (images == null || images.Count != 4)
			{
				return null;
			}
			NanoImage[] array = new NanoImage[4];
			for (int i = 0; i < 4; i++)
			{
				NanoImage nanoImage;
				array[i] = (nanoImage = (NanoImage)images[i]);
				if (nanoImage.IplImagePtr.depth != 8)
				{
					return null;
				}
			}
			int height = array[0].Height;
			int width = array[0].Width;
			SafeIplImage safeIplImage = SafeIplImage.CreateNew(width, height, 8, 3);
			byte* ptr = (byte*)safeIplImage.imageData;
			byte* ptr2 = (byte*)array[0].ImageDataPtr;
			byte* ptr3 = (byte*)array[1].ImageDataPtr;
			byte* ptr4 = (byte*)array[2].ImageDataPtr;
			byte* ptr5 = (byte*)array[3].ImageDataPtr;
			int num2 = width * height;
			if (num2 != 0)
			{
				do
				{
					num2--;
					float num3 = (float)(*ptr3);
					ptr3++;
					float num4 = (float)(*ptr4);
					ptr4++;
					float num5 = (float)(*ptr5);
					ptr5++;
					double num6 = (double)num4 + (double)num3 + (double)num5;
					float num7;
					if (num6 > 1.0)
					{
						num7 = (float)num6;
					}
					else
					{
						num7 = 1f;
					}
					float num8 = (float)((double)num4 / ((double)num7 * 2.0) * (double)num4);
					*ptr = *ptr2;
					ptr++;
					ptr2++;
					double num9 = (double)num8 + (double)num3;
					float num10;
					if (num9 < 255.0)
					{
						num10 = (float)num9;
					}
					else
					{
						num10 = 255f;
					}
					*ptr = (byte)((uint)num10 & 255u);
					ptr++;
					double num11 = (double)num8 + (double)num5;
					float num12;
					if (num11 < 255.0)
					{
						num12 = (float)num11;
					}
					else
					{
						num12 = 255f;
					}
					*ptr = (byte)((uint)num12 & 255u);
					ptr++;
				}
				while (num2 != 0);
			}
			return new NanoImage(safeIplImage);
		}

		public static bool ConvertStacksFromChannelToFov(ArrayList channelStackNames, string outputDir)
		{
			ArrayList arrayList = null;
			try
			{
				if (channelStackNames == null || channelStackNames.Count == 0)
				{
					NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data");
					return false;
				}
				arrayList = new ArrayList();
				for (int i = 0; i < channelStackNames.Count; i++)
				{
					string text = (string)channelStackNames[i];
					NanoImageFile nanoImageFile = new NanoImageFile(text);
					nanoImageFile.Read();
					arrayList.Add(nanoImageFile);
				}
				NanoImageFile nanoImageFile2 = (NanoImageFile)arrayList[0];
				string fileName = nanoImageFile2.m_FileName;
				int imageCount = nanoImageFile2.ImageCount;
				char[] array = new char[]
				{
					'_'
				};
				string[] array2 = fileName.Split(array);
				if (array2 == null || array2.Length != 3)
				{
					NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data file name format");
					return false;
				}
				string text2 = "_";
				string text3 = array2[0] + text2 + array2[1] + text2;
				for (int j = 0; j < arrayList.Count; j++)
				{
					if ((nanoImageFile2 = (NanoImageFile)arrayList[j]).ImageCount != imageCount)
					{
						NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Mismatching FOV count in input data");
						return false;
					}
				}
				int num = 1472;
				int num2 = 2184;
				for (int k = 0; k < imageCount; k++)
				{
					string text4 = outputDir + "\\" + text3 + string.Format("F{0}.stk", k + 1);
					NanoImageFile nanoImageFile3 = new NanoImageFile(text4);
					for (int l = 0; l < arrayList.Count; l++)
					{
						nanoImageFile2 = (NanoImageFile)arrayList[l];
						NanoImage nanoImage;
						if ((nanoImage = nanoImageFile2.GetNanoImage(k)) == null)
						{
							NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Error extracting image from input data");
							return false;
						}
						nanoImage.MetaData.Software = "NanoIO - NanoImageFile::ConvertStacksFromChannelToFov";
						nanoImage.MetaData.Comments = "";
						nanoImage.MetaData.DateTime = "";
						if (nanoImage.Height == num && nanoImage.Width == num2)
						{
							NanoImage nanoImage2 = nanoImage.RotateImage(270);
							nanoImage.Dispose();
							nanoImage = nanoImage2;
						}
						nanoImageFile3.AddPage(nanoImage);
					}
					nanoImageFile3.m_WriteMode = NanoImageFileWriteMode.WriteNewOnly;
					if (!nanoImageFile3.Write())
					{
						NanoImageFile.m_StaticError = nanoImageFile3.Error;
						nanoImageFile3.Dispose();
						return false;
					}
					nanoImageFile3.Dispose();
				}
				return true;
			}
			catch (Exception ex)
			{
				NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
				return false;
			}
		}

		public static bool ConvertStacksFromFovToChannel(ArrayList fovStackNames, string outputDir)
		{
			NanoImageFile nanoImageFile = null;
			ArrayList arrayList = null;
			try
			{
				if (fovStackNames == null || fovStackNames.Count == 0)
				{
					NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data");
					return false;
				}
				arrayList = new ArrayList();
				for (int i = 0; i < fovStackNames.Count; i++)
				{
					string filePath = (string)fovStackNames[i];
					NanoImageFile nanoImageFile2;
					nanoImageFile2 = new NanoImageFile(filePath);
					nanoImageFile2.Read();
					char[] array = new char[]
					{
						'_'
					};
					string[] array2 = nanoImageFile2.m_FileName.Split(array);
					if (array2 == null || array2.Length != 3)
					{
						NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data file name format");
						return false;
					}
					string text = array2[2].Replace('F', '.');
					char[] array3 = new char[]
					{
						'.'
					};
					string[] array4 = text.Split(array3);
					if (array4 == null || array4.Length != 3)
					{
						NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid input data file name format");
						return false;
					}
					string text2 = array4[1];
					KeyValuePair keyValuePair = new KeyValuePair(Convert.ToInt32(text2), nanoImageFile2);
					arrayList.Add(keyValuePair);
				}
				arrayList.Sort();
				for (int j = 0; j < arrayList.Count; j++)
				{
					KeyValuePair keyValuePair = (KeyValuePair)arrayList[j];
					arrayList[j] = (NanoImageFile)keyValuePair.GetValue();
					IDisposable disposable = (object)keyValuePair as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				nanoImageFile = (NanoImageFile)arrayList[0];
				string fileName = nanoImageFile.m_FileName;
				int imageCount = nanoImageFile.ImageCount;
				char[] array5 = new char[]
				{
					'_'
				};
				string[] array6 = fileName.Split(array5);
				if (array6 != null && array6.Length == 3)
				{
					string text3 = "_";
					string text4 = array6[0] + text3 + array6[1] + text3;
					for (int j = 0; j < arrayList.Count; j++)
					{
						if ((nanoImageFile = (NanoImageFile)arrayList[j]).ImageCount != imageCount)
						{
							NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Mismatching FOV count in input data");
							return false;
						}
					}
					string[] array7 = new string[]
					{
						"488",
						"Cy3",
						"594",
						"647"
					};
					for (int k = 0; k < 4; k++)
					{
						string text5 = outputDir + "\\" + text4 + string.Format("{0}.stk", array7[k]);
						NanoImageFile nanoImageFile3 = new NanoImageFile(text5);
						for (int l = 0; l < arrayList.Count; l++)
						{
							nanoImageFile = (NanoImageFile)arrayList[l];
							NanoImage nanoImage;
							if ((nanoImage = nanoImageFile.GetNanoImage(k)) == null)
							{
								NanoImageFile.m_StaticError = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Error extracting image from input data");
								return false;
							}
							nanoImageFile3.AddPage(nanoImage);
						}
						if (!nanoImageFile3.Write())
						{
							NanoImageFile.m_StaticError = nanoImageFile3.Error;
							nanoImageFile3.Dispose();
							return false;
						}
						nanoImageFile3.Dispose();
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

		public bool AddPage(NanoImage image)
		{
			this.m_BufferedPages.Add(image);
			return true;
		}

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

		public bool ClearPageBuffer()
		{
			this.m_BufferedPages.Clear();
			return true;
		}

		public unsafe bool Read()
		{
			try
			{
				if (!string.IsNullOrEmpty(this.m_FilePath))
				{
					IntPtr intPtr = Marshal.StringToCoTaskMemAnsi(this.m_FilePath);
					sbyte* pPath = (sbyte*)intPtr.ToPointer();
					TiffReader* pMemory = (TiffReader*)NativeHeap.New(48u);
					TiffReader* pTiffFile;
					bool constructed = false;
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
					Marshal.FreeCoTaskMem(intPtr);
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

		public NanoImage ScaleImageTo8Bit(int index, int scaleMin, int scaleMax)
		{
			if (scaleMax == 0)
			{
				if (index < 0 || index > 3)
				{
					index = 1;
				}
				int[] array = new int[]
				{
					300,
					250,
					250,
					240
				};
				int[] array2 = new int[]
				{
					500,
					400,
					400,
					300
				};
				scaleMin = array[index];
				scaleMax = array2[index];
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

		public bool Write()
		{
			NanoImageWriter NanoImageWriter = new NanoImageWriter();
			NanoImageWriter.SetFilename(this.m_FilePath);
			NanoImageWriter.SetFileType(this.m_FileType);
			NanoImageWriter.SetPageBuffer(this.m_BufferedPages);
			NanoImageWriter.SetWriteMode(this.m_WriteMode);
			bool flag = NanoImageWriter.Write();
			if (!flag)
			{
				this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), NanoImageWriter.GetError());
				NanoImageWriter.Dispose();
				return false;
			}
			NanoImageWriter.Dispose();
			return true;
		}

		private unsafe bool WriteStk()
		{
			int num = this.m_BufferedPages.Count;
			if (num == 0)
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
				int num2 = nanoImage.Height;
				int num3 = nanoImage.Width;
				int num4 = num3 * 2 * 3;
				int num5 = num3 * 2 * num2;
				int num6 = (int)Math.Ceiling((float)num5 / (float)num4);
				binaryWriter.Write((ushort)18761);
				binaryWriter.Write((ushort)42);
				uint num7 = (uint)(num5 * num + 8);
				binaryWriter.Write(num7);
				int num8 = 8;
				int num9 = num5;
				ArrayList arrayList = new ArrayList();
				ArrayList arrayList2 = new ArrayList();
				if (num5 > 0)
				{
					do
					{
						arrayList.Add((uint)num8);
						if (num9 > num4)
						{
							arrayList2.Add((uint)num4);
							num8 += num4;
						}
						else
						{
							arrayList2.Add((uint)num9);
							num8 += num9;
						}
						num9 -= num4;
					}
					while (num9 > 0);
				}
				int num10 = 8;
				int num11 = 0;
				if (num11 < num)
				{
					num10 = (int)num7;
					do
					{
						nanoImage = (NanoImage)this.m_BufferedPages[num11];
						ushort* ptr = (ushort*)nanoImage.ImageDataPtr;
						int num12 = nanoImage.Height * nanoImage.Width;
						if (num12 != 0)
						{
							do
							{
								num12--;
								binaryWriter.Write(*ptr);
								ptr++;
							}
							while (num12 != 0);
						}
						num11++;
					}
					while (num11 < num);
				}
				binaryWriter.Write((ushort)10);
				num10 += 2;
				int num13 = num10 + 124;
				binaryWriter.Write((ushort)254);
				binaryWriter.Write((ushort)4);
				binaryWriter.Write(1u);
				binaryWriter.Write(0u);
				binaryWriter.Write((ushort)256);
				binaryWriter.Write((ushort)4);
				binaryWriter.Write(1u);
				binaryWriter.Write((uint)num3);
				binaryWriter.Write((ushort)257);
				binaryWriter.Write((ushort)4);
				binaryWriter.Write(1u);
				binaryWriter.Write((uint)num2);
				binaryWriter.Write((ushort)258);
				binaryWriter.Write((ushort)3);
				binaryWriter.Write(1u);
				binaryWriter.Write((ushort)16);
				binaryWriter.Write((ushort)0);
				binaryWriter.Write((ushort)273);
				binaryWriter.Write((ushort)4);
				binaryWriter.Write((uint)arrayList.Count);
				binaryWriter.Write((uint)num13);
				num10 += 60;
				binaryWriter.Seek(num13, SeekOrigin.Begin);
				int num14 = 0;
				if (num14 < arrayList.Count)
				{
					do
					{
						binaryWriter.Write((uint)arrayList[num14]);
						num13 += 4;
						num14++;
					}
					while (num14 < arrayList.Count);
				}
				binaryWriter.Seek(num10, SeekOrigin.Begin);
				binaryWriter.Write((ushort)278);
				binaryWriter.Write((ushort)4);
				binaryWriter.Write(1u);
				binaryWriter.Write(3u);
				binaryWriter.Write((ushort)279);
				binaryWriter.Write((ushort)4);
				binaryWriter.Write((uint)num6);
				binaryWriter.Write((uint)num13);
				num10 += 24;
				binaryWriter.Seek(num13, SeekOrigin.Begin);
				int num15 = 0;
				if (num15 < arrayList2.Count)
				{
					do
					{
						binaryWriter.Write((uint)arrayList2[num15]);
						num13 += 4;
						num15++;
					}
					while (num15 < arrayList2.Count);
				}
				binaryWriter.Seek(num10, SeekOrigin.Begin);
				string text = "NanoIO v1.0.0";
				binaryWriter.Write((ushort)305);
				binaryWriter.Write((ushort)2);
				uint num16 = (uint)(text.Length + 1);
				binaryWriter.Write(num16);
				binaryWriter.Write((uint)num13);
				num10 += 12;
				binaryWriter.Seek(num13, SeekOrigin.Begin);
				this.WriteStringToFile(text, binaryWriter);
				num13 = text.Length + num13 + 1;
				binaryWriter.Seek(num10, SeekOrigin.Begin);
				binaryWriter.Write((ushort)317);
				binaryWriter.Write((ushort)3);
				binaryWriter.Write(1u);
				binaryWriter.Write((ushort)1);
				binaryWriter.Write((ushort)0);
				binaryWriter.Write((ushort)33629);
				binaryWriter.Write((ushort)5);
				binaryWriter.Write((uint)num);
				binaryWriter.Write((uint)num13);
				num10 += 24;
				binaryWriter.Seek(num13, SeekOrigin.Begin);
				int num17 = num * 6;
				if (num17 > 0)
				{
					uint num18 = (uint)num17;
					do
					{
						binaryWriter.Write(0u);
						num18 -= 1u;
					}
					while (num18 > 0u);
				}
				binaryWriter.Seek(num10, SeekOrigin.Begin);
				binaryWriter.Write(0u);
				binaryWriter.Close();
				fileStream.Close();
				this.m_BufferedPages.Clear();
				return true;
			}
			this.m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Negative image dimension");
			return false;
		}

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

		private void ReleaseResources()
		{
			ArrayList bufferedPages = this.m_BufferedPages;
			if (bufferedPages != null)
			{
				bufferedPages.Clear();
				IDisposable disposable;
				if ((disposable = ((object)this.m_BufferedPages as IDisposable)) != null)
				{
					disposable.Dispose();
				}
			}
			this.ReleaseTiffReader();
		}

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

		private static string m_StaticError = "";

		private NanoImageFileType m_FileType;

		private NanoImageFileWriteMode m_WriteMode;

		private ArrayList m_BufferedPages;

		private string m_Error;

		private string m_FilePath;

		private string m_FileName;

		private unsafe TiffReader* m_pTiffFile;
	}
}
