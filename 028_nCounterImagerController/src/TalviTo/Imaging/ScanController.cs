using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.Imaging
{
    /// <summary>
    /// Loads a checkerboard from a file path and returns null when the read fails.
    /// </summary>
    public sealed class ScanController
    {
        #region Checkerboard Methods
        public NanoCheckerBoard ReadSPF(string FullPath)
        {
            NanoCheckerBoard board = null;
            NanoCheckerReader reader = new NanoCheckerReader();
            if(reader.Read(FullPath))
            {
                board = reader.Board;
            }
            return board;
        }
        #endregion
    }
}
