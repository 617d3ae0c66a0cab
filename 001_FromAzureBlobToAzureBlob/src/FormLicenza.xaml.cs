/*
 * A window that checks a license key as it is typed. It can save the key into the license XML file
 * or open a window to request a key. Each text change runs Controlla, which looks the key up,
 * compares its expiry with today, shows the result and raises LicenzaValida with true only for an
 * unexpired key. Callers normally use Controlla(licenza, a) to fill in both the key and the
 * application. The application's name and version are needed for the request and for finding the
 * XML entry to replace. NomeFileLicenzaCompleto must be set before saving.
 */
namespace FromAzureBlobToAzureBlob
{
    using BralarexC.Funzioni;
    using Bralarex.TimeFunction.Port;
    using System;
    using System.Linq;
    using System.Xml;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for FormLicenza.xaml
    /// </summary>
    public partial class FormLicenza : Window
    {
        private BralarexLicenseServer server = new BralarexLicenseServer();
        private TimeClass TC = new TimeClass();
        private applicazioneBralarex myapp = null;

        /// <summary>
        /// This field is static, so at most one request window is tracked across all FormLicenza
        /// instances. Its Closed handler clears the field, so the next click builds a new window.
        /// </summary>
        public static FormAskLicense formask;
        public string NomeFileLicenzaCompleto { get; set; }

        public event CambiaBoleano LicenzaValida;

        public FormLicenza()
        {
            InitializeComponent();
        }

        private void txtLicenza_TextChanged(object sender, TextChangedEventArgs e)
        {
            Controlla();
        }

        public void Controlla(string licenza, applicazioneBralarex a = null)
        {
            // Setting Text fires TextChanged when the text differs, so the check may run once here
            // and again below after myapp is set. LicenzaValida listeners can therefore receive
            // two events.
            txtLicenza.Text = licenza;
            if (a != null)
            {
                myapp = a;
                txtSosftware.Text = a.Nome;
                txtVersione.Text = a.Versione;
            }
            Controlla();
        }

        public void Controlla()
        {
            string key = txtLicenza.Text.Trim();
            // Element 0 is shown as the key's reference. Element 1 is read as the expiry, in the
            // same integer date form that TC.MathDateNow returns.
            string[] licenzaTemporaneaomenu = server.RecuperaDatiLicenza(key);
            int dataScadenzaInt = 0;
            bool br = false;
            string riferimento = "";
            if (licenzaTemporaneaomenu != null && licenzaTemporaneaomenu.Length > 0)
            {
                try
                {
                    // A missing or non-numeric expiry falls into the catch and leaves the expiry
                    // at 0, which is below today's value. The key is then reported as expired,
                    // with an empty reference if element 0 was not read.
                    dataScadenzaInt = Convert.ToInt32(licenzaTemporaneaomenu[1]);
                    riferimento = licenzaTemporaneaomenu[0];
                }
                catch
                {
                    labelRiepilogo.Text = "";
                }
                if (dataScadenzaInt < TC.MathDateNow())
                {
                    labelRiepilogo.Text = "License Key Expired (" + riferimento + ")";
                    labelRiepilogo.Foreground = Brushes.OrangeRed;
                }
                else
                {
                    labelRiepilogo.Text = "Date Expiration ";
                    labelRiepilogo.Text += " ";
                    labelRiepilogo.Text += "License Key(" + riferimento + ")";
                    labelRiepilogo.Text += " : ";
                    labelRiepilogo.Text += TC.DammiDateTime(dataScadenzaInt).ToLongDateString();
                    labelRiepilogo.Foreground = Brushes.Teal;
                    br = true;
                }
                // Save is enabled for any key that was found, whether expired or not. Only the
                // event reports validity.
                btnSaveLicense.IsEnabled = true;
            }
            else
            {
                labelRiepilogo.Text = "License Key : no information found";
                labelRiepilogo.Foreground = Brushes.Yellow;
                btnSaveLicense.IsEnabled = false;
            }

            if (LicenzaValida != null)
            {
                LicenzaValida(this, new CambiaBoleanoEventArgs(br));
            }
        }

        private void btnSaveLicense_Click(object sender, RoutedEventArgs e)
        {
            AggiornaFileConfigXml(NomeFileLicenzaCompleto, txtLicenza.Text);
            this.Close();
        }

        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnAskLicense_Click(object sender, RoutedEventArgs e)
        {
            if (formask == null)
            {
                formask = new FormAskLicense();
            }
            formask.Closed += (a, ss) => { formask = null; };
            if (formask.WindowState == WindowState.Minimized)
                formask.WindowState = WindowState.Normal;
            formask.myapp = myapp;
            formask.chiavelicenza = txtLicenza.Text;
            formask.Show();
            formask.Activate();
        }

        public virtual void AggiornaFileConfigXml(string nomefile, string licenza)
        {
            // The save button calls this method before Close, while the window is still loaded.
            if (this != null && this.IsLoaded)
            {
                XmlDocument doc = new XmlDocument();

                try
                {
                    doc.Load(nomefile);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }

                XmlElement root = doc.DocumentElement;
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.Name == "Application")
                    {
                        try
                        {
                            string dati = node.Attributes["name"].Value.ToString();
                            // Entries are matched on name and trimmed version. A missing attribute
                            // or a null myapp throws inside the try, the node is skipped, and
                            // nothing is saved.
                            if (dati == myapp.Nome && node.Attributes["version"].Value.ToString().Trim() == myapp.Versione.Trim())
                            {
                                XmlNode nuovonodo = doc.CreateElement("Application");
                                nuovonodo.InnerText = licenza;
                                XmlAttribute attName = doc.CreateAttribute("name");
                                attName.Value = myapp.Nome;
                                XmlAttribute attVer = doc.CreateAttribute("version");
                                attVer.Value = myapp.Versione;
                                nuovonodo.Attributes.Append(attName);
                                nuovonodo.Attributes.Append(attVer);
                                // Only the first matching entry is replaced and saved. The break
                                // also stops the foreach, which must not continue after ChildNodes
                                // has changed. With no match, the file is left as it was.
                                root.ReplaceChild(nuovonodo, node);
                                doc.Save(nomefile);
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
