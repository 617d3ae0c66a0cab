using System.Windows;

namespace FromAzureBlobToAzureBlob
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
