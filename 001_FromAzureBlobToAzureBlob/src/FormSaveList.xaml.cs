/*
 * Window that writes the typed description onto a caller-supplied server configuration, passes it
 * to passaConfig subscribers, then closes.
 */
using System.Windows;
using System.Windows.Controls;
using Bralarex.Function;

namespace FromAzureBlobToAzureBlob
{
    /// <summary>
    /// Logica di interazione per formSaveList.xaml
    /// </summary>
    public partial class FormSaveList : Window
    {
        public FormSaveList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be assigned before the button is clicked, because the click handler writes into it
        /// directly.
        /// </summary>
        public AzureToAzureServer configuration
        {
            get;set;
        }
        public event DelegatoPassaConfigurazione passaConfig;

        private void button_Click(object sender, RoutedEventArgs e)
        {
            configuration.description = textBox.Text;
            // With no subscribers the description still lands on the object and the window still
            // closes.
            if (passaConfig != null)
            {
                passaConfig(this, new DelegatoPassaConfigurazioneEventArgs(configuration));
            }
            this.Close();
        }
    }
}
