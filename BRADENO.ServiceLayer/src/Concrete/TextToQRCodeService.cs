using System;
using System.Text;
using NLog;

namespace BRADENO.ServiceLayer.Concrete
{
    public class TextToQRCodeService
    {
        protected readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Constructors

        public TextToQRCodeService()
        {
        }

        #endregion //Constructors

        #region Methods

        #region IDisposable Members

        /// <summary>
        /// Publicly-visible, parameterless dispose method.
        /// For deterministic release of resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); //Finalization is now unnecessary.
        }

        /// <summary>
        /// For those who are coming from other Managed environment (Java et. al).
        /// Allows for similar construct as, the universal "try-catch-finally" block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion //IDisposable Members

        #region TextToQRCodeService Members

        /// <summary>
        /// XORs each character with the key repeated cyclically; applying it again with the same
        /// key restores the text. Empty text returns an empty string, but an empty key with
        /// non-empty text throws DivideByZeroException.
        /// </summary>
        public static string EncryptOrDecrypt(string text, string key)
        {
            var result = new StringBuilder();
            for (int c = 0; c < text.Length; c++)
            {
                char character = text[c];
                int keyIndex = c % key.Length;
                uint iK = key[keyIndex];
                // Both operands fit in 16 bits, so the cast keeps every bit, e.g. 'A' (0x41) ^ 'K'
                // (0x4B) = 0x0A.
                char encryptedChar = (char)(character ^ iK);
                result.Append(encryptedChar);
            }

            return result.ToString();
        }

        #endregion //TextToQRCodeService Members

        #endregion //Methods
    }
}
