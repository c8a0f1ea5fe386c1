/*
 * Holds the per-slice autofocus measurements and the index of the best-scoring slice.
 */
namespace TalviTo.AnalyzerLib
{
    public class AutoFocusResults
    {
        public AFSliceResults[] sliceArray;
        public int bestScoreIndex;
    }
}
