/*
 * Describes a stored set of images to reuse. It turns the configured cartridge fields into a
 * NanoFovTag and maps a requested lane and FOV onto a stored TIF path. FOV numbers past FovIDLast
 * wrap around, and the stored lane or FOV is kept when the matching Multi flag is off.
 */
using System;

namespace TalviTo.IO.ConfigNDA
{
    public class ReuseImagesKey
    {
        public bool Enabled;
        public bool MultiFov;
        public bool MultiLane;
        public string ImgFolder;
        public string CartridgeDate;
        public string CartridgeID;
        public int LaneID;
        public int FovID;
        public int FovIDLast;

        /// <summary>
        /// The defaults select lane 1 and FOV 1, turn both Multi flags on and wrap after FOV 999.
        /// CartridgeDate starts empty, so it must be set before GetFovTag is called.
        /// </summary>
        public ReuseImagesKey()
        {
            Enabled = false;
            MultiFov = true;
            MultiLane = true;
            ImgFolder = string.Empty;
            CartridgeDate = string.Empty;
            CartridgeID = string.Empty;
            LaneID = 1;
            FovID = 1;
            FovIDLast = 999;
        }

        /// <summary>
        /// True only when MultiFov and MultiLane are both off, so that GetImageFilePath uses the
        /// stored FovID and LaneID for every request.
        /// </summary>
        public bool IsSingleFov()
        {
            return !MultiFov && !MultiLane;
        }

        public NanoFovTag GetFovTag()
        {
            NanoFovTag tag = new NanoFovTag();
            tag.CartridgeID = CartridgeID;
            // CartridgeDate must parse as an Int32, or Convert.ToInt32 throws FormatException.
            tag.Date = Convert.ToInt32(CartridgeDate);
            tag.FovID = FovID;
            tag.LaneID = LaneID;

            return tag;
        }

        public string GetImageFilePath(int laneID, int fovID)
        {
            var tag = GetFovTag();

            if (MultiFov)
            {
                // A FovIDLast below 1 turns wrapping off, so the requested ID is used unchanged.
                if ((fovID <= FovIDLast) || (FovIDLast < 1))
                {
                    tag.FovID = fovID;
                }
                else
                {
                    // Wraps the ID into 1..FovIDLast. With FovIDLast 10, fovID 23 gives 3, and
                    // fovID 20 gives 0, which the next step turns into 10.
                    tag.FovID = fovID % FovIDLast;
                    if (tag.FovID == 0)
                    {
                        tag.FovID = FovIDLast;
                    }
                }
            }

            if (MultiLane)
            {
                tag.LaneID = laneID;
            }

            // Joins the parts with a literal backslash rather than Path.Combine, giving the
            // folder, a backslash, the FOV key and ".TIF".
            return string.Format("{0}\\{1}.TIF", ImgFolder, tag.ToFovKey());
        }
    }
}
