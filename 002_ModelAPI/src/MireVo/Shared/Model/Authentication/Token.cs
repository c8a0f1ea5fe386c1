/*
 * Holds a signature, a current time and a timeout, each virtual so subclasses can override them.
 */
using System;

namespace MireVo.Shared.Model.Authentication
{
    public class Token : ModelBase
    {
        public virtual string Signature { get; set; }
        public virtual DateTime CurrentUTC { get; set; }
        public virtual TimeSpan Timeout { get; set; }
    }
}
