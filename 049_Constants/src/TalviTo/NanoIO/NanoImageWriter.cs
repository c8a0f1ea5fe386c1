/*
 * Writes a list of 16-bit images into a little-endian TIFF file, or into an STK file where all
 * pages share one directory with an extra MetaMorph stack entry. Callers set the path, type, write
 * mode and page list, then call Write, which validates the pages and writes the header. For each
 * page, Write appends the pixels in strips, then writes a directory after every TIF page or after
 * the last STK page. m_CurrentOffset mirrors the stream position, m_NextWritableOffset marks where
 * out-of-line entry values go, and m_ByteOffsetToPreviousIFDPointer holds the pointer slot patched
 * to link each new directory.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using TalviTo.NanoIO.Constants;
using TalviTo.NanoCore;
using TalviTo.Utilities;
using ImageBitFormat = TalviTo.NanoIO.Constants.NanoImageBitFormat;
using ImageFileType = TalviTo.NanoIO.Constants.NanoImageFileType;
using ImageFileWriteMode = TalviTo.NanoIO.Constants.NanoImageFileWriteMode;
using ParameterTag = TalviTo.NanoIO.Constants.ScanInputTags;
using TiffDE_Type = TalviTo.NanoIO.Constants.TiffDE_Type;

namespace TalviTo.NanoIO {
    public class NanoImageWriter : IDisposable {
        /// <summary>
        /// Must hold NanoImage items and be set through SetPageBuffer before Write; a null list is
        /// read outside Write's try block, so it throws instead of setting m_Error.
        /// </summary>
        private ArrayList m_BufferedPages;
        /// <summary>
        /// Receives six zero uints per written page; for STK files the whole list becomes one
        /// RATIONAL entry whose count is its length divided by six.
        /// </summary>
        private ArrayList m_MetaMorphParameters;
        /// <summary>
        /// These strip lists get boxed uint values from WritePageData and are emptied after
        /// WritePageIFD writes them. In STK mode only the last page gets a directory, so by then
        /// they hold the strips of every page.
        /// </summary>
        private ArrayList m_StripByteCounts;
        private ArrayList m_StripOffsets;
        private BinaryWriter m_BinaryWriter;
        private FileStream m_FileStream;
        private ImageFileType m_FileType;
        private ImageFileWriteMode m_WriteMode;
        private string m_Error;
        private string m_FilePath;
        /// <summary>
        /// Substituted for null or empty strings so every ASCII entry has at least one character.
        /// </summary>
        private string m_NullStr;
        private uint m_ByteOffsetToFirstIFD;
        /// <summary>
        /// File position of the 4-byte next-directory pointer to patch: 4 before the first
        /// directory, where the header holds the m_ByteOffsetToFirstIFD placeholder, then the slot
        /// ending the previous directory's entries.
        /// </summary>
        private uint m_ByteOffsetToPreviousIFDPointer;
        private uint m_BytesPerPage;
        private uint m_BytesPerSample;
        private uint m_CurrentOffset;
        /// <summary>
        /// First free byte after the current directory's entry table and next pointer; values too
        /// large for an entry's 4-byte field are written here, and the offset advances past them.
        /// </summary>
        private uint m_NextWritableOffset;
        /// <summary>
        /// WritePageIFD writes a literal 3 for the RowsPerStrip tag, so that tag matches the strips
        /// only while this stays 3.
        /// </summary>
        private uint m_RowsPerStrip;

        public NanoImageWriter() {
            m_BufferedPages = null;
            m_MetaMorphParameters = null;
            m_StripByteCounts = null;
            m_StripOffsets = null;
            m_BinaryWriter = null;
            m_FileStream = null;
            m_FileType = ImageFileType.STK;
            m_WriteMode = ImageFileWriteMode.WriteNewOnly;
            m_Error = "";
            m_FilePath = null;
            m_NullStr = "NULL";
            m_ByteOffsetToFirstIFD = 0x4;
            m_ByteOffsetToPreviousIFDPointer = 0x4;
            m_BytesPerPage = 0;
            m_BytesPerSample = 0x2;
            m_CurrentOffset = 0;
            m_NextWritableOffset = 0;
            m_RowsPerStrip = 0x3;
            return;
        }

        /// <summary>
        /// The writer is closed before the stream it wraps; Write has normally closed both already,
        /// and repeated Close or Dispose calls on these .NET types do nothing.
        /// </summary>
        private void ReleaseResources() {
            var metaMorphParameters = m_MetaMorphParameters;
            if (metaMorphParameters != null) {
                var disposableParameters = (metaMorphParameters as IDisposable);
                if (disposableParameters != null) {
                    disposableParameters.Dispose();
                }
            }
            var stripByteCounts = m_StripByteCounts;
            if (stripByteCounts != null) {
                var disposableByteCounts = stripByteCounts as IDisposable;
                if (disposableByteCounts != null) {
                    disposableByteCounts.Dispose();
                }
            }
            var stripOffsets = m_StripOffsets;
            if (stripOffsets != null) {
                var disposableOffsets = stripOffsets as IDisposable;
                if (disposableOffsets != null) {
                    disposableOffsets.Dispose();
                }
            }
            var binaryWriter = m_BinaryWriter;
            if (binaryWriter != null) {
                binaryWriter.Close();
                IDisposable disposableWriter = m_BinaryWriter;
                if (disposableWriter != null) {
                    disposableWriter.Dispose();
                }
            }
            var fileStream = m_FileStream;
            if (fileStream != null) {
                fileStream.Close();
                IDisposable disposableStream = m_FileStream;
                if (disposableStream != null) {
                    disposableStream.Dispose();
                }
            }
            return;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing != false) {
                ReleaseResources();
            }
            return;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
            return;
        }

        public string GetError() {
            return m_Error;
        }

        public void SetFilename(string fullfilename) {
            m_FilePath = fullfilename;
            return;
        }

        public void SetFileType(ImageFileType fileType) {
            m_FileType = fileType;
            return;
        }

        public void SetPageBuffer(ArrayList pageBuffer) {
            m_BufferedPages = pageBuffer;
            return;
        }

        public void SetWriteMode(ImageFileWriteMode writeMode) {
            m_WriteMode = writeMode;
            return;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Write() {
            bool result = AssertValidPageProperties();
            if (!result) {
                return false;
            }
            // An existing file is refused only in WriteNewOnly mode; in any other mode
            // FileMode.Create below truncates it.
            if (File.Exists(m_FilePath) && (m_WriteMode == ImageFileWriteMode.WriteNewOnly)) {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Current WriteMode forbids overwriting files");
                return false;
            }
            try {
                var fileStream = new FileStream(m_FilePath, FileMode.Create);
                m_FileStream = fileStream;
                m_BinaryWriter = new BinaryWriter(fileStream);
                result = WriteTiffIFH();
                m_StripOffsets = new ArrayList();
                m_StripByteCounts = new ArrayList();
                // Reset so the first directory's offset is patched into the header's pointer field
                // at byte 4, even if this writer was used before.
                m_ByteOffsetToPreviousIFDPointer = 0x4;
                m_MetaMorphParameters = new ArrayList();
                for (int pageIndex = 0; pageIndex < m_BufferedPages.Count; pageIndex++) {
                    var page = (NanoImage)m_BufferedPages[pageIndex];
                    result = WritePageData(page);
                    if (!result) {
                        m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), m_Error);
                        break;
                    }
                    // TIF gets a directory after every page; STK gets one after the last page
                    // only. For three STK pages, that directory lists all three pages' strips and
                    // writes 18 MetaMorph values as a RATIONAL count of 3.
                    if ((m_FileType == ImageFileType.TIF) || (pageIndex == m_BufferedPages.Count - 1)) {
                        result = WritePageIFD(page);
                        if (!result) {
                            m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), m_Error);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
                result = false;
            }
            var binaryWriter = m_BinaryWriter;
            if (binaryWriter != null) {
                binaryWriter.Close();
            }
            var fileStream2 = m_FileStream;
            if (fileStream2 != null) {
                fileStream2.Close();
            }
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool AssertValidPageProperties() {
            // An empty list is rejected; items that are not NanoImage fail the cast and are
            // reported through m_Error rather than thrown.
            int pageCount = m_BufferedPages.Count;
            if (pageCount == 0) {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "No pages to write");
                return false;
            }
            for (int pageIndex = 0; pageIndex < pageCount; pageIndex++) {
                NanoImage page = null;
                try {
                    page = (NanoImage)m_BufferedPages[pageIndex];
                }
                catch (Exception ex) {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
                    return false;
                }
                if ((page.Height < 0) || (page.Width < 0)) {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Negative image dimension");
                    return false;
                }
                // Only 16-bit unsigned pages pass, matching the two bytes per sample that
                // WritePageData assumes and the BitsPerSample value of 16.
                if (page.BitFormat != ImageBitFormat._16U) {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Unsupported bit format");
                    return false;
                }
            }
            return true;
        }

        private string AssertValidString(string str) {
            if (string.IsNullOrEmpty(str) == false) {
                return str;
            }
            return m_NullStr;
        }

        private uint CalcBytesPerPage(NanoImage page) {
            // Two bytes per pixel via the shift, e.g. 512 by 512 gives 524288.
            return (uint)((page.Height * page.Width) << 1);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe private bool WritePageData(NanoImage page) {
            ushort* pixel = (ushort*)page.ImageDataPtr;
            // A strip covers m_RowsPerStrip rows. With width 100 and height 7, strips are 600
            // bytes, the page is 1400 bytes, and the loop below writes strips of 600, 600 and 200
            // bytes.
            uint bytesPerStrip = (uint)page.Width * m_BytesPerSample * m_RowsPerStrip;
            uint bytesPerPage = (uint)((page.Height * page.Width) << 1);
            int bytesRemaining = (int)bytesPerPage;
            // Both sizes are used as int below, so anything at or past int.MaxValue is rejected
            // before any strip is recorded.
            if (bytesPerStrip >= 0x7fffffff) {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Strips too big");
                return false;
            }
            if (bytesPerPage >= 0x7fffffff) {
                m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Page too big");
                return false;
            }
            if ((int)bytesPerPage > 0) {
                do {
                    // The last strip takes only the bytes left; each strip's start offset is
                    // recorded before its pixels are written, so it points at the strip's first
                    // sample.
                    uint stripByteCount = (bytesRemaining >= (int)bytesPerStrip) ? bytesPerStrip : (uint)bytesRemaining;
                    m_StripOffsets.Add(m_CurrentOffset);
                    m_StripByteCounts.Add(stripByteCount);
                    int sampleCount = (int)(stripByteCount / m_BytesPerSample);
                    while (sampleCount != 0) {
                        sampleCount = sampleCount - 1;
                        m_BinaryWriter.Write(*pixel);
                        pixel++;
                    }
                    m_CurrentOffset = m_CurrentOffset + stripByteCount;
                    bytesRemaining = bytesRemaining - (int)stripByteCount;
                } while (bytesRemaining > 0);
            }
            // Six zero words per page form that page's share of the STK stack entry; WritePageIFD
            // divides the list length by six to get the entry count.
            for (int parameterIndex = 0; parameterIndex < 6; parameterIndex++) {
                m_MetaMorphParameters.Add(0u);
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool WritePageIFD(NanoImage page) {
            NanoParameter parameter = null;
            // Links this directory in by patching the previous pointer slot with the current
            // position, then returns to that position to start the directory.
            m_BinaryWriter.Seek((int)m_ByteOffsetToPreviousIFDPointer, SeekOrigin.Begin);
            m_BinaryWriter.Write(m_CurrentOffset);
            m_BinaryWriter.Seek((int)m_CurrentOffset, SeekOrigin.Begin);
            // Ten fixed entries, plus one for STK, plus one per NanoParameter. The total must
            // equal the WriteTiffDE calls below, because m_NextWritableOffset is derived from it.
            ushort entryCount = 0xa;
            if (m_FileType == ImageFileType.STK) {
                entryCount = 0xb;
            }
            ArrayList parameters = page.MetaData.NanoParameters;
            if (parameters == null) {
                parameters = new ArrayList();
            }
            entryCount = (ushort)((uint)parameters.Count + entryCount);
            m_BinaryWriter.Write(entryCount);
            uint entriesOffset = m_CurrentOffset + 0x2;
            m_CurrentOffset = entriesOffset;
            // Entries are 12 bytes each, followed by a 4-byte next pointer: a directory at 1400
            // with 12 entries has entries from 1402 and its data area from 1402+144+4 = 1550.
            m_NextWritableOffset = entriesOffset + entryCount * 0xcu + 0x4;
            WriteTiffDE((uint)TiffDE_Tag.NewSubFileType, TiffDE_Type.LONG, 1, 0u);
            uint width = (uint)page.Width;
            WriteTiffDE((uint)TiffDE_Tag.ImageWidth, TiffDE_Type.LONG, 1, width);
            uint height = (uint)page.Height;
            WriteTiffDE((uint)TiffDE_Tag.ImageHeight, TiffDE_Type.LONG, 1, height);
            WriteTiffDE((uint)TiffDE_Tag.BitsPerSample, TiffDE_Type.SHORT, 1, 0x10u);
            ArrayList stripOffsets = m_StripOffsets;
            WriteTiffDE((uint)TiffDE_Tag.StripOffsets, TiffDE_Type.LONG, stripOffsets.Count, stripOffsets);
            // Cleared once written so the next TIF page's directory lists only its own strips.
            m_StripOffsets.Clear();
            WriteTiffDE((uint)TiffDE_Tag.RowsPerStrip, TiffDE_Type.LONG, 1, 3u);
            ArrayList stripByteCounts = m_StripByteCounts;
            WriteTiffDE((uint)TiffDE_Tag.BytesPerStrip, TiffDE_Type.LONG, stripByteCounts.Count, stripByteCounts);
            m_StripByteCounts.Clear();
            string software = AssertValidString(page.MetaData.Software);
            WriteTiffDE((uint)TiffDE_Tag.Software, TiffDE_Type.ASCII, software.Length, software);
            string dateTime = AssertValidString(page.MetaData.DateTime);
            WriteTiffDE((uint)TiffDE_Tag.DateTime, TiffDE_Type.ASCII, dateTime.Length, dateTime);
            WriteTiffDE((uint)TiffDE_Tag.PredictorForCompression, TiffDE_Type.SHORT, 1, 1u);
            if (m_FileType == ImageFileType.STK) {
                ArrayList metaMorphParameters = m_MetaMorphParameters;
                WriteTiffDE((uint)TiffDE_Tag.MetamorphStackDecleration, TiffDE_Type.RATIONAL, metaMorphParameters.Count / 6, metaMorphParameters);
            }
            Type tagType = typeof(ParameterTag);
            for (int parameterIndex = 0; parameterIndex < parameters.Count; parameterIndex++) {
                try {
                    parameter = (NanoParameter)parameters[parameterIndex];
                }
                catch (Exception ex) {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
                    return false;
                }
                ParameterTag tag;
                try {
                    // Parameter tags are matched by enum name; an unknown name aborts the write
                    // with the tag and value appended to the message.
                    tag = (ParameterTag)Enum.Parse(tagType, parameter.Tag);
                }
                catch (Exception ex) {
                    m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
                    m_Error = string.Concat(m_Error, string.Format(", {0} = {1}", parameter.Tag, parameter.Value));
                    return false;
                }
                string value = AssertValidString(parameter.Value);
                WriteTiffDE((uint)tag, TiffDE_Type.ASCII, value.Length, value);
            }
            // After the last entry, m_CurrentOffset sits on the next-directory pointer. It is
            // remembered for the next page and set to zero, which ends the chain unless another
            // directory patches it.
            m_ByteOffsetToPreviousIFDPointer = m_CurrentOffset;
            m_BinaryWriter.Write(0u);
            uint nextOffset = m_NextWritableOffset;
            m_CurrentOffset = nextOffset;
            m_BinaryWriter.Seek((int)nextOffset, SeekOrigin.Begin);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool WriteTiffDE(uint tag, TiffDE_Type type, int count, object value) {
            m_BinaryWriter.Write((ushort)tag);
            m_BinaryWriter.Write((ushort)type);
            if (type == TiffDE_Type.ASCII) {
                // ASCII counts include the terminating zero that WriteStringToFile adds, so "NULL"
                // has count 5.
                count = (count + 0x1);
            }
            m_BinaryWriter.Write((uint)count);
            // Byte size of the value: one per item for ASCII, two per SHORT, four per LONG. For
            // RATIONAL with a list it is four per list item, so two STK pages' 12 words give 48
            // bytes.
            int byteCount = count;
            switch (type) {
                case TiffDE_Type.SHORT: {
                    byteCount = (count << 1);
                    break;
                }
                case TiffDE_Type.LONG: {
                    byteCount = (count << 2);
                    break;
                }
                case TiffDE_Type.RATIONAL: {
                    byteCount = (value is ArrayList) ? (((ArrayList)value).Count << 2) : (count << 3);
                    break;
                }
            }
            // A single value fitting four bytes is stored inline, taking the first element when
            // given a list, as with a one-strip StripOffsets list.
            if ((count == 1) && (byteCount <= 4)) {
                m_BinaryWriter.Write((value is ArrayList) ? (uint)((ArrayList)value)[0] : (uint)value);
            }
            else {
                // Larger values get the data-area offset in the entry and are written there.
                // Values of four bytes or fewer with a count above one, such as the three bytes of
                // "ab", go into the field itself.
                if (byteCount > 4) {
                    m_BinaryWriter.Write(m_NextWritableOffset);
                    m_BinaryWriter.Seek((int)m_NextWritableOffset, SeekOrigin.Begin);
                    m_NextWritableOffset = (m_NextWritableOffset + (uint)byteCount);
                }
                if (type == TiffDE_Type.ASCII) {
                    WriteStringToFile((string)value);
                }
                else {
                    WriteArrayListToFile((ArrayList)value, type);
                }
            }
            // Seeking to the next 12-byte slot realigns the stream whether the value went out of
            // line or filled less than the four-byte field.
            uint nextEntryOffset = (m_CurrentOffset + 0xc);
            m_CurrentOffset = nextEntryOffset;
            m_BinaryWriter.Seek((int)nextEntryOffset, SeekOrigin.Begin);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool WriteArrayListToFile(ArrayList list, TiffDE_Type type) {
            switch (type) {
                case TiffDE_Type.BYTE: {
                    for (int index = 0; index < list.Count; index++) {
                        m_BinaryWriter.Write((byte)list[index]);
                    }
                    break;
                }
                case TiffDE_Type.ASCII: {
                    break;
                }
                case TiffDE_Type.SHORT: {
                    for (int index = 0; index < list.Count; index++) {
                        m_BinaryWriter.Write((ushort)list[index]);
                    }
                    break;
                }
                default: {
                    for (int index = 0; index < list.Count; index++) {
                        m_BinaryWriter.Write((uint)list[index]);
                    }
                    break;
                }
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool WriteStringToFile(string str) {
            for (int index = 0; index < str.Length; index++) {
                m_BinaryWriter.Write((byte)str[index]);
            }
            m_BinaryWriter.Write((byte)0);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool WriteTiffIFH() {
            m_CurrentOffset = 0;
            m_BinaryWriter.Write((ushort)0x4949);
            m_CurrentOffset = (m_CurrentOffset + 0x2);
            m_BinaryWriter.Write((ushort)0x2a);
            m_CurrentOffset = (m_CurrentOffset + 0x2);
            m_BinaryWriter.Write(m_ByteOffsetToFirstIFD);
            m_CurrentOffset = (m_CurrentOffset + 0x4);
            return true;
        }
    }
}
