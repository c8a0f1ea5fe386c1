/*
 * Pairs an application Guid identifier with a signature string.
 */
using System;

namespace MireVo.Shared.Model
{
    public class RequestingApplication : ModelBase
    {
        public Guid Identifier { get; set; }
        public string Signature { get; set; }
    }
}
