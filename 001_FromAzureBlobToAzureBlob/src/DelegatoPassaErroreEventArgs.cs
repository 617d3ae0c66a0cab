/*
 * Carries an error flag and its message to handlers as EventArgs; the constructor fixes both and
 * they are exposed read-only.
 */
using System;


namespace FromAzureBlobToAzureBlob
{
    public class DelegatoPassaErroreEventArgs : EventArgs
    {
        private bool errore = false;
        private String serrore = "";
        private String company = "";
        /// <summary>
        /// Stores the arguments as given, so passing null replaces the empty default and Serrore
        /// then returns null.
        /// </summary>
        public DelegatoPassaErroreEventArgs(bool errore, String s_errore)
        {
            this.errore = errore;
            this.serrore = s_errore;
        }

        public bool Errore
        {
            get
            {
                return errore;
            }
        }
        public string Serrore
        {
            get
            {
                return serrore;
            }
        }
    }
}
