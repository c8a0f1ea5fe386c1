/*
 * Wraps a native CvMat pointer, created through cvCreateMat or cvCreateMatHeader, in a SafeHandle,
 * and reads the matrix's data pointer, height and width straight from fixed byte offsets in the
 * native header.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Security;

namespace TalviTo.NanoCore {
    public partial class SafeCvMat : SafeHandle {
        /// <summary>
        /// True only for instances from CreateNewHeader, whose pixel memory is the caller's buffer
        /// rather than one allocated by cvCreateMat.
        /// </summary>
        private bool m_HeaderOnly;

        /// <summary>
        /// Private, so only the two factories create instances; the zero starting handle counts as
        /// invalid until SetHandle runs.
        /// </summary>
        private SafeCvMat()
            : base(System.IntPtr.Zero, true) {
            m_HeaderOnly = false;
        }

        public override bool IsInvalid {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.handle == System.IntPtr.Zero; }
        }

        unsafe public void* ToPointer() {
            return handle.ToPointer();
        }

        public unsafe void* data {
            get {
                // Reads the 32-bit value at offset 12 and widens it to a pointer.
                return (void*)*(int*)((byte*)handle.ToPointer() + 12);
            }
        }

        public unsafe int height {
            get {
                return *(int*)((byte*)handle.ToPointer() + 16);
            }
        }

        public unsafe int width {
            get {
                return *(int*)((byte*)handle.ToPointer() + 20);
            }
        }

        unsafe public static SafeCvMat CreateNew(int rows, int cols, int dataType) {
            SafeCvMat matrix = null;
            global::CvMat* nativeMatrix = global::Module1.cvCreateMat(rows, cols, dataType);
            if (nativeMatrix != null) {
                matrix = new SafeCvMat();
                var matrixHandle = new System.IntPtr(nativeMatrix);
                matrix.SetHandle(matrixHandle);
            }
            // Runs whether or not the native call returned a matrix, so a null result passes
            // through it before null is returned.
            NanoCxCore.ThrowOnError();
            return matrix;
        }

        public unsafe static SafeCvMat CreateNewHeader(int rows, int cols, int dataType, void* data) {
            SafeCvMat matrix = null;
            global::CvMat* nativeMatrix = global::Module1.cvCreateMatHeader(rows, cols, dataType);
            if (nativeMatrix != null) {
                matrix = new SafeCvMat();
                matrix.m_HeaderOnly = true;
                var matrixHandle = new System.IntPtr(nativeMatrix);
                // After the handle is set, the caller's pointer is stored as a 32-bit value at
                // offset 12, the same slot the data property reads.
                matrix.SetHandle(matrixHandle);
                *(int*)((byte*)nativeMatrix + 12) = (int)data;
            }
            NanoCxCore.ThrowOnError();
            return matrix;
        }
    }
}
