/*
 * Turns a password into a fixed-length hexadecimal digest string.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using SimpleTaskManager.Domain.Entities;
using SimpleTaskManager.Domain.Abstract;

namespace SimpleTaskManager.Domain.Concrete
{
    public class SHA1PasswordEncrypter : IPasswordEncrypter
    {
        public string HashPassword(string password)
        {
            SHA1Managed sha = new SHA1Managed();
            UnicodeEncoding encoding = new UnicodeEncoding();

            // UnicodeEncoding yields UTF-16 little-endian bytes, two per character; a null
            // password throws here.
            byte[] rawData = encoding.GetBytes(password);

            byte[] hash = sha.ComputeHash(rawData);

            string str = string.Empty;

            // Each of the 20 hash bytes becomes two lowercase hex digits, e.g. 10 gives "0a", for
            // 40 characters.
            foreach (byte b in hash)
            {
                str += String.Format("{0:x2}", b);
            }

            return str;
        }
    }
}
