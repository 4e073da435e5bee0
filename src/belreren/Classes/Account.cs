/*
 * Holds one account's values as plain auto-properties, thirteen strings and one flag, with no
 * validation or defaults, so every string stays null until assigned.
 */
namespace belreren.Classes
{
    /// <summary>
    /// Stores the account data.
    /// </summary>
    public class Account
    {
        #region Property
        
        public string Name { get; set; }

        public string Poster { get; set; }

        public string Address { get; set; }

        public string Mac { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string SerialNumber { get; set; }

        public string DeviceID { get; set; }

        public string DeviceID2 { get; set; }

        public string Firmware { get; set; }

        public string StbModel { get; set; }

        public string TimeZone { get; set; }

        public string UserAgent { get; set; }

        /// <summary>
        /// This flag is stored on its own; nothing in this class ties it to UserAgent or changes
        /// that value.
        /// </summary>
        public bool ForceUserAgent { get; set; }
        #endregion
    }
}
