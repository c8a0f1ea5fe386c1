/*
 * Holds one workflow's configuration as a sorted map from config path to NanoConfigKeyItem, plus
 * the raw section object, and maps that section into the per-workflow options objects.
 * NanoWorkflowFile fills Members and ConfigObject. Update(ref object, type) then dispatches on the
 * workflow type to an overload that casts ConfigObject to that workflow's config type; some
 * overloads also pull scanner hardware settings and APF algorithm parameters. Apply and SetPosSlot
 * work the other way, writing a measured coordinate into the slot position items so that a later
 * write can save them. Failures come back as false or null, with text left in Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.DigitalAnalyzer;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.ServiceTool;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoWorkflowKey
    {
        string m_Error;
        NanoWorkflowType m_Type;
        /// <summary>
        /// Keyed by full config path; SortedList keeps the keys ordered and rejects duplicates.
        /// </summary>
        SortedList<string, NanoConfigKeyItem> m_Members;
        /// <summary>
        /// The workflow section object as read from file; the Update overloads cast it to the type
        /// that matches the workflow.
        /// </summary>
        object m_ConfigObject;

        public NanoWorkflowKey(NanoWorkflowType wType)
        {
            m_Type = wType;
            m_Members = new SortedList<string, NanoConfigKeyItem>();
        }

        public string Error
        {
            get { return m_Error; }
        }

        public NanoWorkflowType Type
        {
            get { return m_Type; }
        }

        public SortedList<string, NanoConfigKeyItem> Members
        {
            get { return m_Members; }
        }

        public object ConfigObject 
        {
            get { return m_ConfigObject; }
            set { m_ConfigObject = value; }
        }

        /// <summary>
        /// Fails on the first channel whose Order repeats an earlier one. Message numbers are
        /// one-based: Orders 0, 2, 0 stop at index 2 with "Channel3_Order (1) already defined".
        /// </summary>
        bool AssertUniqueOrder(IFovChannel[] channels)
        {
            SortedList<int, IFovChannel> orders = new SortedList<int, IFovChannel>();
            for (int i = 0; i < channels.Length; i++)
            {  
                int order = channels[i].Order;
                if(orders.ContainsKey(order))
                {
                    m_Error = string.Format("Channel{0}_Order ({1}) already defined", i + 1, order + 1);
                    return false;
                }
                orders.Add(order, channels[i]);
            }
            return true;
        }

        /// <summary>
        /// Shared by the Update overloads. A section of the wrong type shows up here as an
        /// InvalidCastException message.
        /// </summary>
        void Handle(Exception ex, NanoWorkflowType wType)
        {
            m_Error = string.Format("Failed configuration to {0} mapping: {1}", wType, ex.Message);
        }

        public bool Apply(NanoLaneCentersResult result)
        {
            try 
            {
             	// Only the first lane center is written, to slot 1, and IgnoreZ keeps the stored
             	// Z. An empty list throws into the catch.
             	if (!SetPosSlot(1, result.LaneCenters[0], result.IgnoreZ))
                    return false;
            }
            catch(Exception ex) 
            {
                m_Error = string.Format("Failed to update config: {0}", ex.Message);
                return false;
            }
            return true; 
        }

        public NanoConfigKeyItem FindItemByKey(string sKey)
        {
            // Matches by path suffix, so callers pass the trailing part, such as
            // SlotPosition1\<axis>. Zero matches or more than one return null without setting
            // Error.
            var keys=m_Members.Keys.Where((key) => key.EndsWith(sKey)).ToList();
            if (keys.Count != 1)
                {return null;}
            else
                { return m_Members[keys[0]]; }
        }

        public TalviTo.IO.NanoCoordinate GetCoord(string coordTag)
        {
            // Null when any axis item is missing; Error then holds the reason.
            NanoCoordItem item = GetCoordItem(coordTag);
            if (item == null)
                { return null; }
            else
                { return item.ToCoord(); }
        }

        public NanoCoordItem GetCoordItem(string coordTag)
        {
            
            NanoCoordItem item = new NanoCoordItem();
            // Axis indexes 0 to 2 map to StageAxisType values 1 to 3, whose enum names end the key
            // path. For example, tag SlotPosition1 with index 0 looks up SlotPosition1\<name of
            // value 1>.
            for (int axisType = 0; axisType < 3; axisType++)
            {
                
                item[axisType] = FindItemByKey(System.IO.Path.Combine(coordTag, ((StageAxisType)(axisType + 1)).ToString()));
                if (item[axisType] == null)
                {
                    m_Error = "Incomplete coordinate pair";
                    return null;
                }
            }
            return item;
        }

        /// <summary>
        /// Loads the scanner hardware config and the APF algorithm parameters from the APF folder
        /// under the system folder. It returns false when the scanner config is missing or the APF
        /// read fails, and both out values start as null.
        /// </summary>
        bool GetConfigurations(out NanoScannerConfig config, out NanoAlgorithmOptions algOptions)
        {
            config = null;
            algOptions = null;
            NanoScannerConfigFile scannerConfigFile = NanoScannerConfigFile.NewInstance;
            
            config = scannerConfigFile.ScannerConfig;
            if(config == null)
                {
                    m_Error = scannerConfigFile.Error;  return false;
                }

            string apfFolder = string.Format("{0}\\APF", config.Folders.System);
            
            string APFFilename = "n6" + "_vDV1";
            var apfFilePath = string.Format("{0}\\{1}.APF", apfFolder, APFFilename);
            // The using block disposes the APF file, including on the early return.
            using (var apfFile = new NanoAPFFile(apfFilePath))
            {
                if (apfFile.Read())
                {
                    algOptions = apfFile.Parameters;        return true;
                }
            }
            return false;
        }

        public bool SetPosSlot(int number, NanoCoordinate position, bool bIgnoreZ)
        {
            // number picks the slot key, e.g. 1 gives SlotPosition1, and all three axis items must
            // exist.
            NanoCoordItem slotItem = GetCoordItem("SlotPosition" + number);
            if(slotItem == null) return false;
            // With bIgnoreZ only X and Y are set, so the stored Z stays as it was.
            if(bIgnoreZ)
                return slotItem.SetXY(position);
            else
                return slotItem.Set(position);

        }


        /// <summary>
        /// Dispatches on wType and casts options to that workflow's type. These casts sit outside
        /// the overloads' try blocks, so an object of the wrong type throws out of this method.
        /// By-value overloads fill the caller's object in place. By-ref overloads replace it with
        /// ConfigObject, and that new reference is stored back into options.
        /// </summary>
        public bool Update(ref object options, NanoWorkflowType wType)
        {
            bool bRes = false;
            if (wType == NanoWorkflowType.AutoCalAdj)
                bRes = Update((NanoAutoCalAdjOptions)options);
            else
            if (wType == NanoWorkflowType.AutoCalibration)
                bRes = Update((NanoAutoCalibrationOptions)options);
            else
            if (wType == NanoWorkflowType.BarcodeRead)
                bRes = Update((NanoBarcodeReadOptions)options);
            else
            if (wType == NanoWorkflowType.BarcodeReadBottle)
                bRes = Update((NanoBottleReadOptions)options);
            else
            if (wType == NanoWorkflowType.FilterSettling)
            { 
                var opts = (NanoFilterSettlingConfig)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            if (wType == NanoWorkflowType.MeasureFlatness)
                bRes = Update((NanoFlatnessOptions)options);
            else
            if (wType == NanoWorkflowType.FlatnessScan)
            { 
                var opts = (NanoFlatnessScanOptions)options;
                bRes = Update(ref opts);
                options =  opts;
            }
            else
            if (wType == NanoWorkflowType.LaneCenters)
                bRes = Update((NanoLaneCentersOptions)options);
            else
            if (wType == NanoWorkflowType.MeasureBackground)
                bRes = Update((NanoBackgroundOptions)options);
            else
            if (wType == NanoWorkflowType.MeasureDarkNoise)
            { 
                var opts = (NanoDarkNoiseOptions)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            if (wType == NanoWorkflowType.MeasureOffsets) 
                bRes = Update((NanoOffsetsOptions)options);
            else
            if (wType == NanoWorkflowType.MeasurePower)
            { 
                var opts = (NanoMeasurePowerConfig)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            if (wType == NanoWorkflowType.PowerCycle)
            { 
                var opts = (NanoPowerCycleOptions)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            if (wType == NanoWorkflowType.ProfileLedTemp)
            { 
                var opts = (NanoProfileLedTempOptions)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            if (wType == NanoWorkflowType.ScanFromCDF) 
                bRes = Update((NanoScanOptions)options);
            else
            if (wType == NanoWorkflowType.Search) 
                bRes = Update((NanoSearchOptions)options);
            else
            if (wType == NanoWorkflowType.UniformityTest)
            {
                var opts = (NanoUniformityTestOptions)options;
                bRes = Update(ref opts);
                options = opts; 
            }
            else
            if (wType == NanoWorkflowType.UpdateWorkflowPositions)  
                    bRes = Update((NanoUpdatePositionsOptions)options);
            else
            if (wType == NanoWorkflowType.ZScan)
            { 
                var opts = (NanoZScanOptionsSingle)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            if (wType == NanoWorkflowType.ZScanMulti)
            { 
                var opts = (NanoZScanOptionsMulti)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            if (wType == NanoWorkflowType.ZScanSteel)
            { 
                var opts = (NanoZScanOptionsSteel)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            if (wType == NanoWorkflowType.ZScanQuartz)
            { 
                var opts = (NanoZScanOptionsQuartz)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            if (wType == NanoWorkflowType.ZStability)
            { 
                // ZStability uses the same options type and overload as ZScan, so its errors are
                // labelled ZScan.
                var opts = (NanoZScanOptionsSingle)options;
                bRes = Update(ref opts);
                options = opts;
            }
            else
            {
                // Any other workflow type is not mapped and leaves options untouched.
                m_Error = string.Format("Workflow type {0} not supported", wType);
                bRes = false;
            }
            return bRes;
        }
        
        
        /// <summary>
        /// Clears the options, attaches the section as Config, then adds values from the scanner
        /// config and the APF parameters.
        /// </summary>
        public bool Update(NanoAutoCalAdjOptions options)
        {
            try
            {
                options.Clear();
                options.Config = (NanoAutoCalAdjConfig)m_ConfigObject;
                NanoScannerConfig hwConfig;
                NanoAlgorithmOptions algOptions;
                if (!GetConfigurations(out hwConfig, out algOptions))
                    {return false;}
                options.FocusFieldIntensityMultiplier = algOptions.Registration.FocusFieldIntensityMultiplier;
                options.FocusColor = hwConfig.AutoFocus.Color.ToString();
                // Copies exposure times for channels 0 to 3. Fewer than four FOV channels or
                // ExpTimes slots throws, and Handle reports it.
                for(int channel=0; channel < 4; channel++)
                    { options.ExpTimes[channel] = hwConfig.Fov.Channels[channel].ExpTime;}
                
                
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.AutoCalAdj);
                return false;
            }
            return true;
        }

        public bool Update(NanoAutoCalibrationOptions options)
        {
            try
            {
                // Same as AutoCalAdj, but without the exposure times.
                options.Clear();
                options.Config = (NanoAutoCalibrationConfig)m_ConfigObject;
                NanoScannerConfig hwConfig;
                NanoAlgorithmOptions algOptions;
                if (!GetConfigurations(out hwConfig, out algOptions)) { return false; }
                options.FocusFieldIntensityMultiplier = algOptions.Registration.FocusFieldIntensityMultiplier;
                options.FocusColor = hwConfig.AutoFocus.Color.ToString();
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.AutoCalibration);
                return false;
            }
            return true;
        }

        public bool Update(NanoBarcodeReadOptions options)
        {
            try
            {
                options.Clear();
                options.Config = (NanoBarcodeReadConfig)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.BarcodeRead);
                return false;
            }
            return true;
        }

        public bool Update(NanoBottleReadOptions options)
        {
            try
            {
                options.Clear();
                options.Config = (NanoBottleReadConfig)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.BarcodeReadBottle);
                return false;
            }
            return true;
        }

        public bool Update(NanoBackgroundOptions options)
        {
            try
            {
                options.Clear();
                options.Config = (NanoBackgroundConfig)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.MeasureBackground);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoDarkNoiseOptions options)
        {
            try
            {
                // The options variable is replaced by the section object itself, so no Clear is
                // needed; a wrong section type throws into the catch.
                options = (NanoDarkNoiseOptions)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.MeasureDarkNoise);
                return false;
            }
            return true;
        }

        public bool Update(NanoFlatnessOptions options)
        {
            try
            {
                options.Clear();
                options.Config = (NanoFlatnessConfig)m_ConfigObject;
                // Expected tilt is converted from degrees to radians, e.g. 1.0 gives about
                // 0.01745.
                options.ResultsTiltAverageExpected.TanPitch = options.Config.ExpectedTiltX / 180.0 * Math.PI;
                options.ResultsTiltAverageExpected.TanRoll = options.Config.ExpectedTiltY / 180.0 * Math.PI;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.MeasureFlatness);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoFlatnessScanOptions options)
        {
            try
            {
                // Replaced by the section object, as in the other by-ref overloads.
                options = (NanoFlatnessScanOptions)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.FlatnessScan);
                return false;
            }
            return true;
        }

        public bool Update(NanoLaneCentersOptions options)
        {
            try
            {
                options.Clear();
                options.Config = (NanoLaneCentersConfig)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.LaneCenters);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoMeasurePowerConfig options)
        {
            try
            {
                options = (NanoMeasurePowerConfig)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.MeasurePower);
                return false;
            }
            return true;
        }

        public bool Update(NanoOffsetsOptions options)
        {
            try
            {
                options.Clear();
                options.Config = (NanoOffsetsConfig)m_ConfigObject;
                // Only a section with exactly four channels is accepted; Config stays attached
                // even when this check fails.
                if (options.Config.ChannelCount != 4)
                    { m_Error = "ChannelCount must equal 4"; return false; }
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.MeasureOffsets);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoPowerCycleOptions options)
        {
            try
            {
                options = (NanoPowerCycleOptions)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.PowerCycle);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoProfileLedTempOptions options)
        {
            try
            {
                options = (NanoProfileLedTempOptions)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.ProfileLedTemp);
                return false;
            }
            return true;
        }
        
        public bool Update(NanoScanOptions options)
        {
            try
            {
                // Only clears the options; no Config is attached for this type.
                options.Clear();
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.ScanFromCDF);
                return false;
            }
            return true;
        }

        public bool Update(NanoSearchOptions options)
        {
            try
            {
                options.Clear();
                options.Config = (NanoSearchConfig)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.Search);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoUniformityTestOptions options)
        {
            try
            {
                options = (NanoUniformityTestOptions)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.UniformityTest);
                return false;
            }
            return true;
        }



        public bool Update(NanoUpdatePositionsOptions options)
        {
            try
            {
                // Unlike the other by-value overloads, the options are not cleared first.
                options.Config = (NanoUpdatePositionsConfig)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.UpdateWorkflowPositions);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoZScanOptionsSingle options)
        {
            try
            {
                options = (NanoZScanOptionsSingle)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.ZScan);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoZScanOptionsSteel options)
        {
            try
            {
                options = (NanoZScanOptionsSteel)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.ZScanSteel);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoZScanOptionsQuartz options)
        {
            try
            {
                options = (NanoZScanOptionsQuartz)m_ConfigObject;
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.ZScanQuartz);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoZScanOptionsMulti options)
        {
            try
            {
                options = (NanoZScanOptionsMulti)m_ConfigObject;
                // Channel orders must be unique; AssertUniqueOrder sets Error on a repeat.
                if (!AssertUniqueOrder(options.Channels))
                    { return false; }
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.ZScanMulti);
                return false;
            }
            return true;
        }

        public bool Update(ref NanoFilterSettlingConfig options)
        {
            try
            {
                options = (NanoFilterSettlingConfig)m_ConfigObject;
                // Filter settling channels get the same unique-order check as multi Z scan.
                if (!AssertUniqueOrder(options.Channels))
                    { return false; }
            }
            catch (Exception ex)
            {
                Handle(ex, NanoWorkflowType.FilterSettling);
                return false;
            }
            return true;
        }

    }
}
