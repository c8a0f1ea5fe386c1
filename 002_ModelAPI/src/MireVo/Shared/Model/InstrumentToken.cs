/*
 * Token for an instrument that adds a serial number, name and role to the inherited signature,
 * time and timeout. The overrides only forward to Token, except the CurrentUTC getter, which
 * converts the stored value to UTC on each read.
 */
using System;

namespace MireVo.Shared.Model
{
    public class InstrumentToken : Authentication.Token
    {
        public string SerialNumber { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }

        public override string Signature
        {
            get { return base.Signature; }
            set { base.Signature = value; }
        }

        public override DateTime CurrentUTC
        {
            get { return base.CurrentUTC.ToUniversalTime(); }
            set { base.CurrentUTC = value; }
        }

        public override TimeSpan Timeout
        {
            get { return base.Timeout; }
            set { base.Timeout = value; }
        }
    }
}
