/*
 * Creates and checks salted PBKDF2 password hashes stored as one string of the form
 * iterations:salt:hash, with salt and hash in base64. CreateHash draws a random salt, derives the
 * hash and joins the three fields. ValidatePassword splits a stored string, recomputes from the
 * entered password and compares bytes. Both go through ComputeHash, so the derivation must stay
 * the same for stored hashes to keep matching.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace TalviTo.Gen3.Database
{
    public class NanoPasswordHash
    {

        /// <summary>
        /// Cast to int and used as constants: salt and hash length in bytes, and the iteration
        /// count.
        /// </summary>
        enum HashInputTypes
        {
            BYTE_SIZE = 24,
            RNG_ITERATIONS = 10000,
        };

        /// <summary>
        /// Field positions in the colon-split stored string.
        /// </summary>
        enum HashKeyIndexType 
        {
            ITERATION_KEY_INDEX = 0,
            SALT_KEY_INDEX = 1,
            HASH_KEY_INDEX = 2,
        };

        // my recommend is a 24 byte salt should be used. Larger if the possiblity of collisions is high
        // the iteration count should be 10000 (ValidatePassword reads the count stored with each hash)
        public static string CreateHash(string pwd)
        {
            // Generate a random salt
            string hash = null;
            int size = (int)HashInputTypes.BYTE_SIZE;
            int iterations = (int)HashInputTypes.RNG_ITERATIONS;

            RNGCryptoServiceProvider csprng = new RNGCryptoServiceProvider();
            Byte[] salt = new Byte[size];
            csprng.GetBytes(salt);

            // Hash the password and encode the parameters
            byte[] hashBits = ComputeHash(pwd, salt, iterations, size);
            string saltAsString = Convert.ToBase64String(salt);
            string hashBitsAsString = Convert.ToBase64String(hashBits);
            // 24 bytes encode to 32 base64 characters without padding, giving "10000:<32
            // chars>:<32 chars>"; base64 never contains ':', so the split stays unambiguous.
            hash = string.Format("{0}:{1}:{2}", iterations, saltAsString, hashBitsAsString);

            return hash;
        }

        public static bool ValidatePassword(string userEnteredPwd, string storedHash)
        {
            HashKeyIndexType iterate = HashKeyIndexType.ITERATION_KEY_INDEX;
            HashKeyIndexType saltKey = HashKeyIndexType.SALT_KEY_INDEX;
            HashKeyIndexType hashKey = HashKeyIndexType.HASH_KEY_INDEX;
            char[] delimiter = new[]{':'};
            // Fewer than three fields makes the indexing below throw; a non-numeric count or bad
            // base64 throws FormatException.
            string[] hashKeySplitResult = storedHash.Split(delimiter);

            // Extract the parameters from the hash
            int iterations = Int32.Parse(hashKeySplitResult[(int)iterate]);
            byte[] saltBytes = Convert.FromBase64String(hashKeySplitResult[(int)saltKey]);
            byte[] hashBytes = Convert.FromBase64String(hashKeySplitResult[(int)hashKey]);

            // The output length comes from the stored hash, so hashes of other lengths still
            // validate.
            byte[] testHash = ComputeHash(userEnteredPwd, saltBytes, iterations, hashBytes.Length);

            return testHash.SequenceEqual(hashBytes);
        }

        private static byte[] ComputeHash(string password, byte[] salt, int iterationCount, int byteSize)
        {
            // The same password, salt and count always yield the same bytes, which lets validation
            // recompute.
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt);
            pbkdf2.IterationCount = iterationCount;
            return pbkdf2.GetBytes(byteSize);
        }
    }
}
