// Stand-in for the maker's licence library (BralarexC.Funzioni), which no registry serves.
// It stands in for a licence server, so it always refuses: no key is known or valid, and none is made.
namespace BralarexC.Funzioni
{
    using System.Collections.Generic;

    public class applicazioneBralarex
    {
        public string Nome { get; set; }
        public string Versione { get; set; }
    }

    public enum tipoLIcenzaApp
    {
        demo
    }

    public class BralarexLicenseServer
    {
        /// <summary>
        /// The products this server knows: this program, with one version.
        /// </summary>
        public List<applicazioneBralarex> applicazioni { get; } = new List<applicazioneBralarex>
        {
            new applicazioneBralarex { Nome = "FromAzureBlobToAzureBlob", Versione = "1.0" }
        };

        /// <summary>
        /// The reference and the expiry day of a key; null, since no key is known.
        /// </summary>
        public string[] RecuperaDatiLicenza(string licenza)
        {
            return null;
        }

        public bool ControlloLicenza(string app, string licenza, string versione)
        {
            return false;
        }

        public string DammiTipoLicenza(string licenza)
        {
            return "";
        }

        /// <summary>
        /// Makes no key: the returned licence is empty.
        /// </summary>
        public string DammiUnaLicenza(string app, tipoLIcenzaApp tipo, int anni, int mesi, int giorni, string versione)
        {
            return "";
        }
    }
}
