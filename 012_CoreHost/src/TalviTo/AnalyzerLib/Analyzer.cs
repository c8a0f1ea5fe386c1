/*
 * Thin facade over the AnalyzerLibrary taken from AnalyzerLibrary.Instance, which Library also
 * exposes directly. Apart from IsClampEngaged, each method forwards to that library and returns
 * its answer unchanged. IsClampEngaged turns a clamp status query into a yes/no answer. The two
 * properties read and write static AnalyzerLibrary members, so every Analyzer shares them rather
 * than tying them to one library object.
 */
using System;
using nCounterHW.Shared.Types;

namespace TalviTo.AnalyzerLib
{
    public class Analyzer
    {
        AnalyzerLibrary _analyzerLib;

        public Analyzer()
        {
            _analyzerLib = AnalyzerLibrary.Instance;
        }

        public AnalyzerLibrary Library
        {
            get { return _analyzerLib; }
        }

        public RESULT Init()
        {
            return _analyzerLib.Init();
        }

        public RESULT Start()
        {
            return _analyzerLib.Start();
        }

        public RESULT Stop()
        {
            return _analyzerLib.Stop();
        }

        public void Exit()
        {
            _analyzerLib.Exit();
        }

        public RESULT ResetCamera()
        {
            return _analyzerLib.ResetCamera();
        }

        public RESULT Load()
        {
            return _analyzerLib.Load();
        }

        public RESULT Unload()
        {
            return _analyzerLib.Unload();
        }

        public bool IsDoorClosed()
        {
            return _analyzerLib.IsDoorClosed();
        }

        /// <summary>
        /// Unlike the bool overload, this returns the call's RESULT separately, so a failed query
        /// can be told apart from an open door.
        /// </summary>
        public RESULT IsDoorClosed(out bool isStageDoorClosed)
        {
            return _analyzerLib.IsDoorClosed(out isStageDoorClosed);
        }

        public bool IsNestInParkPosition()
        {
            return _analyzerLib.IsNestInParkPosition();
        }

        public bool IsDrawerToClamp()
        {
            return _analyzerLib.IsDrawerToClamp();
        }

        public bool IsCardJammed(bool resetSensor, bool filterCheck)
        {
            return _analyzerLib.IsCardJammed(resetSensor, filterCheck);
        }

        public bool IsClampEngaged()
        {
            int clampStatus = 0;
            RESULT result = _analyzerLib.clamp.Status(out clampStatus);
            // A failed status query returns false, the same answer as a clamp that is not engaged;
            // only a successful query with status 1 counts as engaged.
            return (result == RESULT.NO_ERROR && clampStatus == 1);
        }

        public RESULT StopDrawerMotion()
        {
            return _analyzerLib.StopDrawerMotion();
        }

        public RESULT LoadDrawerTaskRESULT
        {
            get
            {
                return AnalyzerLibrary.LoadDrawerTaskRESULT;
            }
        }

        /// <summary>
        /// Writing this changes the static flag seen by every Analyzer and by AnalyzerLibrary
        /// itself.
        /// </summary>
        public Boolean CheckCardJam
        {
            get { return AnalyzerLibrary.checkCardJam; }
            set { AnalyzerLibrary.checkCardJam = value; }
        }
    }
}
