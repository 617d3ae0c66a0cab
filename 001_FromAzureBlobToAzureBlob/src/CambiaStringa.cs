/*
 * Declares another delegate with the EventHandler shape: sender and plain EventArgs.
 */
using System;


namespace FromAzureBlobToAzureBlob
{
    public delegate void CambiaStringa(Object sender, EventArgs e);
}
