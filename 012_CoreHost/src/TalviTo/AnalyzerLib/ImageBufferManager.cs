using System;
using System.Collections.Generic;
using FlyCapture2Managed;
using log4net;

namespace TalviTo.AnalyzerLib
{
    internal class ImageBufferManager : IDisposable
    {
        /// <summary>
        /// Manage image buffers for capture and processing. To allow processing threads (pannel, presence, etc.), create
        /// a queue of image buffers and round-robin access them.
        /// </summary>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        /// <param name="pixelFormat"></param>
        public ImageBufferManager(int imageWidth, int imageHeight, PixelFormat pixelFormat)
        {
            ImageHeight = imageHeight;
            ImageWidth = imageWidth;

            // The queue size comes from application settings and must be at least 1, or
            // GetImageBuffer indexes an empty list and throws.
            NumImageBuffers = TalviTo.AnalyzerLib.Properties.Settings.Default.CameraImageBufferQueueSize;
            _imageBufferList = new List<ManagedImage>(NumImageBuffers);

            for (int i = 0; i < NumImageBuffers; i++)
            {
                // Set Image Height,Width explictly to prevent a strange out of memory exception when copying the image pixel buffer later.
                _imageBufferList.Add(new ManagedImage((uint)ImageHeight, (uint)ImageWidth, pixelFormat));
            }
        }

        int NumImageBuffers { get; set; }
        private readonly List<ManagedImage> _imageBufferList;
        private int _currentBufferIndex;
        public int ImageWidth { get; private set; }
        public int ImageHeight { get; private set; }

        /// <summary>
        /// Return next available image buffer. On eof list, go to beginning.
        /// </summary>
        /// <returns></returns>
        public ManagedImage GetImageBuffer()
        {
            // The index is incremented before use, so the first call returns buffer 1; with a
            // queue of 3 the order is 1, 2, 0, 1. A buffer is handed out again after
            // NumImageBuffers calls, so each consumer must be done with it by then.
            _currentBufferIndex = (++_currentBufferIndex >= NumImageBuffers) ? 0 : _currentBufferIndex;

            return _imageBufferList[_currentBufferIndex];
        }

        #region IDisposable Members

        public void Dispose()
        {
            foreach (ManagedImage buffer in _imageBufferList)
            {
                buffer.Dispose();
            }
        }

        #endregion
    }
}
