/*
 * Writes integer arrays and rectangular regions of 32-bit float images to CSV text files, and
 * wraps an image handle in a NanoImage. Each writer swallows any exception raised while writing,
 * then closes the writer if it was created.
 */
using System;

using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.Utilities;


namespace TalviTo.NanoScout.StringCalling {
	internal class NipIO {

		/// <summary>
		/// Saves 32 signed integers out to a CSV file
		/// </summary>
		/// <param name="data"></param>
		/// <param name="filename"></param>
		public static void SaveDataToCSV(int[] data, string filename)
		{

			System.IO.StreamWriter writer = null;
			try {
				writer = new System.IO.StreamWriter(filename);
				int i = 0;

				while (i<data.Length) {
					// Each line is "index,value,", so data[2] = 7 gives "2,7,".
					writer.WriteLine("{0},{1},", i, data[i]);
					++i;
				}

			} catch ( Exception exc ) {
				exc.Message.ToString();
			}

			if (writer!=null)
				writer.Close();
		}

		public static void SaveImageToCSV(SafeIplImage image, NipRect roi, string filename)
		{
			System.IO.StreamWriter writer = null;

			unsafe {
				float* ptr = (float*)image.imageData;
				int w = image.width;

				// The region is clamped to the image, so with Y = -2, Height = 10 and an 8-row
				// image, rows 0 to 7 are written.
				int start_y = (roi.Y<0)?0:roi.Y;
				int end_y = roi.Height + roi.Y;
				end_y = ((image.height < end_y) ? image.height:roi.Y + roi.Height);

				int start_x = (roi.X<0)?0:roi.X;
				int end_x = roi.Width + roi.X;
				end_x = ((image.width < end_x) ? image.width:roi.X + roi.Width);
				
				try {
					writer = new System.IO.StreamWriter(filename);
					for (int y=start_y; y<end_y; ++y)
					{
						for (int x=start_x; x<end_x; ++x) {
							// Rows are indexed by width, so each row is read as w consecutive
							// floats, each truncated to int.
							float val = ptr[(y * w + x)];
                            writer.Write("{0},", (int)val);
                        }
                        writer.WriteLine();
					}

				} catch ( Exception exc ) {
					exc.Message.ToString();
				}

				if (writer!=null)
					writer.Close();
			}
		}

		public static NanoImage ToNanoImage(SafeIplImage image) {
			return new NanoImage(image);
		}
	}
}
