/*
 * Plain record of a client application: numeric ID, name, Guid identifier, application key and an
 * array of registration role names.
 */
using System;

namespace MireVo.Shared.Model
{
    public class ClientApplication : ModelBase
    {
        public int ClientApplicationID { get; set; }
        public string Name { get; set; }
        public Guid Identifier { get; set; }
        public string ApplicationKey { get; set; }
        public string[] RegistrationRoles { get; set; }
    }
}
