/*
 * TIFF directory entry tag numbers, from NewSubFileType at 254 to SampleFormat at 339, plus four
 * private tags at 33628 to 33631. These values are the tag codes that TIFF readers and writers
 * expect, so renumbering any member breaks file compatibility.
 */
using System;

namespace TalviTo.NanoIO.Constants
{
	internal enum TiffDE_Tag
	{
		NewSubFileType = 254,
		ImageWidth = 256,
		ImageHeight = 257,
		BitsPerSample = 258,
		Compression = 259,
		PhotometricInterpretation = 262,
		Comments = 270,
		StripOffsets = 273,
		SamplesPerPixel = 277,
		RowsPerStrip = 278,
		BytesPerStrip = 279,
		X_Resolution = 282,
		Y_Resolution = 283,
		PlanarConfiguration = 284,
		ResolutionUnit = 296,
		Software = 305,
		DateTime = 306,
		PredictorForCompression = 317,
		ColorMap = 320,
		SampleFormat = 339,
		MetamorphPrivateData = 33628,
		MetamorphStackDecleration = 33629,
		MetamorphWavelengths = 33630,
		MetamorphGainOrBackground = 33631
	}
}
