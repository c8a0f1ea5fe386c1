using System;

namespace TalviTo.NanoIO.Constants {
  public enum ParameterType { String, Float, Integer, Boolean, File, Date }
}
