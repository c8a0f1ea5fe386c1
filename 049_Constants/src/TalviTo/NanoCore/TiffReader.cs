using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TalviTo.NanoCore
{
    /// <summary>
    /// The native TIFF reader NanoImageFile drives through pointers (in the mixed-mode NanoCore it was C++).
    /// The file is read whole and its IFD chain walked; the managed parts are held through GCHandles.
    /// The error text sits at offset 4, where NanoImageFile reads it.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 48)]
    public unsafe struct TiffReader
    {
        /// <summary>
        /// Fields sit at explicit offsets and are read through pointers, so moving one changes what
        /// readers of this layout see.
        /// </summary>
        [FieldOffset(0)] private int m_IsOpen;
        [FieldOffset(4)] private IntPtr m_ErrorText;
        [FieldOffset(16)] private IntPtr m_File;
        [FieldOffset(24)] private IntPtr m_Offsets;

        /// <summary>
        /// The struct is zeroed first, so on failure only m_ErrorText is set and Destroy frees just
        /// that. Any exception is caught and its message is kept as ANSI text in unmanaged memory.
        /// The struct is returned in every case, and IsOpen tells success from failure.
        /// </summary>
        public static TiffReader* Construct(TiffReader* self, sbyte* path)
        {
            *self = new TiffReader();
            try
            {
                byte[] bytes = File.ReadAllBytes(new string(path));
                if (bytes.Length < 8 || !((bytes[0] == 0x49 && bytes[1] == 0x49) || (bytes[0] == 0x4d && bytes[1] == 0x4d)) || ReadU16(bytes, 2) != 42)
                    throw new InvalidDataException("Not a TIFF file");
                List<uint> offsets = new List<uint>();
                // Walks the IFD chain starting at the offset stored in byte 4. The walk stops at a
                // zero link, at an offset whose entry count would run past the end, or at an
                // offset already seen, which ends a loop in the chain.
                for (uint ifd = ReadU32(bytes, 4); ifd != 0 && ifd + 2 <= bytes.Length && !offsets.Contains(ifd); )
                {
                    offsets.Add(ifd);
                    // The next link follows the entries, at offset + 2 + 12 × count. Example: an
                    // IFD at 8 with 10 entries has its link at 130. Reading a link past the end
                    // throws, and that is reported as the error.
                    ifd = ReadU32(bytes, (int)(ifd + 2 + 12 * ReadU16(bytes, (int)ifd)));
                }
                // The GCHandles keep the array and the list alive while only pointers refer to
                // them. Destroy frees them.
                self->m_File = GCHandle.ToIntPtr(GCHandle.Alloc(bytes));
                self->m_Offsets = GCHandle.ToIntPtr(GCHandle.Alloc(offsets));
                self->m_IsOpen = 1;
            }
            catch (Exception ex)
            {
                self->m_ErrorText = Marshal.StringToHGlobalAnsi(ex.Message);
            }
            return self;
        }

        public static bool IsOpen(TiffReader* self)
        {
            return self != null && self->m_IsOpen != 0;
        }

        public static int GetImageCount(TiffReader* self)
        {
            return IsOpen(self) ? Offsets(self).Count : 0;
        }

        public static TiffImage* GetTiffImage(TiffReader* self, int index)
        {
            if (!IsOpen(self) || index < 0 || index >= Offsets(self).Count)
                return null;
            byte[] bytes = Bytes(self);
            int ifd = (int)Offsets(self)[index];
            Dictionary<int, object> tags = new Dictionary<int, object>();
            int count = ReadU16(bytes, ifd);
            for (int e = 0; e < count; e++)
            {
                int entry = ifd + 2 + 12 * e;
                int tag = ReadU16(bytes, entry);
                int type = ReadU16(bytes, entry + 2);
                int n = (int)ReadU32(bytes, entry + 4);
                // Element size by TIFF type: 3 (SHORT) is 2 bytes, 4 (LONG) is 4, 5 (RATIONAL) is
                // 8, and every other type is 1.
                int size = type == 3 ? 2 : (type == 4 ? 4 : (type == 5 ? 8 : 1));
                // Values that total 4 bytes or fewer sit in the entry itself; larger ones are at
                // the offset stored there.
                int at = n * size > 4 ? (int)ReadU32(bytes, entry + 8) : entry + 8;
                if (type == 2)
                {
                    tags[tag] = Encoding.ASCII.GetString(bytes, at, n).TrimEnd('\0');
                    continue;
                }
                // A RATIONAL gives two uints per value, numerator then denominator. If a tag
                // repeats within the IFD, the last one wins.
                uint[] values = new uint[type == 5 ? 2 * n : n];
                for (int v = 0; v < values.Length; v++)
                    values[v] = type == 3 ? ReadU16(bytes, at + 2 * v) : (type == 4 || type == 5 ? ReadU32(bytes, at + 4 * v) : bytes[at + v]);
                tags[tag] = values;
            }
            // The caller owns this image and frees it with TiffImage.Delete. data is left at 0 and
            // must be set before ReadImageData, which refuses a zero buffer.
            TiffImage* image = (TiffImage*)NativeHeap.New((uint)sizeof(TiffImage));
            *image = new TiffImage();
            // Tags 256 and 257 must be present; a missing one throws KeyNotFoundException to the
            // caller. Only the first value of tag 258 is used, and 1 is used when it is absent.
            image->width = (int)((uint[])tags[256])[0];
            image->height = (int)((uint[])tags[257])[0];
            image->bitsPerSample = tags.ContainsKey(258) ? (int)((uint[])tags[258])[0] : 1;
            image->tags = GCHandle.ToIntPtr(GCHandle.Alloc(tags));
            return image;
        }

        public static bool ReadImageData(TiffReader* self, TiffImage* image)
        {
            if (!IsOpen(self) || image == null || image->data == 0)
                return false;
            byte[] bytes = Bytes(self);
            uint[] offsets = (uint[])image->Tags[273];
            uint[] counts = (uint[])image->Tags[279];
            byte* dst = (byte*)new IntPtr(image->data).ToPointer();
            // Expected bytes are width × height × bytes per sample; samples per pixel is not read.
            // Example: 512 × 512 at 16 bits gives 524288. Below 8 bits this comes to 0, so nothing
            // is copied and the result is true.
            int total = image->width * image->height * (image->bitsPerSample / 8);
            // Strips (offsets in tag 273, byte counts in tag 279) are copied in order until the
            // total is reached, and the last strip is cut short if needed. Getting fewer bytes
            // than expected returns false.
            for (int s = 0; s < offsets.Length && total > 0; s++)
            {
                int n = Math.Min((int)counts[s], total);
                Marshal.Copy(bytes, (int)offsets[s], new IntPtr(dst), n);
                dst += n;
                total -= n;
            }
            return total == 0;
        }

        /// <summary>
        /// Frees each handle that was set, then zeroes the struct so that a second Destroy does
        /// nothing.
        /// </summary>
        public static void Destroy(TiffReader* self)
        {
            if (self->m_File != IntPtr.Zero) GCHandle.FromIntPtr(self->m_File).Free();
            if (self->m_Offsets != IntPtr.Zero) GCHandle.FromIntPtr(self->m_Offsets).Free();
            if (self->m_ErrorText != IntPtr.Zero) Marshal.FreeHGlobal(self->m_ErrorText);
            *self = new TiffReader();
        }

        private static byte[] Bytes(TiffReader* self)
        {
            return (byte[])GCHandle.FromIntPtr(self->m_File).Target;
        }

        private static List<uint> Offsets(TiffReader* self)
        {
            return (List<uint>)GCHandle.FromIntPtr(self->m_Offsets).Target;
        }

        private static ushort ReadU16(byte[] b, int at)
        {
            // The byte order comes from the file's first byte: 0x49 reads as little-endian,
            // anything else as big-endian.
            return b[0] == 0x49 ? (ushort)(b[at] | b[at + 1] << 8) : (ushort)(b[at] << 8 | b[at + 1]);
        }

        private static uint ReadU32(byte[] b, int at)
        {
            return b[0] == 0x49 ? (uint)(ReadU16(b, at) | ReadU16(b, at + 2) << 16) : (uint)(ReadU16(b, at) << 16 | ReadU16(b, at + 2));
        }
    }

    /// <summary>One page of a TIFF file: its size, the pixel buffer it is read into, and its tags.</summary>
    public unsafe struct TiffImage
    {
        public int width;
        public int height;
        public int bitsPerSample;
        public int data;
        public IntPtr tags;

        public Dictionary<int, object> Tags
        {
            get { return (Dictionary<int, object>)GCHandle.FromIntPtr(tags).Target; }
        }

        /// <summary>
        /// A null image is ignored. The tags handle is freed before the memory that holds it.
        /// </summary>
        public static void Delete(TiffImage* image, uint flags)
        {
            if (image == null) return;
            if (image->tags != IntPtr.Zero) GCHandle.FromIntPtr(image->tags).Free();
            NativeHeap.Delete(image);
        }
    }

    /// <summary>The native heap (operator new / delete).</summary>
    public unsafe static class NativeHeap
    {
        /// <summary>
        /// Comes from AllocHGlobal and must be returned through Delete.
        /// </summary>
        public static void* New(uint size)
        {
            return Marshal.AllocHGlobal((int)size).ToPointer();
        }

        public static void Delete(void* memory)
        {
            if (memory != null) Marshal.FreeHGlobal(new IntPtr(memory));
        }
    }
}
