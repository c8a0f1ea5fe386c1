using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;


namespace TalviTo.Gen3.Instrument
{
    /// <summary>
    /// Builds and checks seven-byte override codes: two bytes of day count, two bytes of instrument
    /// sequence number, a zero byte, a name checksum and a sum byte, sent as DES-encrypted Base64.
    /// </summary>
    internal class CryptographyHelper
    {
        static readonly byte[] DESKey = new byte[8] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        static readonly byte[] DESIv = new byte[8] { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

        /// <summary>
        /// Calculate the number of days form the date origin.
        /// </summary>
        /// <returns></returns>
        private static int DaysSinceOrigin()
        {
            DateTime origin = new DateTime(2000, 1, 1);
            // Counts whole days to today's local date, so the value changes at local midnight and
            // the time of day has no effect.
            int ret = (DateTime.Today - origin).Days;
            return ret;
        }
        

        static int GetInstrumentSequenceNum(string instrumentName)
        {
            var instr = instrumentName.Trim();
            // Trailing spaces are trimmed first so they don't hide the digits. Only trailing
            // digits count: "Unit 12" gives 12, while "12A", a name without digits, or a number
            // too large for int gives 0.
            var regex = Regex.Match(instr, @"\d+$");
            string snum = regex.Value;
            int num = 0;
            int.TryParse(snum, out num);
            return num;
        }


        static byte GetInstrumentNameChecksum(string instrumentName)
        {
            // Lower-casing makes the checksum ignore case, and the byte cast keeps the sum modulo
            // 256. For example, "ab" gives 97+98=195.
            var bytes = Encoding.ASCII.GetBytes(instrumentName.ToLower());
            return (byte)bytes.Sum(x => x);
        }
        

        /// <summary>
        /// Base64 padding and spaces are stripped from the code; DecryptDES puts the '=' back
        /// before decoding.
        /// </summary>
        static char[] codeTrim = new char[]{'=', ' '};
        private static string GetOverridePassword(string instrument, DateTime activeDay)
        {
           
            // get the number form the instrument name
            int instNum = GetInstrumentSequenceNum(instrument);
            // Only the first two bytes are kept, and the check reads them back with ToInt16, so
            // only sequence numbers 0 to 32767 round-trip.
            byte[] instSeqBts = BitConverter.GetBytes(instNum);

            // Today's day count is encoded; IsOverrideValid accepts the code only while today has
            // not passed that day.
            int dinceOrg = DaysSinceOrigin();
            byte[] dinceOrgBts = BitConverter.GetBytes(dinceOrg);

            // Seven bytes is one less than the 8-byte DES block, so the padding added by
            // EncryptDES fills exactly one block. Byte 4 stays zero.
            byte[] retBts = new byte[] { dinceOrgBts[0], dinceOrgBts[1], instSeqBts[0], instSeqBts[1], 0, 0, 0 };
            
            retBts[5] = GetInstrumentNameChecksum(instrument);

            // add all the bytes together to create a 7th checksum byte
            retBts[6] = (byte)retBts.Sum(x => x);

            // Eight encrypted bytes encode to 12 Base64 characters ending in one '='; after
            // trimming, 11 characters remain.
            string ret = CryptographyHelper.EncryptDES(retBts).Trim(codeTrim);

            // Be sure that the user can always enter the correct text as the pass. To do this, 
            // we replace the / char we don't allow with a % char that on the server will be checked for and replaced when 
            // this key is checked.
            return ret.Replace("/", "%");
        }


        internal static String EncryptDES(Byte[] data)
        {
            Byte[] result;
            // With the provider's default CBC mode and PKCS7 padding, 7 input bytes plus 1 padding
            // byte make one 8-byte block.
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                des.BlockSize = 64;
                ICryptoTransform enc = des.CreateEncryptor(DESKey, DESIv);

                // encrypt the data 1 byte less than the blocksize. 
                result = enc.TransformFinalBlock(data, 0, des.BlockSize / 8 - 1);
            }

            return Convert.ToBase64String(result);

        }


        internal static Byte[] DecryptDES(string encrypted)
        {
            try
            {
                // at times the system wants to use the reserved character "/" which cannot be passed as an 
                // argument, replace thise character with a % char that is unused. 
                string enText = encrypted.Replace("%", "/");

                // the length of the string to convert needs to be increased to a multiple of 3
                while (enText.Length % 3 != 0)
                {
                    // An 11-character code gets one '=' and becomes the 12 characters that one
                    // 8-byte block encodes to.
                    enText = enText + '=';
                }

                Byte[] des64Decrypt = Convert.FromBase64String(enText);
                // Anything other than exactly one cipher block is rejected with an empty array,
                // the same result as a decode failure.
                if (des64Decrypt.Length != 8)
                    return new Byte[0];
                Byte[] result;
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    des.BlockSize = 64;

                    ICryptoTransform dec = des.CreateDecryptor(DESKey, DESIv);
                    // Removing the padding from a code made by GetOverridePassword leaves 7 bytes.
                    // A corrupt code that fails the padding check throws, and the catch below
                    // returns an empty array.
                    result = (dec.TransformFinalBlock(des64Decrypt, 0, des64Decrypt.Length));
                }
                return result;
            }
            catch (Exception)
            {
                // Every exception ends here, so callers see failure only as an empty array.
                return new Byte[0];
            }

        }


        /// <summary>
        /// Validate the new key against the instrument name.  The new key has a encrypted number that is the
        /// sequence number of the instrument.
        /// </summary>
        /// <param name="cryptedString"></param>
        /// <param name="instrument"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        internal static bool IsOverrideValid(string cryptedString, string instrument, out string error)
        {
            // Error is changed only on failure, so it is empty whenever the method returns true.
            error = String.Empty;

            if (String.IsNullOrEmpty(cryptedString))
            {
                error = "Password cannot be empty.";
                return false;
            }
   
            try
            {
                byte[] decBytes = DecryptDES(cryptedString);

                if (decBytes.Length == 0)
                {
                    error = "No bytes decrypted.";
                    return false;
                }

                // Seven bytes is the payload length that GetOverridePassword produces.
                if (decBytes.Length != 7)
                {
                    error = "Wrong number of bytes decrypted.";
                    return false;
                }

                // test the date from the new key.
                try
                {
                    // The code stays valid through the day it encodes. ToInt16 sign-extends, so
                    // day counts above 32767 read back as negative. Bytes 4 and 6 are not checked.
                    int dateBytes = BitConverter.ToInt16(decBytes, 0);
                    int activeDays = DaysSinceOrigin();
                    if (activeDays > dateBytes)
                    {
                        error =  "Bad date range.";
                        return false;
                    }


                    // Only the low 16 bits, sign-extended, are compared with the full number
                    // parsed from the name.
                    int decInstNum = BitConverter.ToInt16(decBytes, 2);
                    int instSeqNum = GetInstrumentSequenceNum(instrument);
                    if (decInstNum != instSeqNum)
                    {
                        error = "Bad instrument sequence number.";
                        return false;
                    }

                    // The name checksum ties the code to this instrument name, ignoring case.
                    var decString = decBytes[5];
                    byte debug = GetInstrumentNameChecksum(instrument);
                    if (decString != debug)
                    {
                        error = "Bad instrument name checksum.";
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    error = "Decryption failed: " + ex.Message;
                    return false;
                }
            }
            catch (Exception ex)
            {
                error = "Decryption failed: " + ex.Message;
                return false;
            }
        }
    }
}
