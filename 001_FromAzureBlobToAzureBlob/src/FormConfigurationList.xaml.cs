/*
 * A window that lists stored source-to-destination server pairs and lets the user pick one or
 * delete one. The caller assigns ListaServerInDB and then calls SetBinding, which binds the list
 * and resets the selection state. Selecting a row with a positive id enables Select and Delete.
 * Select raises passaStringaId with that id as text and then closes the window. Delete removes the
 * entry only from the list in memory.
 */
namespace FromAzureBlobToAzureBlob
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// Interaction logic for FormConfigurationList.xaml
    /// </summary>
    public partial class FormConfigurationList : Window
    {
        private AzureToAzureServer selected = null;
        /// <summary>
        /// Holds the id of the last valid selection as text. An invalid selection disables Select
        /// but leaves this value unchanged.
        /// </summary>
        private string id = "";

        public List<AzureToAzureServer> ListaServerInDB { get; set; }

        private int selectedIndex = 0;

        public event CambiaStringa passaStringaId;

        public FormConfigurationList()
        {
            InitializeComponent();
            listView.ItemsSource = ListaServerInDB;
        }

        /// <summary>
        /// Clears the selection state, because after a rebind or a delete the previously selected
        /// row no longer applies.
        /// </summary>
        public void SetBinding()
        {
            listView.ItemsSource = ListaServerInDB;
            selected = null;
            btnSelect.IsEnabled = false;
            btnDElete.IsEnabled = false;
            selectedIndex = 0;
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedIndex = listView.SelectedIndex;
            selected = (AzureToAzureServer)listView.SelectedItem;
            // Rows with an id of zero or less, like no row, leave Select and Delete disabled.
            if (selected != null && selected.id > 0)
            {
                btnSelect.IsEnabled = true;
                btnDElete.IsEnabled = true;
                id = selected.id.ToString();
            }
            else
            {
                btnSelect.IsEnabled = false;
                btnDElete.IsEnabled = false;
            }
        }

        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            if (passaStringaId != null)
            {
                passaStringaId(this, new CambiaStringaEventArgs(id));
            }
            this.Close();
        }

        private void btnDElete_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult res = MessageBox.Show("Are you sure?", "Delete Confirmation", MessageBoxButton.YesNo);
            if (res == MessageBoxResult.Yes)
            {
                if (selected != null && selected.id > 0)
                {
                    foreach (AzureToAzureServer az in ListaServerInDB)
                    {
                        if (az.id == selected.id)
                        {
                            // The break right after Remove is needed, because continuing a foreach
                            // over a List that has changed would throw.
                            ListaServerInDB.Remove(az);
                            break;
                        }
                    }
                    SetBinding();
                    // A plain List raises no change notifications, so the view has to be refreshed
                    // by hand.
                    listView.Items.Refresh();
                }
            }
        }
    }
}
