using System.Text;

namespace Briteto
{
    public static class Crypt
    {
        /// <summary>
        /// XORs every character with the key: applying it twice with the same key gives back the text.
        /// </summary>
        public static string SimpleXOREncryptionDecryption(string text, int key)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                result.Append((char)(text[i] ^ key));
            }
            return result.ToString();
        }
    }
}
