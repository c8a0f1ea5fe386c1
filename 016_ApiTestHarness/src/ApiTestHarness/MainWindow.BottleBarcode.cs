/*
 * Holds fixed string option lists for binning, LED colours, excitation and emission colours,
 * scoring methods and filter colours, along with a class logger. It also reads the bottle barcode
 * through the system library, keeping both the bottle data and the returned result on the window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using log4net;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;

namespace ApiTestHarness
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly List<string> BinningValues = new List<string>() { "1", "2", "4" };
        private static readonly List<string> LedColors = new List<string>() { "BLUE", "GREENYELLOW", "RED", "NONE" };
        private static readonly List<string> ExcitationColors = new List<string>() { "GREEN", "YELLOW", "INDETERMINATE" };
        private static readonly List<string> EmissionColors = new List<string>() { "GREEN", "RED", "BLUE", "YELLOW", "CLEAR", "SHUTTER_1",
                                                                                                                                    "SHUTTER_2", "SHUTTER_3", "CALIBRATION", "INDETERMINATE" };
        private static readonly List<string> ScoringMethods = new List<string>() { "1", "2" };
        private static readonly List<string> EmissionFilterColors = new List<string>() { "BLUE", "GREEN", "YELLOW", "RED", "CLEAR" };
        private static readonly List<string> ExcitationFilterColors = new List<string>() { "BLUE", "GREEN", "YELLOW", "RED", "CLEAR" };

        private static readonly ILog Logger = LogManager.GetLogger(typeof(MainWindow));

        // read the bottle barcode from the system library and store the data and result.
        private RESULT ReadBottleBarcode()
        {
            // The out argument writes straight into the window's bottle data field, so each call
            // that returns replaces the stored data.
            RESULT result = _systemLib.ReadBottleBarcode(out _bottleData);
            // The result is kept as well as returned, so it stays available after this call
            // alongside the data.
            _lastBottleReadResult = result;
            return result;
        }
    }
}
