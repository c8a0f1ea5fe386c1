/*
 * Token whose JSON output follows the JsonProperty Order values, from UserName first through
 * Timeout last. It extends Token and re-declares the inherited signature, current time and
 * timeout, which only forward to the base, so that they can carry their own order. Each DateTime
 * getter converts to UTC on read.
 */
using System;
using Newtonsoft.Json;

namespace MireVo.Shared.Model
{
    public class Credential : Authentication.Token
    {
        /// <summary>
        /// These backing fields keep whatever DateTime is assigned, so the UTC conversion happens
        /// only when the value is read.
        /// </summary>
        private DateTime _goodUntil;
        private DateTime _nextGoodUntil;

        [JsonProperty(Order = 1)]
        public string UserName { get; set; }

        [JsonProperty(Order = 2)]
        public string ServerOTP { get; set; }

        [JsonProperty(Order = 3)]
        public string NextServerOTP { get; set; }

        [JsonProperty(Order = 4)]
        public Guid Guid { get; set; }

        [JsonProperty(Order = 5)]
        public string UserRoles { get; set; }

        [JsonProperty(Order = 6)]
        public override string Signature
        {
            get { return base.Signature; }
            set { base.Signature = value; }
        }

        [JsonProperty(Order = 7)]
        public DateTime GoodUntil
        {
            // ToUniversalTime treats a Local or Unspecified kind as local time and shifts it,
            // while a Utc value comes back unchanged.
            get { return _goodUntil.ToUniversalTime(); }
            set { _goodUntil = value; }
        }

        [JsonProperty(Order = 8)]
        public DateTime NextGoodUntil
        {
            get { return _nextGoodUntil.ToUniversalTime(); }
            set { _nextGoodUntil = value; }
        }

        [JsonProperty(Order = 9)]
        public override DateTime CurrentUTC
        {
            // The base storage keeps the assigned value, and this getter converts it on every
            // read, as GoodUntil does.
            get { return base.CurrentUTC.ToUniversalTime(); }
            set { base.CurrentUTC = value; }
        }

        [JsonProperty(Order = 10)]
        public override TimeSpan Timeout
        {
            get { return base.Timeout; }
            set { base.Timeout = value; }
        }
    }
}
