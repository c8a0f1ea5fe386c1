/*
 * Wraps a small set of native OpenCV calls (scale conversion, DFT, matrix inversion, image saving,
 * zeroing) and turns OpenCV's global error status into .NET exceptions and a comma-separated error
 * log. Each wrapper makes its native call through Module1 and then calls ThrowOnError, which reads
 * the status, looks up its text, resets the status to zero and throws. ErrorHandler has the shape
 * of a native error callback and appends one line per error to a log file. The log folder and name
 * are shared static state guarded by s_LockLog and changed through SetErrorLogFolder and
 * SetErrorLogName. IsConfigured reports s_Configured, which starts as false.
 */
using System;
using TalviTo.IO.Constants;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace TalviTo.NanoCore
{
    /// <summary>
    /// Provides access to a subset of the OpenCV C-style API.
    /// </summary>
    public partial class NanoCxCore
    {
        public static bool IsConfigured
        {
            get { return s_Configured; }
        }

        private static bool s_Configured = false;

        /// <summary>
        /// Sets the error log folder.
        /// </summary>
        /// <param name="folder">Path to folder where error log is to be saved.</param>
        public static void SetErrorLogFolder(string folder)
        {
            // Taking s_LockLog keeps a folder change from landing while ErrorHandler is building
            // the log path under the same lock.
            Monitor.Enter(s_LockLog);
            s_ErrorLogFolder = folder;
            Monitor.Exit(s_LockLog);
        }


        /// <summary>
        /// Sets the error log file name.  If not specified, a default name is used when 
        /// writing the error log.
        /// </summary>
        /// <param name="name"></param>
        public static void SetErrorLogName(string name)
        {
            Monitor.Enter(s_LockLog);
            s_ErrorLogName = name;
            Monitor.Exit(s_LockLog);
        }

        /// <summary>
        /// Callback used internally by cxcore.dll to manage file and console errors.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="func_name"></param>
        /// <param name="err_msg"></param>
        /// <param name="file_name"></param>
        /// <param name="line"></param>
        /// <param name="userData"></param>
        /// <returns></returns>
        public unsafe static int ErrorHandler(int status,
                                              sbyte* func_name,
                                              sbyte* err_msg,
                                              sbyte* file_name,
                                              int line,
                                              void* userData)
        {
            string pathName = null;
            StreamWriter sw = null;
            string strErr = null;
            Exception ex = null;
            Exception exThrown = null;
            bool fileDidExist;
            bool throwException = false;

            // A null or empty folder turns logging off: nothing is written and 0 is returned at
            // once.
            if (String.IsNullOrEmpty(s_ErrorLogFolder))
            {
                return 0;
            }

            Monitor.Enter(s_LockLog);

            try
            {
                // The timestamp is taken when handling starts and is later written with the
                // current culture's default DateTime format.
                DateTime dateTime = DateTime.Now;
                // Path.Combine joins the folder and name with the platform separator, for example
                // "logs" and "err.log" give "logs\err.log" on Windows.
                pathName = Path.Combine(s_ErrorLogFolder, s_ErrorLogName);

                // create errLogDir if not existent

                if (!Directory.Exists(s_ErrorLogFolder))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(s_ErrorLogFolder);
                }

                // check if file exists before 'appending' to the file

                fileDidExist = File.Exists(pathName);

                // The existence check has to come before this line because opening in append mode
                // creates a missing file, and then the header would never be written.
                sw = new StreamWriter(pathName, true);
                try
                {
                    if (!fileDidExist)
                    {
                        // The header is written only for a new file, and its column order matches
                        // the writes below.
                        sw.WriteLine("DateTime, ErrMsg, ErrCode, Function, File, Line");
                    }

                    // The message falls back in steps: first the native message, then OpenCV's
                    // text for the status code, then the literal "Error".
                    strErr = GetStr(err_msg);
                    if (string.IsNullOrEmpty(strErr))
                    {
                        strErr = GetErrorStr(status);
                        if (string.IsNullOrEmpty(strErr))
                        {
                            strErr = "Error";
                        }
                    }

                    // Fields are joined with ", " and are not quoted, so a comma inside a message
                    // or path adds extra columns to that line.
                    sw.Write(dateTime.ToString());
                    sw.Write(", " + strErr);
                    sw.Write(", " + status);
                    sw.Write(", " + GetStr(func_name));
                    sw.Write(", " + GetStr(file_name));
                    sw.Write(", " + line);
                    sw.WriteLine();
                }
                catch (Exception e)
                {
                    // Catching here lets sw.Close still run after a failed write; the exception is
                    // kept in ex.
                    exThrown = e;
                    ex = exThrown;
                }

                sw.Close();
            }
            catch (Exception e)
            {
                exThrown = e;
                ex = exThrown;
            }
            finally
            {
                // The lock is released in finally, so a failing file operation cannot leave it
                // held.
                Monitor.Exit(s_LockLog);
            }

            // This throwException check is the same as testing against false
            if (throwException && ex != null)
            {
                throw ex;
            }

            // Every path that does not throw returns 0 to the native caller.
            return 0;
        }


        public unsafe static void SetErrorMode(int nMode)
        {
            Module1.cvSetErrMode(nMode);
        }

        public unsafe static void ClearErrStatus()
        {
            // Zero is OpenCV's no-error status; ThrowOnError resets it the same way.
            Module1.cvSetErrStatus(0);
        }

        public unsafe static int GetErrStatus()
        {
            return Module1.cvGetErrStatus();
        }

        public unsafe static void SetErrStatus(int status)
        {
            Module1.cvSetErrStatus(status);
        }

        public unsafe static string GetStr(sbyte* msg)
        {
            // PtrToStringAnsi copies a null-terminated ANSI string and returns null for a zero
            // pointer, which ErrorHandler's IsNullOrEmpty check handles.
            IntPtr ptr = new IntPtr(msg);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public unsafe static string GetErrorStr(int status)
        {
            IntPtr ptr;

            sbyte* msg = Module1.cvErrorStr(status);
            ptr = new IntPtr(msg);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public unsafe static void ThrowOnError()
        {
            // A status of 0 means the last native call succeeded, and the method returns without
            // doing anything.
            int status = Module1.cvGetErrStatus();

            if (status != 0)
            {
                string str;
                IntPtr ptr;
                sbyte* msgPtr;

                msgPtr = Module1.cvErrorStr(status);
                ptr = new IntPtr(msgPtr);
                str = Marshal.PtrToStringAnsi(ptr);

                // The status is cleared before throwing so the next wrapper's check does not
                // report the same error again.
                Module1.cvSetErrStatus(0);

                throw new Exception("OpenCV error: " + str);
            }
        }

        public unsafe static void ConvertScale(SafeCvMat src, SafeCvMat dst, float scale, float shift)
        {
            // OpenCV computes dst = src * scale + shift for each element, so scale 255 and shift 0
            // map a 0..1 range onto 0..255.
            Module1.cvConvertScale(src.ToPointer(), dst.ToPointer(), scale, shift);
            ThrowOnError();
        }

        public unsafe static void ConvertScale(SafeIplImage src, SafeIplImage dst, float scale, float shift)
        {
            Module1.cvConvertScale(src.ToPointer(), dst.ToPointer(), scale, shift);
            ThrowOnError();
        }


        public unsafe static void DFT(SafeIplImage src, SafeIplImage dst, int flags, int nonZeroRows)
        {
            Module1.cvDFT(src.ToPointer(), dst.ToPointer(), flags, nonZeroRows);
            ThrowOnError();
        }

        public unsafe static double Invert(SafeCvMat src, SafeCvMat dst, int flags)
        {
            // The inversion result is returned only if ThrowOnError finds no error status.
            double value = Module1.cvInvert(src.ToPointer(), dst.ToPointer(), flags);
            ThrowOnError();

            return value;
        }


        public unsafe static void SaveImage(string fullfilepath, SafeIplImage image)
        {
            // The null check runs before any unmanaged memory is allocated, so this throw leaves
            // nothing to free.
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            sbyte* pszFileName;
            IntPtr tmp;
            // The path is copied into an unmanaged ANSI buffer, which the finally block frees even
            // if cvSaveImage throws.
            tmp = Marshal.StringToHGlobalAnsi(fullfilepath);

            pszFileName = (sbyte*)tmp.ToPointer();

            try
            {
                Module1.cvSaveImage(pszFileName, image.ToPointer());
            }
            finally
            {
                IntPtr ptr = new IntPtr(pszFileName);
                Marshal.FreeHGlobal(ptr);
            }

            // The error check runs after the buffer has been freed, so throwing here does not skip
            // the cleanup.
            ThrowOnError();
        }

        public unsafe static void Zero(SafeIplImage image)
        {
            Module1.cvSetZero(image.ToPointer());
            ThrowOnError();
        }

        /// <summary>
        /// s_LockLog guards s_ErrorLogFolder and s_ErrorLogName for the setters and ErrorHandler.
        /// </summary>
        private static object s_LockLog = new object();
        private static string s_ErrorLogFolder = "C:\\TalviTo";
        private static string s_ErrorLogName = "NanoCxCore_Error.log";
    }
}
