using System.IO;
using System.Security.Cryptography;

namespace WelnoTix.Base
{
    /// <summary>
    /// An RSA key pair of GlobalDefs.ASYMMETRIC_KEY_SIZE bits kept in the named key container: the
    /// first use creates the pair, later uses load the same one.
    /// </summary>
    public class RSAKeyPair
    {
        private readonly RSACryptoServiceProvider m_Rsa;

        public RSAKeyPair(string containerName)
        {
            CspParameters csp = new CspParameters();
            csp.KeyContainerName = containerName;
            m_Rsa = new RSACryptoServiceProvider(GlobalDefs.ASYMMETRIC_KEY_SIZE, csp);
            m_Rsa.PersistKeyInCsp = true;
            PublicKey = new RSAPubkey(m_Rsa);
        }

        public RSAPubkey PublicKey { get; private set; }

        /// <summary>
        /// Decrypts len bytes from startPos, one GlobalDefs.ASYMMETRIC_BLOCK_SIZE block at a time,
        /// as RSAPubkey.Encrypt wrote them.
        /// </summary>
        public byte[] Decrypt(byte[] enc, int startPos, int len)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                for (int pos = startPos; pos < startPos + len; pos += GlobalDefs.ASYMMETRIC_BLOCK_SIZE)
                {
                    byte[] block = new byte[GlobalDefs.ASYMMETRIC_BLOCK_SIZE];
                    System.Array.Copy(enc, pos, block, 0, block.Length);
                    byte[] clear = m_Rsa.Decrypt(block, false);
                    ms.Write(clear, 0, clear.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
