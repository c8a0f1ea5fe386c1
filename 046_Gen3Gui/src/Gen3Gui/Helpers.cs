/*
 * Gathers static helpers for the GUI: ending the configured shell process, looking up reset
 * scripts and videos by a type's name, and translating BottleClassType values into workflow bottle
 * types or localized display text. The lookups report a miss by returning null and writing a
 * message into the caller's err string, which stays untouched when a match is found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using static Gen3Gui.GuiClientControl;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using WorkflowMgr = TalviTo.Gen3.Services.WorkflowMgr;
using BottleClassType = TalviTo.Gen3.Database.BottleClassType;

// leave this file in the namespace Gen3Gui, don't use the GuiClientControl namespace as other modules
// may reference this file with the Gen3Gui namespace and compiled dlls may not reference this assembly
namespace Gen3Gui
{
    public static class Helpers
    {
        public static void KillShellProcess()
        {
            // Any exception, including one partway through the loop, is discarded, so the caller
            // gets no sign of whether the processes ended.
            try
            {
                // The process name comes from the shared system configuration, and every running
                // process with that name is ended.
                Process[] processes = Process.GetProcessesByName(GuiClientControl.SysConfig.CustomShellInfo.ShellName);
                foreach (Process proc in processes)	
                {
                    proc.Kill();
                }
            }
            catch (Exception)
            {
            } 
        }

        public static SystemResetScript GetSystemResetScriptByType(List<SystemResetScript> scriptList, SystemResetScript.ProcessType pt, ref string err)
        {
            SystemResetScript script = null;
            // Matches on the enum value's name text, so list entries must carry that exact
            // spelling; Find returns the first match or null.
            script = scriptList.Find(SystemResetScript.ByType(pt.ToString()));
            if (script == null)
            {
                err = string.Format("Unable to locate system reset script for type={0}", pt);
            }
            return script;
        }

        //convenience method 
        //returns boolean on whether a given bottle type is a supported barcode reader
        public static bool IsValidBarcodeBottle(BottleClassType bct)
        {
            // Only the three MiddlePrism types pass; XtraPrismBuffer and every other type return
            // false.
            if (bct == BottleClassType.MiddlePrismBuffer || bct == BottleClassType.MiddlePrismCartridge 
                || bct == BottleClassType.MiddlePrismReporter)
            {
                return true;
            }
            return false;
        }

        // new convenience method - may replace IsValidBarcodeBottle; didn't want to disrupt workflow provider
        public static WorkflowMgr.BottleType MapBottleType(BottleClassType bct)  
        {
            // Four types map to the workflow enum value of the same name; anything else yields
            // None.
            if (bct == BottleClassType.XtraPrismBuffer)
            {
                return WorkflowMgr.BottleType.XtraPrismBuffer;
            }
            else if (bct == BottleClassType.MiddlePrismCartridge)
            {
                return WorkflowMgr.BottleType.MiddlePrismCartridge;
            }  
            else if (bct == BottleClassType.MiddlePrismBuffer)
            {
                return WorkflowMgr.BottleType.MiddlePrismBuffer;
            }
            else if (bct == BottleClassType.MiddlePrismReporter)
            {
                return WorkflowMgr.BottleType.MiddlePrismReporter;
            }
            else
            {
                return WorkflowMgr.BottleType.None;
            }
        }

        // convenience method, this may be better done with Stringtable.key structure
        public static string MapBottleTypeToString(BottleClassType bct)
        {
            ControlElementType cet;
            if (bct == BottleClassType.MiddlePrismBuffer)
            {
                cet = ControlElementType.MIDDLEPRISMBUFFER;
            }
            else if (bct == BottleClassType.MiddlePrismCartridge)
            {
                cet = ControlElementType.MIDDLEPRISMCARTRIDGE;
            }
            else if (bct == BottleClassType.MiddlePrismReporter)
            {
                cet = ControlElementType.MIDDLEPRISMREPORTER;
            }
            else if (bct == BottleClassType.XtraPrismBuffer)
            {
                // XtraPrismBuffer is shown with the XTRABUFFER text key.
                cet = ControlElementType.XTRABUFFER;
            }
            else
            {
                // Unmapped types return an empty string without consulting the string table.
                return string.Empty;
            }
            return StringResources.GetText(WorkflowType.Common, cet);
        }        
        public static VideoItem GetVideoByScreenType(ScreenType st, ref string err)
        {
            VideoItem vid = null;
            // Searches the configured video list by the screen type's name text.
            vid = SysConfig.InstrumentGuiInfo.VideoList.Find(VideoItem.ByScreenType(st.ToString()));
            if (vid == null)
            {
                err = string.Format("Unable to locate media file for ScreenType={0}", st);
            }
            return vid;    
        }
    }
}
