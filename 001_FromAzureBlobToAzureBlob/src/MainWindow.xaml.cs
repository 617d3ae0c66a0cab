/*
 * Copies every blob from one storage container to another across two storage accounts. It also
 * keeps saved pairs of source and destination settings, and runs a license check that gates the
 * Copy button. Copia reads the text boxes, builds two connection strings, checks that both
 * containers exist and hands them to CopyBlobs. CopyBlobs starts a server-side copy for each blob
 * missing at the destination, and PrintTaskProgress polls each copy until it ends. The two share
 * static counters, and whichever counts the last source file writes the summary and re-enables the
 * Copy button. UpdateProgressBar, UpdateButtonCopyState and WriteOutputTextBox marshal UI updates
 * to the dispatcher when called from another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace FromAzureBlobToAzureBlob
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Counters shared by CopyBlobs and PrintTaskProgress for one run; being static, they are
        /// shared by every MainWindow instance. CopyBlobs resets them at the start of each run, and
        /// a run is over when FileCopiati plus FileNonCopiati equals FileSorgente.
        /// </summary>
        private static int FileCopiati = 0;
        private static int FileNonCopiati = 0;
        private static int FileSorgente = 0;
        /// <summary>
        /// Filled only in a summary block, by counting the destination container's listing after
        /// the last file has been counted.
        /// </summary>
        private static int FileDestinazione = 0;
        /// <summary>
        /// Number of finished files shown by the progress bar; CopyBlobs resets it to 0 and each
        /// finished file raises it by one with Interlocked.
        /// </summary>
        private static int iprogressbar = 0;
        /// <summary>
        /// Holds the saved configurations in ListaServerInDB; loaded in the constructor and written
        /// back in Window_Closing, so edits made by Save stay in memory until the window closes.
        /// </summary>
        public FromAzureToAzureConfig fileconfig;
        /// <summary>
        /// Id of the configuration loaded into the text boxes; 0 means none, which makes Save open
        /// the naming window instead of updating an entry.
        /// </summary>
        public int idConfiguration { get; set; }
        /// <summary>
        /// Copies of the text box values, taken by Copia at the start of each run.
        /// </summary>
        private string sorgenteStorageName = "";
        private string sorgenteStorageKey = "";
        private string sorgenteBlobName = "";
        private string destinazioneStorageName = "";
        private string destinazioneStorageKey = "";
        private string destinazioneBlobName = "";
        /// <summary>
        /// Copia overwrites both strings with the typed account names and keys before parsing, so
        /// these initial values are never parsed.
        /// </summary>
        private string FromAccountConnectionString = "DefaultEndpointsProtocol=https;AccountName=;AccountKey=";
        private string ToAccountConnectionString = "DefaultEndpointsProtocol=https;AccountName=;AccountKey=";

        /// <summary>
        /// One shared instance per child window; a Closed handler sets the field back to null so
        /// the next request creates a new window.
        /// </summary>
        public static FormConfigurationList FormLista;
        public static FormSaveList FormSave;

        /// <summary>
        /// Used as the configuration store name, to pick this application's license entry, in the
        /// license file name and as the row key of the usage record.
        /// </summary>
        private string appNameForConfig = "FromAzureBlobToAzureBlob";


        public static FormLicenza LicenseForm;
        /// <summary>
        /// License service object, created in CaricaDatiLicenza and used by ControlloLicenza and
        /// CreaFileLicenzaXml.
        /// </summary>
        private BralarexC.Funzioni.BralarexLicenseServer server { get; set; }
        /// <summary>
        /// License text read from the license file by LeggiFileLicenzaXml; it is also sent with the
        /// usage record.
        /// </summary>
        public string LicenzaStringa { get; set; }
        /// <summary>
        /// File version of the executing assembly, set by ControllaNuovaVersione and sent with the
        /// usage record.
        /// </summary>
        private string versionLocale = "";

        /// <summary>
        /// Order matters: the configuration store is loaded before anything reads fileconfig, and
        /// versionLocale is set here before Window_Loaded starts LogSuAzure. CaricaDatiLicenza
        /// disables the Copy button and may open the license window before this window is shown.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            idConfiguration = 0;
            fileconfig = new FromAzureToAzureConfig();
            fileconfig.Config(appNameForConfig);
            ControllaNuovaVersione();

            CaricaDatiLicenza();
            
            txtOutput.Text = "";
        }

       

        /// <summary>
        /// This application's entry with the highest version in the license service's list, picked
        /// in CaricaDatiLicenza; its Nome and Versione are matched against the license file.
        /// </summary>
        private BralarexC.Funzioni.applicazioneBralarex myapp = null;

        /// <summary>
        /// The Copy button is disabled before the run so a second click cannot start another run
        /// over the same static counters; Copia, CopyBlobs or PrintTaskProgress turn it back on.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            UpdateButtonCopyState(false);

            Copia();

        }

        /// <summary>
        /// async void so the click handler returns at once. Steps run on the UI thread: check the
        /// six text fields, parse both connection strings, check both containers exist, then start
        /// CopyBlobs. Each stage collects its messages in output and writes them before the next
        /// stage.
        /// </summary>
        private async void Copia()
        {
            txtOutput.Text = "";
            string output = "";
            sorgenteStorageName = this.txtSourceStorageName.Text;
            sorgenteStorageKey = this.txtSourceStorageKey.Text;

            sorgenteBlobName = this.txtSourceBlobName.Text;

            destinazioneStorageName = this.txtDestStorageName.Text;
            destinazioneStorageKey = this.txtDestStorageKey.Text;

            destinazioneBlobName = this.txtDestBlobName.Text;


            // All six fields must be non-empty; otherwise nothing is contacted and only the
            // missing-data message is written.
            if (!(string.IsNullOrEmpty(sorgenteStorageName)
                || string.IsNullOrEmpty(sorgenteStorageKey)
                || string.IsNullOrEmpty(sorgenteBlobName)
                || string.IsNullOrEmpty(destinazioneStorageName)
                || string.IsNullOrEmpty(destinazioneStorageKey)
                || string.IsNullOrEmpty(destinazioneBlobName)))
            {
                // Example: account name acct and key K give
                // DefaultEndpointsProtocol=https;AccountName=acct;AccountKey=K.
                FromAccountConnectionString = "DefaultEndpointsProtocol=https;AccountName=" + sorgenteStorageName + ";AccountKey=" + sorgenteStorageKey;
                ToAccountConnectionString = "DefaultEndpointsProtocol=https;AccountName=" + destinazioneStorageName + ";AccountKey=" + destinazioneStorageKey;

                Microsoft.WindowsAzure.Storage.CloudStorageAccount fromAccount = null;
                Microsoft.WindowsAzure.Storage.CloudStorageAccount toAccount = null;

                bool okSorgente = false;
                bool okDestinazione = false;

                // The catches map parse failures to messages. ArgumentNullException derives from
                // ArgumentException, so its catch must stay before the general one. A failure
                // leaves okSorgente false but does not stop the second parse.
                try
                {
                    // Parse only reads the string and makes no request, so Source Connected means
                    // the string is well formed, not that the account answered.
                    fromAccount = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(FromAccountConnectionString);
                    okSorgente = true;
                    output = output + "Source Connected." + Environment.NewLine;
                }
                catch (ArgumentNullException ane)
                {
                    output = output + "connectionString is null or empty" + Environment.NewLine;
                }
                catch (FormatException fe)
                {
                    output = output + "connectionString is not a valid connection string" + Environment.NewLine;
                }
                catch (ArgumentException ae)
                {
                    output = output + "connectionString cannot be parsed" + Environment.NewLine;
                }

                // The destination is parsed even when the source failed, so both problems are
                // reported in one pass.
                try
                {
                    toAccount = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(ToAccountConnectionString);
                    okDestinazione = true;
                    output = output + "Destination Connected." + Environment.NewLine;
                }
                catch (ArgumentNullException ane)
                {
                    output = output + "connectionString is null or empty" + Environment.NewLine;
                }
                catch (FormatException fe)
                {
                    output = output + "connectionString is not a valid connection string" + Environment.NewLine;
                }
                catch (ArgumentException ae)
                {
                    output = output + "connectionString cannot be parsed" + Environment.NewLine;
                }
                // Running WriteOutputTextBox on a pool thread sends it down the Dispatcher.Invoke
                // path, which adds a line break after the text; the await then resumes on the UI
                // thread.
                await Task.Run(() => {

                    WriteOutputTextBox(output);
                });

                output = "";
                Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer fromContainer = null;
                Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer toContainer = null;

                // Both operands are plain bools, so the non-short-circuit & gives the same result
                // as &&.
                if (okSorgente & okDestinazione)
                {
                    // Clients are created only when both strings parsed, since fromAccount or
                    // toAccount is null otherwise.
                    Microsoft.WindowsAzure.Storage.Blob.CloudBlobClient fromClient = fromAccount.CreateCloudBlobClient();
                    Microsoft.WindowsAzure.Storage.Blob.CloudBlobClient toClient = toAccount.CreateCloudBlobClient();


                    try
                    {
                        // Exists sends a request, so a wrong account name or key first shows up
                        // here. Any exception, not only a missing container, is reported as Source
                        // blob not found. The text box value is used as a container name.
                        if (fromClient.GetContainerReference(sorgenteBlobName).Exists())
                        {
                            fromContainer = fromClient.GetContainerReference(sorgenteBlobName);
                            output = output + "Source blob found." + Environment.NewLine;
                        }
                        else
                        {
                            okSorgente = false;
                            output = output + "Source blob not found." + Environment.NewLine;
                        }
                    }
                    catch
                    {
                        okSorgente = false;
                        output = output + "Source blob not found." + Environment.NewLine;
                    }

                    try
                    {
                        // Same check for the destination container; it runs even when the source
                        // check failed, so both results are listed.
                        if (toClient.GetContainerReference(destinazioneBlobName).Exists())
                        {
                            toContainer = toClient.GetContainerReference(destinazioneBlobName);
                            output = output + "Destination blob found." + Environment.NewLine;
                        }
                        else
                        {
                            okDestinazione = false;
                            output = output + "Destination blob not found." + Environment.NewLine;
                        }
                    }
                    catch
                    {
                        okDestinazione = false;
                        output = output + "Destination blob not found." + Environment.NewLine;
                    }

                }
                else
                {
                    // Each early exit after validation re-enables the Copy button itself.
                    // Otherwise only CopyBlobs, for an empty source, and the summary code in
                    // CopyBlobs and PrintTaskProgress do so.
                    output = output + "ERROR." + Environment.NewLine;
                    WriteOutputTextBox(output);
                    UpdateButtonCopyState(true);
                    return;
                }

                await Task.Run(() => {

                    WriteOutputTextBox(output);
                });

                output = "";

                if (okSorgente & okDestinazione)
                {
                    // CopyBlobs is async void, so Copia resumes once CopyBlobs reaches its first
                    // await. The Copy button stays disabled until a summary block, or CopyBlobs for
                    // an empty source, re-enables it.
                    CopyBlobs(fromContainer, toContainer);
                }
                else
                {
                    // Reached when either container was missing or its check threw; the messages
                    // from the checks were already written above.
                    output = output + "ERROR." + Environment.NewLine;
                    WriteOutputTextBox(output);
                    UpdateButtonCopyState(true);
                    return;
                }

                // On the success path output is still empty here, so this write and the final one
                // add blank lines to the output box.
                await Task.Run(() => {

                    WriteOutputTextBox(output);
                });

                output = "";
            }
            else
            {
                // The button is re-enabled at once because no copy was started; the final Task.Run
                // below writes this message.
                output = output + "ERROR. MISSING CONFIGURATION DATA" + Environment.NewLine;
                UpdateButtonCopyState(true);
            }

            await Task.Run(() => {

                WriteOutputTextBox(output);
            });


        }



        /// <summary>
        /// Runs on the UI thread after Copia, and each await of Task.Run resumes there. It resets
        /// the shared counters, takes a read signature for the source container and lists every
        /// source blob. For each blob it either starts a copy or counts the blob as skipped.
        /// </summary>
        public async void CopyBlobs(Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer srcContainer, Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer destContainer)
        {
            myprogressbar.Value = 0;
            FileCopiati = 0;
            FileNonCopiati = 0;
            FileSorgente = 0;
            FileDestinazione = 0;

            string output = "";



            // The destination account reads the source through a URI, so a read-only signature on
            // the source container is appended to each source blob URI. It is made once per run
            // and expires 24 hours later.
            string blobToken = GetOneDayReadToken(srcContainer);

            // An empty prefix with flat listing returns every blob in the container, including
            // those under virtual folders, with no directory entries.
            var srcBlobList = srcContainer.ListBlobs("", true);
            // Maximum equals the number of source files, so each finished file moves the bar one
            // step.
            myprogressbar.Maximum = srcBlobList.Count();
            FileSorgente = srcBlobList.Count();
            iprogressbar = 0;

            // With an empty source container the loop body never runs, so neither summary block
            // runs and the Copy button is re-enabled here.
            if (FileSorgente == 0)
            {
                UpdateButtonCopyState(true);
            }
            foreach (var src in srcBlobList)
            {
                // The flat listing gives only blobs: block, page and append blobs are all copied,
                // each as a blob of its own type.
                var srcBlob = src as Microsoft.WindowsAzure.Storage.Blob.CloudBlob;


                // References are rebuilt by name from each container and the target keeps the same
                // name, so a source blob folder/a.txt becomes folder/a.txt in the destination.
                var sourceBlob = srcContainer.GetBlobReference(srcBlob.Name);
                var targetBlob = destContainer.GetBlobReference(srcBlob.Name);

                // A blob already present at the destination is skipped and never overwritten,
                // whatever its content.
                if (!BlobExists(targetBlob))
                {
                    // StartCopy only asks the service to begin a server-side copy and returns
                    // before the data has moved; PrintTaskProgress tracks it through the
                    // destination blob's CopyState.
                    targetBlob.StartCopy(new Uri(sourceBlob.Uri.AbsoluteUri + blobToken));

                    // PrintTaskProgress is async void, so this Task.Run completes when it reaches
                    // its first await, not when the copy ends. The loop then moves on, and several
                    // copies can be polled at once on pool threads.
                    await Task.Run(() => {

                        PrintTaskProgress(destContainer, srcBlob.Name);


                    });






                }
                else
                {
                    // A skipped file counts as finished at once, both for the bar and as not
                    // copied.
                    System.Threading.Interlocked.Increment(ref iprogressbar);

                    System.Threading.Interlocked.Increment(ref FileNonCopiati);

                    await Task.Run(() => {

                        WriteOutputTextBox("not copied : " + sourceBlob.Uri.AbsoluteUri);
                    });

                    await Task.Run(() => {

                        UpdateProgressBar(iprogressbar);
                    });
                    // The summary runs in whichever path counts the last file: here for a skipped
                    // file, and in PrintTaskProgress for a copied or failed one. For a source that
                    // is not empty, it is the only place that re-enables the Copy button.
                    if (FileCopiati + FileNonCopiati == FileSorgente)
                    {
                        // The destination is counted after the last file, so the count includes
                        // blobs that were there before the run.
                        var destBlobList = destContainer.ListBlobs("", true);

                        FileDestinazione = destBlobList.Count();


                        output = "";
                        output = output + "**************************" + Environment.NewLine;
                        output = output + "SOURCE FILE NUMBER: " + FileSorgente.ToString() + Environment.NewLine;
                        output = output + "COPIED FILE NUMBER: " + FileCopiati.ToString() + Environment.NewLine;
                        output = output + "NOT COPIED FILE NUMBER: " + FileNonCopiati.ToString() + Environment.NewLine;
                        output = output + "DESTINATION FILE NUMBER: " + FileDestinazione.ToString() + Environment.NewLine;

                        await Task.Run(() => {

                            WriteOutputTextBox(output);
                        });

                        await Task.Run(() => {

                            // Resetting the bar to 0 marks the end of the run.
                            UpdateProgressBar(0);
                        });

                        await Task.Run(() => {

                            UpdateButtonCopyState(true);
                        });
                    }
                }
            }



        }

        /// <summary>
        /// Get a read token for the container, that's good for one day
        /// </summary>
        public static string GetOneDayReadToken(Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer container)
        {
            // The policy is passed inline rather than named from a stored policy on the container;
            // expiry is in UTC, 24 hours from now, with read permission only.
            var adHocSAS = new Microsoft.WindowsAzure.Storage.Blob.SharedAccessBlobPolicy()
            {
                SharedAccessExpiryTime = DateTime.UtcNow.AddHours(24),
                Permissions = Microsoft.WindowsAzure.Storage.Blob.SharedAccessBlobPermissions.Read
            };

            // The SDK returns the signature as a query string starting with ?, which is why
            // CopyBlobs can append it straight to the source blob's absolute URI.
            return container.GetSharedAccessSignature(adHocSAS);
        }

        /// <summary>
        /// CheckAccess is true on the window's dispatcher thread. From any other thread the update
        /// goes through Dispatcher.Invoke, which blocks until the UI thread has run it.
        /// </summary>
        public void UpdateProgressBar(int value)
        {
            if (CheckAccess())
            {
                // UI thread

                myprogressbar.Value = value;
            }
            else
            {
                // background thread

                Dispatcher.Invoke(new Action(() =>
                {
                    myprogressbar.Value = value;
                }));
            }
        }

        /// <summary>
        /// Same marshalling as UpdateProgressBar, for the Copy button's enabled state.
        /// </summary>
        public void UpdateButtonCopyState(bool value)
        {
            if (CheckAccess())
            {
                // UI thread

                btnCopy.IsEnabled = value;
            }
            else
            {
                // background thread

                Dispatcher.Invoke(new Action(() =>
                {
                    btnCopy.IsEnabled = value;
                }));
            }
        }
        /// <summary>
        /// On the UI thread the text is appended as given; from another thread a line break is
        /// added after it. Text that already ends in a line break and comes from a pool thread is
        /// therefore followed by an empty line.
        /// </summary>
        public void WriteOutputTextBox(string value)
        {
            if (CheckAccess())
            {
                // UI thread

                txtOutput.AppendText(value);
            }
            else
            {
                // background thread

                Dispatcher.Invoke(new Action(() =>
                {
                    txtOutput.AppendText(value + Environment.NewLine);
                }));
            }
        }



        /// <summary>
        /// FetchAttributes requests the blob's properties, so each call costs one request. Any
        /// StorageException, such as not found or access denied, counts as absent; other exception
        /// types propagate.
        /// </summary>
        private bool BlobExists(Microsoft.WindowsAzure.Storage.Blob.CloudBlob blob)
        {
            try
            {
                blob.FetchAttributes();
                return true;
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets one fixed metadata pair and writes the object's whole Metadata collection with
        /// SetMetadataAsync. A StorageException is reported in the output box with its HTTP status
        /// and error code.
        /// </summary>
        public async Task AddBlobMetadataAsync(Microsoft.WindowsAzure.Storage.Blob.CloudBlob blob)
        {
            try
            {
                // Add a new metadata name/value pair to the blob's metadata collection.
                blob.Metadata["category"] = "guidance";

                // Call SetMetadataAsync to write metadata to the blob in Azure.
                await blob.SetMetadataAsync();
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException e)
            {
                string output = "";
                // Example output: HTTP error code 404: BlobNotFound, then the exception message on
                // the next line.
                output = string.Format("HTTP error code {0}: {1}",
                  e.RequestInformation.HttpStatusCode,
                  e.RequestInformation.ErrorCode + Environment.NewLine);

                output += e.Message;
                await Task.Run(() => {

                    WriteOutputTextBox(output + Environment.NewLine);
                });


            }
        }
        
        /// <summary>
        /// Polls the destination blob until its copy is no longer pending, then reports the result
        /// and updates the shared counters. From its first await on it runs on pool threads.
        /// </summary>
        private async void PrintTaskProgress(Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer destContainer, string blobName)
        {
            // GetBlobReferenceFromServer makes a request and fills CopyState. The copy has the
            // source's blob type, so the reference is taken as a blob of any type.
            var blob = (Microsoft.WindowsAzure.Storage.Blob.CloudBlob)destContainer.GetBlobReferenceFromServer(blobName);

            // Only Pending keeps the loop going; Success, Failed or Aborted all leave it.
            while (blob.CopyState.Status == Microsoft.WindowsAzure.Storage.Blob.CopyStatus.Pending)
            {
                
                await Task.Run(() => {

                    WriteOutputTextBox("copying " + blob.Name);
                });

                // Waits 20 seconds between polls; Wait blocks the pool thread it runs on instead
                // of yielding it.
                Task.Delay(TimeSpan.FromSeconds(20)).Wait();
                // A fresh reference is needed because CopyState is only refreshed by a new request
                // to the server.
                blob = (Microsoft.WindowsAzure.Storage.Blob.CloudBlob)destContainer.GetBlobReferenceFromServer(blobName);
            }

            // A failed or aborted copy leaves a destination blob too, so only a successful copy
            // counts as copied.
            bool copiato = blob.CopyState.Status == Microsoft.WindowsAzure.Storage.Blob.CopyStatus.Success;
            await Task.Run(() => {

                // copiato is computed once, so the message and the counter below use the same
                // final status.
                WriteOutputTextBox((copiato ? "copied " : "not copied : ") + blob.Name);
            });


            // Only a destination blob that can still be fetched counts toward FileCopiati or
            // FileNonCopiati and the progress bar. Copies end on pool threads, so the counters
            // are incremented atomically.
            if (BlobExists(blob))
            {
                System.Threading.Interlocked.Increment(ref iprogressbar);
                await Task.Run(() => {

                    UpdateProgressBar(iprogressbar);
                });

                if (copiato)
                {
                    System.Threading.Interlocked.Increment(ref FileCopiati);
                }
                else
                {
                    System.Threading.Interlocked.Increment(ref FileNonCopiati);
                }

                // Example: with 5 source files, 3 skipped by CopyBlobs and 2 copied here, the
                // second copy to finish brings the sum to 5 and writes the summary.
                if (FileCopiati + FileNonCopiati == FileSorgente)
                {
                    var destBlobList = destContainer.ListBlobs("", true);

                    FileDestinazione = destBlobList.Count();

                    string output = "";
                    output = output + "**************************" + Environment.NewLine;
                    output = output + "SOURCE FILE NUMBER: " + FileSorgente.ToString() + Environment.NewLine;
                    output = output + "COPIED FILE NUMBER: " + FileCopiati.ToString() + Environment.NewLine;
                    output = output + "NOT COPIED FILE NUMBER: " + FileNonCopiati.ToString() + Environment.NewLine;
                    output = output + "DESTINATION FILE NUMBER: " + FileDestinazione.ToString() + Environment.NewLine;

                    await Task.Run(() => {

                        WriteOutputTextBox(output);
                    });

                    await Task.Run(() => {

                        UpdateProgressBar(0);
                    });

                    await Task.Run(() => {

                        UpdateButtonCopyState(true);
                    });

                }
            }


        }

        /// <summary>
        /// Closing the main window runs Window_Closing, which saves the configurations.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            Close();
        }

        /// <summary>
        /// Opens a fixed web page with the shell's default handler for the address.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.vendor.example");
        }


        /// <summary>
        /// FormLista is reused if already open. It receives the saved configurations, and its
        /// passaStringaId event reports the chosen id to FormLista_passaStringaId.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (FormLista == null)
            {
                FormLista = new FormConfigurationList();
            }

            FormLista.Closed += delegate (object a, EventArgs c)
            {
                FormLista = null;
            };
            if (FormLista.WindowState == WindowState.Minimized)
                FormLista.WindowState = WindowState.Normal;

            FormLista.ListaServerInDB = fileconfig.ListaServerInDB;
            FormLista.passaStringaId += FormLista_passaStringaId;
            FormLista.Show();
            FormLista.Activate();
            FormLista.SetBinding();

        }

        /// <summary>
        /// Loads the configuration whose id matches the string sent by the list window into the
        /// text boxes and remembers its id for Save. An empty string changes nothing, a value that
        /// is not a number makes Convert.ToInt32 throw, and no match leaves the fields as they
        /// were.
        /// </summary>
        private void FormLista_passaStringaId(object sender, EventArgs e)
        {
            string valoreRicevuto = ((CambiaStringaEventArgs)e).Valore;
            if (!string.IsNullOrEmpty(valoreRicevuto))
            {
                foreach (AzureToAzureServer f in fileconfig.ListaServerInDB)
                {
                    if (f.id == Convert.ToInt32(valoreRicevuto))
                    {
                        this.txtSourceStorageName.Text = f.sourcename;
                        this.txtSourceStorageKey.Text = f.sourcekey;
                        this.txtSourceBlobName.Text = f.sourcecontainer;
                        this.txtDestStorageName.Text = f.destname;
                        this.txtDestStorageKey.Text = f.destkey;
                        this.txtDestBlobName.Text = f.descontainer;

                        this.lblDEscription.Content = f.description;

                        this.idConfiguration = f.id;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// When a configuration with a description is loaded, it is updated in place. Otherwise the
        /// naming window opens with the current id. Changes stay in fileconfig and are written to
        /// disk only in Window_Closing.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if ((idConfiguration == 0) || (string.IsNullOrEmpty(this.lblDEscription.Content?.ToString().Trim())))
            {
                ApriFormConfigurazione(idConfiguration);
            }
            else
            {

                // The description is left as it is; only the six connection fields are taken from
                // the text boxes.
                foreach (AzureToAzureServer f in fileconfig.ListaServerInDB)
                {
                    if (f.id == idConfiguration)
                    {
                        f.sourcename = txtSourceStorageName.Text;
                        f.sourcekey = txtSourceStorageKey.Text;
                        f.sourcecontainer = txtSourceBlobName.Text;
                        f.destname = txtDestStorageName.Text;
                        f.destkey = txtDestStorageKey.Text;
                        f.descontainer = txtDestBlobName.Text;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Called by the save window with the entry to store. Id 0 means a new entry: it gets a
        /// fresh id from GeNuovoId and is added as it came from the window. Otherwise the existing
        /// entry takes its connection fields from the text boxes, not from the received entry, and
        /// only its description from the window.
        /// </summary>
        private void FormSave_passaConfig(object sender, EventArgs e)
        {

            var configuration = ((DelegatoPassaConfigurazioneEventArgs)e).conf;

            if (configuration.id == 0)
            {
                configuration.id = fileconfig.GeNuovoId();
                fileconfig.ListaServerInDB.Add(configuration);
            }
            else
            {

                foreach (AzureToAzureServer f in fileconfig.ListaServerInDB)
                {
                    if (f.id == configuration.id)
                    {
                        f.sourcename = txtSourceStorageName.Text;
                        f.sourcekey = txtSourceStorageKey.Text;
                        f.sourcecontainer = txtSourceBlobName.Text;



                        f.destname = txtDestStorageName.Text;
                        f.destkey = txtDestStorageKey.Text;
                        f.descontainer = txtDestBlobName.Text;

                        f.description = configuration.description;
                        break;
                    }
                }
            }

            // From now on Save updates this entry directly, since idConfiguration is non-zero and
            // the description label is filled.
            idConfiguration = configuration.id;
            this.lblDEscription.Content = configuration.description;

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Configurations are written to their file first. The loop below counts down so that
            // closing a window, which removes it from Windows, does not shift indexes still to
            // visit, and it stops before index 0.
            fileconfig.AggiornaFileConfigXmlAzienda();

            // Chiusura di tutte le finestre aperte dell'applicazione
            for (int intForms = Application.Current.Windows.Count - 1; intForms > 0; intForms--)
                Application.Current.Windows[intForms].Close();

        }

        /// <summary>
        /// Setting idConfiguration to 0 makes the next Save open the naming window and add a new
        /// entry.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {

            this.txtSourceStorageName.Text = "";
            this.txtSourceBlobName.Text = "";
            this.txtSourceStorageKey.Text = "";
            this.txtDestStorageName.Text = "";
            this.txtDestStorageKey.Text = "";
            this.txtDestBlobName.Text = "";
            idConfiguration = 0;
            this.lblDEscription.Content = "";



        }

        /// <summary>
        /// Always passes id 0, so the current fields are stored as a new entry even when one is
        /// loaded.
        /// </summary>
        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            ApriFormConfigurazione(0);
        }


        /// <summary>
        /// Hands the save window a snapshot of the text boxes with the given id. The window returns
        /// an entry through passaConfig, which FormSave_passaConfig handles. The description is
        /// left unset here and comes from the window.
        /// </summary>
        private void ApriFormConfigurazione(int id)
        {
            if (FormSave == null)
            {
                FormSave = new FormSaveList();
            }

            FormSave.Closed += delegate (object a, EventArgs c)
            {
                FormSave = null;
            };

            FormSave.passaConfig += FormSave_passaConfig;
            
            if (FormSave.WindowState == WindowState.Minimized)
                FormSave.WindowState = WindowState.Normal;

            AzureToAzureServer configuration = new AzureToAzureServer();
            configuration.id = id;
            configuration.sourcename = txtSourceStorageName.Text;
            configuration.sourcekey = txtSourceStorageKey.Text;
            configuration.sourcecontainer = txtSourceBlobName.Text;
            
            configuration.destname = txtDestStorageName.Text;
            configuration.destkey = txtDestStorageKey.Text;
            configuration.descontainer = txtDestBlobName.Text;

            FormSave.configuration = configuration;
            
            FormSave.Show();
            FormSave.Activate();

            

        }


        /// <summary>
        /// Rebuilds the license state: disables Copy, picks this application's entry, makes sure
        /// the license file exists and reads it. Runs in the constructor and again each time the
        /// license window closes.
        /// </summary>
        private void CaricaDatiLicenza()
        {
            this.btnCopy.IsEnabled = false;

            server = new BralarexC.Funzioni.BralarexLicenseServer();




            // Versione is a string, so the highest is the last in text order; FirstOrDefault gives
            // null when the service lists no entry under this name.
            myapp = server.applicazioni.Where(a => a.Nome == appNameForConfig)
                                          .OrderByDescending(a => a.Versione)
                                          .FirstOrDefault();

            string pathdati = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string pathCommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            if (this != null)
            {
                
                // The data folder sits under the machine-wide application data folder, so all
                // users of the machine share it; each level is created if missing.
                string folder = pathCommonAppData;
                string path = System.IO.Path.Combine(folder, "Bralarex");

                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                path = System.IO.Path.Combine(path, appNameForConfig);
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                path = System.IO.Path.Combine(path, "data");
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                // Example: for this application the file is lic_FromAzureBlobToAzureBlob.xml in
                // that data folder.
                fileLicenze = System.IO.Path.Combine(path, "lic_" + appNameForConfig + ".xml");

                try
                {
                    try
                    {
                        // A missing file is replaced by a newly generated demo license. Any error
                        // while creating it is ignored, and the existence check below decides
                        // whether there is anything to read.
                        if (!System.IO.File.Exists(fileLicenze))
                        {
                            CreaFileLicenzaXml(fileLicenze);

                        }
                    }
                    catch
                    {

                    }

                }
                finally
                {

                }

                if (System.IO.File.Exists(fileLicenze))
                {
                    LeggiFileLicenzaXml(fileLicenze);

                }
            }




        }

        public bool LancioLicenzaFatto = false;
        private string fileLicenze = "";
        /// <summary>
        /// Reads the license file and decides whether Copy is enabled. An Application element whose
        /// name matches myapp.Nome sets trovato, and its text becomes LicenzaStringa if not blank.
        /// The loop goes on until an element also matches the version; that element's text is taken
        /// even when blank.
        /// </summary>
        public virtual void LeggiFileLicenzaXml(string nomefile)
        {
            bool trovato = false;
            bool trovatoVersione = false;


            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            try
            {
                doc.Load(nomefile);


            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

            System.Xml.XmlElement root = doc.DocumentElement;

            foreach (System.Xml.XmlNode node in root.ChildNodes)
            {
                if (node.Name == "Application")
                {
                    // An element missing its name or version attribute throws inside this try and
                    // is skipped.
                    try
                    {
                        if (node.Attributes["name"].Value.ToString() == this.myapp.Nome)
                        {
                            trovato = true;
                            if (node.InnerText != null)
                            {
                                if (node.InnerText.Trim().Length > 0)
                                {
                                    LicenzaStringa = node.InnerText;
                                }
                            }
                            // Only the first element matching both name and version is used; later
                            // elements are not read.
                            if (node.Attributes["version"].Value == myapp.Versione)
                            {
                                if (node.InnerText != null)
                                {
                                    if (node.InnerText.Trim().Length > 0)
                                    {
                                        LicenzaStringa = node.InnerText;

                                    }
                                    else
                                    {
                                        LicenzaStringa = "";
                                    }
                                }
                                trovatoVersione = true;
                                break;
                            }

                        }
                    }
                    catch
                    {
                    }


                }
            }
            // No element for this name, none for this version, or a blank license opens the
            // license window. Otherwise ControlloLicenza decides, and a false result or an
            // exception also opens it. LancioLicenzaFatto limits the automatic opening to once per
            // window; afterwards btnLicense_Click opens it.
            if (trovato)
            {
                if ((trovatoVersione == false) || (LicenzaStringa.Trim().Length == 0))
                {
                    if (!LancioLicenzaFatto)
                    {
                        LancioLicenzaFatto = true;
                        this.ShowLIcense();
                    }

                }
                else
                {
                    try
                    {
                        // Copy stays disabled unless the check passes, since CaricaDatiLicenza
                        // disabled it beforehand.
                        this.btnCopy.IsEnabled = ControlloLicenza(myapp.Nome, LicenzaStringa, myapp.Versione);
                        if (!this.btnCopy.IsEnabled)
                        {
                            if (!LancioLicenzaFatto)
                            {
                                LancioLicenzaFatto = true;
                                this.ShowLIcense();
                            }
                        }
                    }
                    catch
                    {
                        if (!LancioLicenzaFatto)
                        {
                            LancioLicenzaFatto = true;
                            this.ShowLIcense();
                        }
                    }
                }
            }
            else
            {
                if (!LancioLicenzaFatto)
                {
                    LancioLicenzaFatto = true;
                    this.ShowLIcense();
                }
            }
        }

        /// <summary>
        /// Asks the license service whether the license is valid for this name and version. A valid
        /// demo license is also limited by a registry counter in the local machine hive: above 10
        /// it fails, and a non-numeric value fails. A missing value makes ToString throw on null,
        /// val stays null and the service's answer stands. Example: 10 passes, 11 fails.
        /// </summary>
        private bool ControlloLicenza(string app, string licenza, string versione)
        {
            bool ok = false;
            ok = server.ControlloLicenza(app, licenza, versione);
            if (ok)
            {
                string modalita = server.DammiTipoLicenza(licenza);
                if (modalita == BralarexC.Funzioni.tipoLIcenzaApp.demo.ToString())
                {


                    string val = null;
                    try
                    {
                        string RegPath = @"SOFTWARE\Bralarex\Programmi";
                        val = MainWindow.GetRegValue(RegPath, "FromAzureBlobToAzureBlob").ToString();
                    }
                    catch
                    {
                        val = null;
                    }

                    if (val != null)
                    {
                        try
                        {
                            if (Convert.ToInt32(val) > 10)
                            {
                                return false;
                            }

                        }
                        catch
                        {
                            return false;
                        }
                    }

                }
            }
            return ok;
        }
        /// <summary>
        /// Writes a new license file with one Application element, named and versioned from myapp.
        /// Its text is a demo license from the license service, and the current date goes in an XML
        /// comment. If the registry counter exists, it then goes up by one, e.g. 3 becomes 4. So
        /// the counter checked by ControlloLicenza grows each time the file is recreated.
        /// </summary>
        public virtual void CreaFileLicenzaXml(string nomefile)
        {
            string licenza = server.DammiUnaLicenza(myapp.Nome, BralarexC.Funzioni.tipoLIcenzaApp.demo, 0, 0, 15, myapp.Versione);


            // A null encoding makes XmlTextWriter write UTF-8.
            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(nomefile, null);
            writer.Formatting = System.Xml.Formatting.Indented;
            writer.WriteStartDocument(false);
            writer.WriteComment(DateTime.Now.Date.ToString());

            writer.WriteStartElement("Licenses");


            writer.WriteStartElement("Application");
            writer.WriteStartAttribute("name");
            writer.WriteString(myapp.Nome.ToString());
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("version");
            writer.WriteString(myapp.Versione);
            writer.WriteEndAttribute();
            writer.WriteString(licenza);
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.Flush();
            writer.Close();

            string val = null;
            int val1 = 0;
            try
            {
                string RegPath = @"SOFTWARE\Bralarex\Programmi";
                val = MainWindow.GetRegValue(RegPath, "FromAzureBlobToAzureBlob").ToString();
            }
            catch
            {
                val = null;
            }

            if (val != null)
                {

                // A non-numeric value throws here, outside any try in this method, and
                // CaricaDatiLicenza's empty catch absorbs it.
                val1 = Convert.ToInt32(val);
                val1 = val1 + 1;
                
                try
                {
                    // Writing under the local machine hive usually needs elevated rights; without
                    // them OpenSubKey or SetValue throws and the increment is dropped silently.
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Bralarex\Programmi", true);

                    if (rk != null)
                    {
                        rk.SetValue("FromAzureBlobToAzureBlob", val1.ToString());
                    }
                }
                catch (Exception exp)
                {

                }
            }
        }



        /// <summary>
        /// Reuses the open license window if there is one, gives it the license file path, the
        /// current license text and the application entry, and shows it. Its Closed event triggers
        /// Fl_Closed.
        /// </summary>
        private void ShowLIcense()
        {
            if (LicenseForm == null)
            {
                LicenseForm = new FormLicenza();
            }

            LicenseForm.Closed += delegate (object a, EventArgs c)
            {
                LicenseForm = null;
            };

            LicenseForm.Closed += Fl_Closed;
            if (LicenseForm.WindowState == WindowState.Minimized)
                LicenseForm.WindowState = WindowState.Normal;

            LicenseForm.NomeFileLicenzaCompleto = fileLicenze;
            LicenseForm.Controlla(LicenzaStringa, myapp);
            LicenseForm.Show();
            LicenseForm.Activate();
        }

        /// <summary>
        /// Re-reads the license file so a license entered in the window takes effect and can enable
        /// Copy. The window does not reopen automatically, because LancioLicenzaFatto stays true.
        /// </summary>
        private void Fl_Closed(object sender, EventArgs e)
        {
            CaricaDatiLicenza();
            this.Activate();
        }

        private void btnLicense_Click(object sender, RoutedEventArgs e)
        {
            this.ShowLIcense();
        }

        /// <summary>
        /// The usage record is written on a pool thread, so the window finishes loading without
        /// waiting for the network.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() => LogSuAzure());
        }

        /// <summary>
        /// Keeps one usage record per user, machine and application in a storage table. The
        /// partition key is user@machine and the row key the application name. An existing record
        /// gets its run count raised by one and is replaced; a new one starts at 1 with a
        /// first-access time. A failing table call shows a message box; failing address lookups are
        /// ignored.
        /// </summary>
        private void LogSuAzure()
        {

            Microsoft.WindowsAzure.Storage.CloudStorageAccount storageAccount = null;
            Microsoft.WindowsAzure.Storage.Table.CloudTableClient tableClient = null;
            // Any parse or client error leaves storageAccount or tableClient null, and the method
            // ends without a message.
            try
            {
                string cs = "DefaultEndpointsProtocol=https;AccountName=<account-name>;AccountKey=<account-key>";

                storageAccount = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(cs);

                tableClient = storageAccount.CreateCloudTableClient();
            }
            catch (Exception)
            {
            }

            if (storageAccount != null && tableClient != null)
            {
                try
                {
                    string key = "";
                    string appName = appNameForConfig;
                    
                    // key starts empty, so it is always built from the user and machine names,
                    // e.g. user1@host1.
                    if (key.Trim().Length == 0)
                    {
                        key = Environment.UserName + "@" + Environment.MachineName;
                    }


                    
                    Microsoft.WindowsAzure.Storage.Table.CloudTable table = tableClient.GetTableReference("BralarexSoftwareUser");
                    
                    // Retrieve looks up the single entity with that partition and row key; Result
                    // is null when none exists.
                    Microsoft.WindowsAzure.Storage.Table.TableOperation operationGet = Microsoft.WindowsAzure.Storage.Table.TableOperation.Retrieve<Dorrovel.Azure.BralarexSoftwareUser>(key, appName);

                    Microsoft.WindowsAzure.Storage.Table.TableResult resultGet = table.Execute(operationGet);

                    Dorrovel.Azure.BralarexSoftwareUser user = null;
                    Microsoft.WindowsAzure.Storage.Table.TableOperation operation = null;
                    user = (Dorrovel.Azure.BralarexSoftwareUser)resultGet.Result;
                    if (user != null)
                    {
                        user.Timestamp = DateTime.Now;

                        user.Licenza = this.LicenzaStringa;
                        user.Lingua = "";
                        user.UserName = Environment.UserName;
                        user.MachineName = Environment.MachineName;
                        user.Dominio = Environment.UserDomainName;
                        user.VersioneLocale = versionLocale;


                        try
                        {
                            user.IpInterno = GetInternalAddress();
                        }
                        catch
                        {

                        }

                        try
                        {
                            user.IpEsterno = GetPublicIP();
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Any failure while raising the count restarts it at 1.
                            user.NumeroEsecuzioni = user.NumeroEsecuzioni + 1;
                        }
                        catch
                        {
                            user.NumeroEsecuzioni = 1;
                        }

                        // The stored email is overwritten only when the configuration holds a
                        // non-blank one.
                        if (fileconfig.EmailAddressUser.Trim().Length > 0)
                        {
                            user.EmailAddress = fileconfig.EmailAddressUser;
                        }

                        // Replace uses the ETag from the retrieve, so a change to the record by
                        // another run in between makes Execute throw, and the error is shown.
                        operation = Microsoft.WindowsAzure.Storage.Table.TableOperation.Replace(user);
                    }
                    else
                    {
                        user = new Dorrovel.Azure.BralarexSoftwareUser(key, appName);
                        user.Timestamp = DateTime.Now;
                        user.Licenza = this.LicenzaStringa;
                        user.Lingua = "";
                        user.UserName = Environment.UserName;
                        user.MachineName = Environment.MachineName;
                        user.Dominio = Environment.UserDomainName;
                        user.VersioneLocale = versionLocale;
                        // The Insert operation holds this same entity object, so the fields set
                        // after this line are still sent by Execute.
                        operation = Microsoft.WindowsAzure.Storage.Table.TableOperation.Insert(user);

                        try
                        {
                            user.IpInterno = GetInternalAddress();
                        }
                        catch
                        {

                        }

                        try
                        {
                            user.IpEsterno = GetPublicIP();
                        }
                        catch
                        {
                        }
                        user.PrimoAccesso = DateTime.Now;
                        if (fileconfig.EmailAddressUser.Trim().Length > 0)
                        {
                            user.EmailAddress = fileconfig.EmailAddressUser;
                        }
                        user.NumeroEsecuzioni = 1;
                    }


                    if (operation != null)
                    {
                        table.Execute(operation);
                    }
                }
                catch (Exception exp)
                {
                    System.Windows.MessageBox.Show("2: " + exp.ToString());
                }
            }
        }

        private void ControllaNuovaVersione()
        {
            System.Reflection.Assembly assemblyInfo = System.Reflection.Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assemblyInfo.Location);
            versionLocale = fileVersionInfo.FileVersion;
        }




        /// <summary>
        /// Returns the last IPv4 address listed for this host name, or ? when there is none; IPv6
        /// addresses are ignored.
        /// </summary>
        private string GetInternalAddress()
        {

            System.Net.IPHostEntry host;
            string localIP = "?";
            host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (System.Net.IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                }
            }

            return localIP;

        }
        /// <summary>  
        /// returns the public ip of your  machine.  
        /// </summary>  
        /// <returns>Public IP address of your machine</returns>  
        public string GetPublicIP()
        {
            // Asks a public web service that answers with a small HTML page showing the caller's
            // address; the address is taken as the text between Address: and </body>.
            string url = "http://checkip.dyndns.org/";
            string response = "";
            System.Net.WebRequest req = System.Net.WebRequest.Create(url);
            using (System.Net.WebResponse resp = req.GetResponse())
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream()))
                {
                    response = sr.ReadToEnd();
                }
            }
            // 9 is the length of Address: with its trailing space, so first points at the first
            // character of the address.
            int first = response.IndexOf("Address: ") + 9;
            int last = response.LastIndexOf("</body>");
            response = response.Substring(first, last - first);
            return response;
        }


        /// <summary>
        /// Get Value Names in specified view and hive. Default hive is LocalMachine.
        /// </summary>
        /// <param name="view">Must Be Registry64 or Registry32</param>
        /// <param name="regPath">'SOFTWARE\Bralarex\Programmi'</param>
        public static IEnumerable<string> GetRegValueNames(Microsoft.Win32.RegistryView view, string regPath, Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            // The null-conditional calls return null when the base key or the subkey cannot be
            // opened, instead of throwing.
            return Microsoft.Win32.RegistryKey.OpenBaseKey(hive, view)?.OpenSubKey(regPath)?.GetValueNames();
        }

        /// <summary>
        /// Get Value Names in both 32 and 64 bit views from the specified hive.  Default hive is LocalMachine.
        /// </summary>
        /// <returns>Unique Value Names Only</returns>
        public static IEnumerable<string> GetAllRegValueNames(string RegPath, Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            IEnumerable<string> Reg64 = MainWindow.GetRegValueNames(Microsoft.Win32.RegistryView.Registry64, RegPath, hive);
            IEnumerable<string> Reg32 = MainWindow.GetRegValueNames(Microsoft.Win32.RegistryView.Registry32, RegPath, hive);

            //Distinct will not remove duplicates if one value is null, so that possibility is checked for:
            IEnumerable<string> RegMerged = (Reg64 == null || Reg32 == null) ? Reg64 ?? Reg32 : Reg64.Union(Reg32);

            // With both views missing the result is an empty sequence. Otherwise the merged names
            // are sorted with the default string comparer, and a name present in both views
            // appears once.
            return (RegMerged ?? new List<string>().AsEnumerable()).OrderBy(x => x);
        }

        /// <summary>
        /// Get Registry Value for specified value name in specified view and hive. Default hive is LocalMachine.
        /// </summary>
        /// <param name="regPath">'SOFTWARE\Bralarex\Programmi'</param>
        public static object GetRegValue(Microsoft.Win32.RegistryView view, string regPath, string ValueName = "", Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            // An empty ValueName reads the key's default value; a missing value gives null.
            return Microsoft.Win32.RegistryKey.OpenBaseKey(hive, view)?.OpenSubKey(regPath)?.GetValue(ValueName);
        }

        /// <summary>
        /// Get Registry Value for specified value name in both 32 and 64 bit views from the specified hive.  Default hive is LocalMachine.  Does not combine or return lists because the type of [ValueName] is unknown.
        /// </summary>
        public static object GetRegValue(string RegPath, string ValueName = "", Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            // The 64-bit view is tried first and the 32-bit view only when that gives null;
            // ControlloLicenza and CreaFileLicenzaXml read the demo counter through this overload.
            return MainWindow.GetRegValue(Microsoft.Win32.RegistryView.Registry64, RegPath, ValueName, hive) ??
                   MainWindow.GetRegValue(Microsoft.Win32.RegistryView.Registry32, RegPath, ValueName, hive);
        }

        /// <summary>
        /// Get Registry for specified key in both 32 and 64 bit views from the specified hive.  Default hive is LocalMachine.
        /// </summary>
        public static Microsoft.Win32.RegistryKey GetRegistry(string RegPath, Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            // Returns the subkey from the 64-bit view when it exists there, else from the 32-bit
            // view, else null; the returned key is open and is not disposed here.
            Microsoft.Win32.RegistryKey Reg64 = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, Microsoft.Win32.RegistryView.Registry64);
            Microsoft.Win32.RegistryKey Reg32 = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, Microsoft.Win32.RegistryView.Registry32);

            return Reg64.OpenSubKey(RegPath) ?? Reg32.OpenSubKey(RegPath);
        }

        /// <summary>
        /// Get Key Names in specified view and hive. Default hive is LocalMachine.
        /// </summary>
        /// <param name="regPath">'SOFTWARE\Bralarex\Programmi'</param>
        public static IEnumerable<string> GetRegKeyNames(Microsoft.Win32.RegistryView view, string regPath, Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            // Same as GetRegValueNames, but lists subkey names.
            return Microsoft.Win32.RegistryKey.OpenBaseKey(hive, view)?.OpenSubKey(regPath)?.GetSubKeyNames();
        }

        /// <summary>
        /// Get Key Names in both 32 and 64 bit views from the specified hive.  Default hive is LocalMachine.
        /// </summary>
        /// <returns>Unique Key Names Only</returns>
        public static IEnumerable<string> GetAllRegKeyNames(string RegPath, Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            // Subkey names from both views are merged without duplicates and sorted, as in
            // GetAllRegValueNames.
            IEnumerable<string> Reg64 = MainWindow.GetRegKeyNames(Microsoft.Win32.RegistryView.Registry64, RegPath, hive);
            IEnumerable<string> Reg32 = MainWindow.GetRegKeyNames(Microsoft.Win32.RegistryView.Registry32, RegPath, hive);

            //Distinct will not remove duplicates if one value is null, so that possibility is checked for:
            IEnumerable<string> RegMerged = (Reg64 == null || Reg32 == null) ? Reg64 ?? Reg32 : Reg64.Union(Reg32);

            return (RegMerged ?? new List<string>().AsEnumerable()).OrderBy(x => x);
        }



    }
}
