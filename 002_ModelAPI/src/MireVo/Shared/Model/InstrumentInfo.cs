/*
 * Connection details for an instrument: host name, serial number, a connection flag and a Version
 * value.
 */
using System;

namespace MireVo.Shared.Model
{
    public class InstrumentInfo : ModelBase
    {

      public string HostName { get; set; }
      public string SerialNumber { get; set; }
      public Boolean IsConnected { get; set; }
      public Version MobileApiVersion { get; set; }

    }
}
