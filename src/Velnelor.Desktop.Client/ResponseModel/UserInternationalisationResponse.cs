/*
 * Stores a user's time zone name and an integer UTC offset.
 */
using System;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class UserInternationalisationResponse
    {
        public string TimeZone { get; set; }
        public int UtcOffset { get; set; }
    }
}
