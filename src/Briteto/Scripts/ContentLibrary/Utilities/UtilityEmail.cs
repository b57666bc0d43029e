/*
 * Accepts an address that is at most 254 characters, contains exactly one '@', and parses through
 * MailAddress to exactly the input text.
 */
using System;
using System.Net.Mail;

namespace Briteto.ContentLibrary
{
    public static class UtilityEmail
    {
        public static bool IsValidEmail(string email)
        {
            try
            {
                if (email.Length <= 254 && email.Split('@').Length == 2)
                {
                    var addr = new MailAddress(email);
                    return addr.Address == email;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
    }
}
