/*
 * Pairs a handler delegate with an EventArgs subclass that carries one AzureToAzureServer record
 * to handlers.
 */
using System;


namespace FromAzureBlobToAzureBlob
{
    /// <summary>
    /// The parameter is plain EventArgs, so handlers must cast to
    /// DelegatoPassaConfigurazioneEventArgs to reach conf.
    /// </summary>
    public delegate void DelegatoPassaConfigurazione(Object sender, EventArgs e);
    public class DelegatoPassaConfigurazioneEventArgs : EventArgs
    {
        public AzureToAzureServer conf { get; set; }

        public DelegatoPassaConfigurazioneEventArgs(AzureToAzureServer c)
        {
            conf = c;
        }
    }
}
