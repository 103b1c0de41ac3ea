using System;
using System.Security.Cryptography;

namespace WelnoTix.Base
{
    /// <summary>
    /// The public half of an RSA key: encrypts with PKCS#1 v1.5 padding and checks SHA-1 signatures.
    /// Unpack reads a key sent as a CryptoAPI public key blob.
    /// </summary>
    public class RSAPubkey
    {
        private readonly RSACryptoServiceProvider m_Rsa;

        internal RSAPubkey(RSACryptoServiceProvider rsa)
        {
            m_Rsa = rsa;
        }

        public static RSAPubkey Unpack(byte[] data, int offset)
        {
            byte[] blob = new byte[data.Length - offset];
            Array.Copy(data, offset, blob, 0, blob.Length);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportCspBlob(blob);
            return new RSAPubkey(rsa);
        }

        /// <summary>
        /// Encrypts len bytes from startPos, GlobalDefs.ASYMMETRIC_UNENC_BLOCK_SIZE bytes at a time,
        /// into blocks of GlobalDefs.ASYMMETRIC_BLOCK_SIZE bytes.
        /// </summary>
        public byte[] Encrypt(byte[] data, int startPos, int len)
        {
            int blocks = (len + GlobalDefs.ASYMMETRIC_UNENC_BLOCK_SIZE - 1) / GlobalDefs.ASYMMETRIC_UNENC_BLOCK_SIZE;
            byte[] enc = new byte[blocks * GlobalDefs.ASYMMETRIC_BLOCK_SIZE];
            for (int i = 0; i < blocks; i++)
            {
                int count = Math.Min(GlobalDefs.ASYMMETRIC_UNENC_BLOCK_SIZE, len - i * GlobalDefs.ASYMMETRIC_UNENC_BLOCK_SIZE);
                byte[] chunk = new byte[count];
                Array.Copy(data, startPos + i * GlobalDefs.ASYMMETRIC_UNENC_BLOCK_SIZE, chunk, 0, count);
                byte[] block = m_Rsa.Encrypt(chunk, false);
                Array.Copy(block, 0, enc, i * GlobalDefs.ASYMMETRIC_BLOCK_SIZE, block.Length);
            }
            return enc;
        }

        public bool ValidateSignature(byte[] data, byte[] signature)
        {
            return m_Rsa.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
        }
    }
}
