/*
 * Gives a readable stream over a document stored either as a file on disk or as a database record.
 * A path-based instance checks at construction that the file exists. An id-based instance copies
 * the whole record into memory when opened. Callers call OpenStream, then DisposeStream, which
 * disposes whichever stream OpenStream last created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TalviTo.Gen3.Core
{
    public class ArchiveFile
    {
        private Stream _stream;
        /// <summary>
        /// Zero means no database id; OpenStream only reads the database when no path is set.
        /// </summary>
        private int _docId;

        private string _fileName = string.Empty;
        public string FileName
        {
          get { return _fileName; }
        }

        private string _filePath = string.Empty;
        public string FilePath
        {
          get { return _filePath; }
        }

        public ArchiveFile(string FilePath)
        {
          _filePath = FilePath;
          _fileName = Path.GetFileName(_filePath);

          if (!File.Exists(_filePath))
          {
            throw new FileNotFoundException("File not found", _filePath);
          }
        }

        /// <summary>
        /// The path constructor runs first, so the file-existence check happens before the display
        /// name replaces the one taken from the path.
        /// </summary>
        public ArchiveFile(string FileName, string FilePath)
          : this(FilePath)
        {
          _fileName = FileName;
        }

        public ArchiveFile(string FileName, int DocID)
        {
          _docId = DocID;
          _fileName = FileName;
        }

        public Stream OpenStream()
        {
          if (string.IsNullOrEmpty(_filePath) && _docId == 0)
          {
            throw new InvalidOperationException("FilePath or DocID must be provided prior to opening a stream.");
          }

          if (!string.IsNullOrEmpty(_filePath))
          {
            // FileShare.ReadWrite lets the open succeed while other handles are reading or writing
            // the same file.
            _stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
          }
          else
          {
            // Read the stream from the database.
            using (Stream s = TalviTo.Gen3.Instrument.ServiceControl.DBProvider.OpenDocument(_docId))
            {
              // The record is copied into memory and rewound to zero, so the returned stream stays
              // readable after the database stream is disposed.
              MemoryStream ms = new MemoryStream();

              s.CopyTo(ms);

              ms.Position = 0;

              _stream = ms;
            }
          }

          return _stream;
        }

        public void DisposeStream()
        {
          if (_stream != null)
          {
            _stream.Dispose();
          }
        }

        public void Delete()
        {
          // Id-based instances have no path, so Delete leaves the database record alone.
          if (!string.IsNullOrEmpty(_filePath))
          {
            File.Delete(_filePath);
          }
        }
    }
}
