/*
 * Finds stored MTX files to reuse for a lane. It builds a NanoLaneTag from the configured
 * cartridge fields and swaps in the live lane ID when MultiLane is on. It then either formats a
 * file name pattern that holds a "[SampleID]" placeholder or searches MtxFolder for a matching
 * file.
 */
using System;
using System.IO;

namespace TalviTo.IO.ConfigNDA
{
    public class ReuseMtxKey
    {
        public bool Enabled;
        public bool MultiLane;
        public string MtxFolder;
        public string CartridgeDate;
        public string CartridgeID;
        public int LaneID;

        public ReuseMtxKey()
        {
            Enabled = false;
            MultiLane = true;
            MtxFolder = string.Empty;
            CartridgeDate = string.Empty;
            CartridgeID = string.Empty;
            LaneID = 1;
        }

        public string GetPseudoFullFilePath(int realTimeLaneID)
        {
            var lane = GetAdjustedLaneTag(realTimeLaneID);
            // For lane 3 this gives the cartridge key followed by "_[SampleID]_03.MTX"; the
            // placeholder text is written literally.
            var file = string.Format("{0}_[SampleID]_{1:00}.MTX", lane.ToCartridgeKey(), lane.LaneID);

            return Path.Combine(MtxFolder, file);
        }

        // Lane id is written with a leading zero when it has a single digit.
        public string GetFullFilePath(int realTimeLaneID)
        {
            var lane = GetAdjustedLaneTag(realTimeLaneID);
            
            string file = null;
            string suffix = string.Format("_{0:00}.MTX", lane.LaneID);
            // Searches only the top level of MtxFolder; Directory.GetFiles throws if the folder
            // does not exist.
            var files = Directory.GetFiles(MtxFolder, "*" + suffix, SearchOption.TopDirectoryOnly);

            foreach (string f in files)
            {
                var fname = Path.GetFileName(f);
                // The first file whose name starts with the cartridge key is taken.
                // Directory.GetFiles returns files in no guaranteed order, so when several files
                // match, which one is chosen is unspecified.
                if (fname.StartsWith(lane.ToCartridgeKey()))
                {
                    file = f;
                    break;
                }
            }

            
            // Null when no file matches.
            return file;
        }

        public NanoLaneTag GetLaneTag()
        {
            NanoLaneTag tag = new NanoLaneTag();
            tag.CartridgeID = CartridgeID;
            // CartridgeDate must parse as an Int32, or Convert.ToInt32 throws FormatException.
            tag.Date = Convert.ToInt32(CartridgeDate);
            tag.LaneID = LaneID;

            return tag;
        }

        /// <summary>
        /// With MultiLane off the configured LaneID is kept, so every live lane maps to the same
        /// stored lane.
        /// </summary>
        public NanoLaneTag GetAdjustedLaneTag(int realTimeLaneID)
        {
            var lane = GetLaneTag();

            if (MultiLane)
            {
                lane.LaneID = realTimeLaneID;
            }

            return lane;
        }
    }
}
