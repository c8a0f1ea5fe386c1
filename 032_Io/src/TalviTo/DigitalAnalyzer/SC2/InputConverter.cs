/*
 * Builds a CartridgeModel, with one LaneModel per lane, from a NanoCartridge, checking the input
 * along the way. The public GetModel checks the cartridge, its lane list and its ID, copies the
 * cartridge fields, then hands each lane to the private overload. That overload checks the sample,
 * sets the backbone and maps the lane number to a physical slot. Any failure returns null and
 * leaves a message in m_Error. A successful call does not clear m_Error, so read it only after a
 * null result.
 */
using System;

using TalviTo.Utilities;
using TalviTo.IO;
using TalviTo.IO.Constants;


namespace TalviTo.DigitalAnalyzer.SC2
{
    internal class InputConverter
    {
        internal string m_Error;
		internal Settings m_Settings;

        internal InputConverter(Settings settings)
        {
            m_Error = "";
			m_Settings = settings;
        }

        internal CartridgeModel GetModel(NanoCartridge cartridge)
        {
            if (cartridge == null)
            {
                m_Error = "NULL input cartridge found";

                return null;
            }
            if (cartridge.LaneList == null)
            {
                m_Error = "NULL input lane list found";

                return null;
            }
            if (cartridge.LaneList.Count == 0)
            {
                m_Error = "Empty input lane list found";

                return null;
            }

            Exception ex = NanoCartridgeRules.ValidateCartridgeID(cartridge.ID);
            if (ex != null)
            {
                m_Error = ex.Message;

                return null;
            }

            CartridgeModel model = new CartridgeModel();
            model.m_Barcode  = cartridge.Barcode;
            model.m_Info.CartridgeID = cartridge.ID;
            model.m_Info.Date  = Convert.ToInt32(cartridge.Date);
            // Stage position is stored one higher than Index, so Index 0 becomes position 1.
            model.m_Info.StagePosition = cartridge.Index + 1;

            for (int index = 0; index < cartridge.LaneList.Count; index++)
            {
                NanoLane userLane = (NanoLane)cartridge.LaneList.GetByIndex(index);
                // A failed lane aborts the whole cartridge; the lane overload has already set
                // m_Error.
                LaneModel laneModel = GetModel(userLane);
                if (laneModel == null)
                {
                    return null;
                }

                laneModel.m_CartInfo = model.m_Info;
                // The slot comes from the lane's physical index, not the loop position, so a later
                // lane with the same physical index replaces an earlier one.
                model.m_Lanes[laneModel.m_PhysicalIndex] = laneModel;
            }

            return model;
        }

        private LaneModel GetModel(NanoLane userLane)
        {
            if (userLane == null)
            {
                m_Error = "NULL input lane found";

                return null;
            }
            if (userLane.Sample == null)
            {
                m_Error = "NULL input sample found";

                return null;
            }

            Exception ex = NanoCartridgeRules.ValidateSampleID(userLane.Sample.ID);
            if (ex != null)
            {
                m_Error = ex.Message;

                return null;
            }

            ex = NanoCartridgeRules.ValidateSampleComments(userLane.Sample.Comments);
            if (ex != null)
            {
                m_Error = ex.Message;

                return null;
            }

            LaneModel model = new LaneModel();

            // SetBackboneType always sets None and returns true, so this branch cannot currently
            // fail.
            if (!SetBackboneType(userLane.Sample.GeneRLF, model))
            {
                return null;
            }

            model.FovCount = userLane.FovCount;
            if (!SetPhysicalLaneIndex(userLane.ID, model))
            {
                return null;
            }

            model.m_SampleNumber = userLane.ID;
            model.m_SampleID     = userLane.SampleID;
            model.m_CustomSPF    = userLane.SPF;

            return model;
        }

        /// <summary>
        /// Ignores the RLF filename and always sets the backbone to None; the bool result matches
        /// the other setters.
        /// </summary>
        private bool SetBackboneType(string rlfFilename, LaneModel model)
        {
            model.m_Backbone = NanoBackboneType.None;
            return true;
        }

        private bool SetPhysicalLaneIndex(int sampleLaneID, LaneModel model)
        {
            // Convert sample-oriented lane number [1..4] to physical lane index [0..3]
            int laneNum = SystemHelper.MapSampleLaneToPhysicalLane(sampleLaneID);
            // A mapped value of 0 means the sample lane number was outside the accepted range.
            if (laneNum == 0)
            {
                m_Error = "Out-of-range lane number found";

                return false;
            }

            // The mapped lane number is one-based, so physical lane 3 becomes index 2.
            model.m_PhysicalIndex = laneNum - 1;

            return true;
        }
    }
}
