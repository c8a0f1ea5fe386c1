/*
 * Header tag values for APF files; only Version (0) is defined.
 */
using System;

namespace TalviTo.NanoIO.Constants {
  public enum APFHeaderTags {
    Version = 0x0,    
  }
}
