/*
 * Event data that carries one string in Valore, which can still be changed after construction.
 */
namespace FromAzureBlobToAzureBlob
{
    using System;

    public class CambiaStringaEventArgs : EventArgs
    {
        public string Valore { get; set; }

        public CambiaStringaEventArgs(string value)
        {
            Valore = value;
        }
    }
}
