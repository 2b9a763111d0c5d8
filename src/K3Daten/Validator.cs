using System;
using System.Net.Mail;

namespace K3Daten
{
    public static class Validator
    {
        /// <summary>
        /// True when the text is exactly one e-mail address, e.g. "a@b.ch"; a display name or
        /// surrounding text makes it invalid.
        /// </summary>
        public static bool EmailIsValid(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
