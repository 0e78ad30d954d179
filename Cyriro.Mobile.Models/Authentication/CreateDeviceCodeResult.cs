using System;

namespace Cyriro.Mobile.Models.Authentication
{
    public class CreateDeviceCodeResult
    {
        public string Token { get; set; }

        // Sent by the server as text; parsed into ExpiryInMinutes.
        public string ExpiresIn { get; set; }

        public Guid SessionId { get; set; }

        public string SignInDisplayUrl { get; set; }

        public int ExpiryInMinutes { get; set; }
    }
}
