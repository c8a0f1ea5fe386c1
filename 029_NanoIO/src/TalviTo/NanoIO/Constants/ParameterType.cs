/*
 * Parameter value kinds 0 to 5 plus aliases; nInt and nDouble come after Date as 6 and 7.
 */
using System;

namespace TalviTo.NanoIO.Constants {
  public enum ParameterType { String, Float, Integer, Boolean, File, Date,
    STRING = String, REAL = Float, INTEGER = Integer, BOOLEAN = Boolean, Int = Integer, Double = Float, nInt = Date + 1, nDouble = Date + 2 }
}
