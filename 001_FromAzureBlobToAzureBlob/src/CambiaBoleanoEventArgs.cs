/*
 * Event data that carries one read-only boolean, Valore, which is set once in the constructor.
 */
namespace FromAzureBlobToAzureBlob
{

    using System;

    public class CambiaBoleanoEventArgs : EventArgs
    {
        private bool bValore;
        public CambiaBoleanoEventArgs(bool value)
        {
            bValore = value;
        }

        public bool Valore
        {
            get { return bValore; }
        }
    }
}
