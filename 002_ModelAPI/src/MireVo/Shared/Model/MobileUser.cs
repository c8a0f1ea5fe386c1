/*
 * Minimal user view: a numeric ID, a Guid and a display name.
 */
using System;

namespace MireVo.Shared.Model
{
    public class MobileUser : ModelBase
    {
        public int UserID { get; set; }
        public Guid Guid { get; set; }
        public String DisplayName { get; set; }
    }
}
