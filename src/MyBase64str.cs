using System;
using System.Text;

namespace g2sSysTrayApp
{
    /// <summary>
    /// Base64 of a text in the named encoding, as the key file stores an instance password.
    /// </summary>
    public class MyBase64str
    {
        private readonly Encoding encoding;

        public MyBase64str(string encodingName)
        {
            encoding = Encoding.GetEncoding(encodingName);
        }

        public string Encode(string text)
        {
            return Convert.ToBase64String(encoding.GetBytes(text));
        }

        public string Decode(string base64)
        {
            return encoding.GetString(Convert.FromBase64String(base64));
        }
    }
}
