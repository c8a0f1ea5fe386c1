using System;
using System.Collections.Generic;
using System.IO;

namespace TalviTo.IO.ConfigNDA {
  //=========================================================================================================
  // Class definition
  //=========================================================================================================
  public class FoldersKey {
    //-------------------------------------------------------------
    // Members
    //-------------------------------------------------------------
    public string CDF;
    public string Logs;
    public string RCC;
    public string Recycle;
    public string Results;
    public string RLF;
    public string Scan;
    /// <summary>
    /// System and Root are neither written to nor read from XML. After deserialization they keep
    /// the constructor values unless code assigns them.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public string System;
    public string Temp;
    [System.Xml.Serialization.XmlIgnore]
    public string Root;

    public FoldersKey() {
      Root   = @"C:\TalviTo\nCounter";
      // System is built from Root once, here. Assigning Root later does not update System.
      System = Path.Combine(Root, "SystemData");  // Path does not support constant resolution
    }


    //-------------------------------------------------------------
    // Methods
    //-------------------------------------------------------------
    public List<String> GetFolders() {
      // The order is fixed. Entries that were never set are null and are passed on as they are.
      return new List<string> { CDF, Logs, RCC, Recycle, Results, RLF, Scan, System, Temp };
    }

    /// <summary>
    /// Attemps to create all folders specified by the list of paths.
    /// Throws if any of the folders cannot be created.
    /// </summary>
    /// <note>
    /// uses NanoFileHelper.AssertFolderPathsExist which calls Directory.CreateDirectory,
    /// which doesn't throw if the folder already exists    
    /// </note>
    public void AssertFoldersExist() {      
      NanoFileHelper.AssertFolderPathsExist(GetFolders());
    }       
  }   
}
