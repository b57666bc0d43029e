/*
 * Computes an HMAC-SHA256 of a UTF-8 string, keyed with a UTF-8 secret, and returns it as
 * lowercase hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Briteto.ContentLibrary
{
    public static class UtilitySha256
    {
        public static string HashString ( string text, string secretKey )
        {
            //encoding
            byte [] keyBytes = Encoding.UTF8.GetBytes ( secretKey );
            byte [] textBytes = Encoding.UTF8.GetBytes ( text );

            //Hash
            var hash = new HMACSHA256 ( keyBytes );
            byte [] hashBytes = hash.ComputeHash ( textBytes );

            //String manipulation
            string hashString = string.Empty;
            foreach ( byte x in hashBytes )
            {
                // Each of the 32 hash bytes becomes two lowercase hex digits, so the result is 64
                // characters.
                hashString += string.Format ( "{0:x2}", x );
            }

            return hashString;
        }
    }
}
