/*
 * Holds the field-of-view settings: a fixed array of four channels, the image geometry, quality
 * thresholds and overhead times. It offers lookups by channel color and a list of exposure times
 * ordered by each channel's Order. It also derives the area one FOV covers from the image size and
 * scale.
 */
using System;
using TalviTo.IO;
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: FovKey
  //=========================================================================================================
  public class FovKey {
    public FovChannel[] Channels;
    public FovImageInfo Image;
    public double MaxEmptyFQ;
    public double MinGoodFQ;
    public int OverheadTimePerAcqSwitch;
    public int OverheadTimePerAcquisition;
    public int OverheadTimePerFocusSlice;

    public FovKey() {
      InitChannels();
      Image = new FovImageInfo();
      MaxEmptyFQ = 0.15;
      MinGoodFQ = 0.5;
      OverheadTimePerAcquisition = 1250;
      OverheadTimePerAcqSwitch = 200;
      OverheadTimePerFocusSlice = 180;
    }

    /// <summary>
    /// Builds four channels, each colored by NanoConvert.ToChannelColor of its index, so array
    /// position and color start out linked.
    /// </summary>
    private void InitChannels() {
      Channels = new FovChannel[4];
      for (int i = 0; i < Channels.Length; ++i) {
        Channels[i] = new FovChannel();
        Channels[i].Color = NanoConvert.ToChannelColor(i);
      }
    }

    /// <summary>
    /// A linear search that returns the first channel with that color. If none matches, it returns
    /// null.
    /// </summary>
    public FovChannel Get(ChannelColor color) {
      for (int i = 0; i < Channels.Length; ++i) {
        if (Channels[i].Color == color) {
          return Channels[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Array.Sort(keys, items) sorts the times in step with the orders. For example, orders
    /// [2,0,1,3] with times [100,200,300,400] give [200,300,100,400]. Channels with equal Order
    /// have no guaranteed relative order, and Channels is only read, not changed.
    /// </summary>
    public int[] GetExpTimesByOrder() {
      int sz = Channels.Length;
      int[] arAqTimes = new int[sz];
      int[] arAqOrder = new int[sz];

      for (int ix = 0; ix < Channels.Length; ++ix) {
        arAqTimes[ix] = Channels[ix].ExpTime;
        arAqOrder[ix] = Channels[ix].Order;
      }

      Array.Sort(arAqOrder, arAqTimes);
      return arAqTimes;
    }

    /// <summary>
    /// Returns the array index of the first channel with that color, or -1 if none matches.
    /// </summary>
    public int GetIndexOf(ChannelColor color) {
      for (int i = 0; i < Channels.Length; ++i) {
        if (Channels[i].Color == color) {
          return i;
        }
      }
      return -1;
    }

    // util
    public double GetUmPerFov() {
      double umPerPx = Image.GetUmPerPx();
      return (Image.Height * Image.Width * umPerPx * umPerPx);
    }
  }
}
