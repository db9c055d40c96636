using System;
using SBase;

namespace StandalonePOS
{
    /// <summary>
    /// This Structure holds the required information for a take out contact
    /// </summary>
    public struct TakeOutContact
    {
        /// <summary>
        /// A struct, so edits to a copy do not reach the original. An unset contact has zero IDs,
        /// null name, phone and email strings, and PersonalAuth false.
        /// </summary>
        public int ContactID;
        public int TitleID;
        public String FirstName;
        public String LastName;
        public String CellNo;
        public String Email;
        public bool PersonalAuth;
    }
}
