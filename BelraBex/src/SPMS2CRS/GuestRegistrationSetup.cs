using System;
using System.Collections.Generic;

namespace SPMS2CRS
{
    /// <summary>
    /// What a guest fills in when registering online; kept per venue by the guest registration web service.
    /// </summary>
    [Serializable]
    public class GuestRegistrationSetup
    {
        /// <summary>
        /// Starts as an empty list, so a new setup has no fields rather than null.
        /// </summary>
        public List<GuestRegistrationField> Fields = new List<GuestRegistrationField>();
    }

    /// <summary>
    /// One field of the guest registration form.
    /// </summary>
    [Serializable]
    public class GuestRegistrationField
    {
        public string Name;
        public bool Mandatory;
    }
}
