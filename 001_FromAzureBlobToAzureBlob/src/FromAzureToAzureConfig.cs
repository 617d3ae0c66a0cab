/*
 * Keeps the application's settings in an XML file under the shared application-data folder: the UI
 * language, the user's email address and the list of source-to-destination storage server pairs.
 * Config must run first. It creates the folder chain, writes a default file when none exists and
 * raises passaErrore to report whether the file was found. It then loads the file into the
 * properties and works out the path of a per-user file in the documents folder.
 * AggiornaFileConfigXmlAzienda saves changes by rewriting the whole file from memory through
 * CreaFileConfigXml. GeNuovoId hands out the next id for a new server pair.
 */
namespace FromAzureBlobToAzureBlob
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Xml;
    
    /// <summary>
    /// Signature of passaErrore. Its event data carries a flag and a message.
    /// </summary>
    public delegate void DelegatoPassaErrore(object sender, DelegatoPassaErroreEventArgs e);

    public class FromAzureToAzureConfig
    {
        /// <summary>
        /// Raised only from Config, so handlers must be attached before Config is called.
        /// </summary>
        public event DelegatoPassaErrore passaErrore;

        /// <summary>
        /// Empty until Config runs. The create and save methods use this path as given.
        /// </summary>
        public string file_config_app_xml { get; set; }
        /// <summary>
        /// Path of a per-user file in the documents folder. Config computes the path and creates
        /// its folders but not the file itself.
        /// </summary>
        public string file_config_utente_xml { get; set; }

        public List<AzureToAzureServer> ListaServerInDB { get; set; }
        public string LinguaNelConfigDescri { get; set; }
        public string LinguaNelConfigCodice { get; set; }
        public string EmailAddressUser { get; set; }

        public void Config(string appName)
        {
            // The list and the email address are reset before reading, so a second Config call
            // does not keep entries from the first. The language properties are not reset, so they
            // keep earlier values when the file has no Language element.
            ListaServerInDB = new List<AzureToAzureServer>();
            EmailAddressUser = "";
            string NomeDirectoryApplicazioneHome = "";
            // The folders are, in order, the common application-data folder, a fixed folder,
            // appName, then data. Each level is created when missing.
            string cuPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            string path = System.IO.Path.Combine(cuPath, "Bralarex");
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            path = System.IO.Path.Combine(path, appName);
            NomeDirectoryApplicazioneHome = path;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            path = System.IO.Path.Combine(path, "data");
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            // For appName "Copy", the file is Copy_01.xml in that data folder.
            this.file_config_app_xml = System.IO.Path.Combine(path, appName + "_01.xml");
            if (!File.Exists(this.file_config_app_xml))
            {
                // The default file is written from the state that was just reset: the current UI
                // culture, an empty email address and no servers.
                CreaFileConfigXml(this.file_config_app_xml);
                if (passaErrore != null)
                {
                    // The flag is true when the file had to be created and false when it already
                    // existed.
                    passaErrore(this, new DelegatoPassaErroreEventArgs(true, appName + " not found configuration file"));
                }
            }
            else
            {
                if (passaErrore != null)
                {
                    passaErrore(this, new DelegatoPassaErroreEventArgs(false, appName + " found configuration file"));
                }
            }

            // A newly created default file is also read back here, which fills in the language
            // properties from it.
            if (File.Exists(this.file_config_app_xml))
            {
                LeggiFileConfigXml(this.file_config_app_xml);
            }

            // The per-user path repeats the same folder layout under the user's documents folder.
            string myPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            path = System.IO.Path.Combine(myPath, "Bralarex");
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            path = System.IO.Path.Combine(path, appName);
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            path = System.IO.Path.Combine(path, "data");
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            // For appName "Copy", this is Copy_user.xml.
            this.file_config_utente_xml = System.IO.Path.Combine(path, appName + "_user.xml");
        }

        private void LeggiFileConfigXml(string nomefile)
        {
            XmlDocument doc = new XmlDocument();
            string dati = "";

            try
            {
                doc.Load(nomefile);
            }
            catch (Exception)
            {
            }
            XmlElement root = doc.DocumentElement;
            AzureToAzureServer server = null;
            // A file that could not be loaded, such as an empty or damaged one, leaves the
            // settings as Config reset them.
            if (root == null)
            {
                return;
            }

            // Child elements are read by name and in any order. Unknown elements are ignored, and
            // a repeated Language element overwrites the earlier one.
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "Language")
                {
                    try
                    {
                        dati = node.Attributes["value"].Value;
                    }
                    catch
                    {
                        // A Language element without a value attribute counts as it-IT.
                        dati = "it-IT";
                    }
                    string LinguaNelConfigDescri = "";
                    // Only the listed culture codes get their own name. Any other code, it-IT
                    // included, is labelled Italian, while the code itself is kept as read.
                    switch (dati)
                    {
                        case "es-ES": LinguaNelConfigDescri = "Spanish"; break;
                        case "fr-FR": LinguaNelConfigDescri = "French"; break;
                        case "de-DE": LinguaNelConfigDescri = "German"; break;
                        case "sv-SE": LinguaNelConfigDescri = "Swedish"; break;
                        case "en-US": LinguaNelConfigDescri = "English"; break;
                        case "ro-RO": LinguaNelConfigDescri = "Romanian"; break;
                        case "ru-RU": LinguaNelConfigDescri = "Russian"; break;
                        default: LinguaNelConfigDescri = "Italian"; break;
                    }
                    this.LinguaNelConfigDescri = LinguaNelConfigDescri;
                    this.LinguaNelConfigCodice = dati;
                }
                if (node.Name == "EmailAddresses")
                {
                    foreach (XmlNode node2 in node.ChildNodes)
                    {
                        dati = "";
                        if (node2.Name == "EmailAddress")
                        {
                            try
                            {
                                dati = node2.Attributes["value"].Value;
                            }
                            catch
                            {
                                dati = "";
                            }
                            if (dati.Length > 0)
                            {
                                // Two fixed addresses are never taken as the user's. Among the
                                // other non-empty addresses, the last one in the file wins; if
                                // there are none, the value stays empty.
                                if (dati.Trim() != "info@company.example" && dati.Trim() != "postmaster@service.example")
                                {
                                    EmailAddressUser = dati;
                                }
                            }
                        }
                    }
                }
                if (node.Name == "ServersAzure")
                {
                    foreach (XmlNode node2 in node.ChildNodes)
                    {
                        dati = "";
                        if (node2.Name == "Server")
                        {
                            // Every Server element adds one entry, even if it has no attributes. A
                            // missing or empty attribute leaves that field at its default.
                            server = new AzureToAzureServer();
                            try
                            {
                                dati = node2.Attributes["SourceName"].Value;
                            }
                            catch
                            {
                                dati = "";
                            }
                            if (dati.Length > 0)
                            {
                                server.sourcename = dati;
                            }
                            try
                            {
                                dati = node2.Attributes["SourceKey"].Value;
                            }
                            catch
                            {
                                dati = "";
                            }
                            if (dati.Length > 0)
                            {
                                server.sourcekey = dati;
                            }
                            try
                            {
                                dati = node2.Attributes["SourceContainer"].Value;
                            }
                            catch
                            {
                                dati = "";
                            }
                            if (dati.Length > 0)
                            {
                                server.sourcecontainer = dati;
                            }
                            try
                            {
                                dati = node2.Attributes["DestName"].Value;
                            }
                            catch
                            {
                                dati = "";
                            }
                            if (dati.Length > 0)
                            {
                                server.destname = dati;
                            }
                            try
                            {
                                dati = node2.Attributes["DestKey"].Value;
                            }
                            catch
                            {
                                dati = "";
                            }
                            if (dati.Length > 0)
                            {
                                server.destkey = dati;
                            }
                            try
                            {
                                dati = node2.Attributes["DestContainer"].Value;
                            }
                            catch
                            {
                                dati = "";
                            }
                            if (dati.Length > 0)
                            {
                                server.descontainer = dati;
                            }
                            try
                            {
                                dati = node2.Attributes["Description"].Value;
                            }
                            catch
                            {
                                dati = "";
                            }
                            if (dati.Length > 0)
                            {
                                server.description = dati;
                            }
                            try
                            {
                                dati = node2.Attributes["counter"].Value;
                            }
                            catch
                            {
                                dati = "";
                            }
                            if (dati.Length > 0)
                            {
                                // counter becomes the entry's id. A non-numeric value throws out
                                // of this method and out of Config, because this conversion has no
                                // catch.
                                server.id = Convert.ToInt32(dati);
                            }
                            ListaServerInDB.Add(server);
                        }
                    }
                }
            }
        }

        public virtual void CreaFileConfigXml(string nomefile)
        {
            string dati = "";
            // With a null encoding, XmlTextWriter writes UTF-8. Any existing file at that path is
            // overwritten.
            XmlTextWriter writer = new XmlTextWriter(nomefile, null);
            writer.Formatting = Formatting.Indented;
            // Passing false writes standalone="no" into the XML declaration.
            writer.WriteStartDocument(false);
            writer.WriteComment(DateTime.Now.Date.ToString());
            writer.WriteStartElement("Configuration");

            writer.WriteStartElement("Language");
            writer.WriteStartAttribute("value");
            // The language saved is the current UI culture, not LinguaNelConfigCodice, so a
            // rewrite replaces whatever language the file held before.
            dati = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
            writer.WriteString(dati);
            writer.WriteEndAttribute();
            writer.WriteEndElement();

            writer.WriteStartElement("EmailAddresses");
            // One EmailAddress element is written even when the address is empty.
            dati = EmailAddressUser;
            writer.WriteStartElement("EmailAddress");
            writer.WriteStartAttribute("value");
            writer.WriteString(dati);
            writer.WriteEndAttribute();
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteStartElement("ServersAzure");
            if (ListaServerInDB.Count > 0)
            {
                // Ids are not written. Instead, counter is renumbered from 1 in list order, and
                // LeggiFileConfigXml reads it back as the id. For example, entries with ids 2, 5
                // and 9 come back as 1, 2 and 3 after a save and reload.
                int cont = 0;
                foreach (AzureToAzureServer server in ListaServerInDB)
                {
                    cont++;
                    writer.WriteStartElement("Server");
                    writer.WriteStartAttribute("counter");
                    writer.WriteString(cont.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("SourceName");
                    writer.WriteString(server.sourcename);
                    writer.WriteEndAttribute();
                    // A null field is written as an empty attribute, like SourceName.
                    writer.WriteStartAttribute("SourceKey");
                    writer.WriteString(server.sourcekey);
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("SourceContainer");
                    writer.WriteString(server.sourcecontainer);
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("DestName");
                    writer.WriteString(server.destname);
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("DestKey");
                    writer.WriteString(server.destkey);
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("DestContainer");
                    writer.WriteString(server.descontainer);
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("Description");
                    writer.WriteString(server.description);
                    writer.WriteEndAttribute();
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            // Close releases the file. Until Flush and Close run, the written document may not be
            // complete on disk.
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Rewrites the shared file from the current settings in memory. Errors while deleting are
        /// swallowed, and the rewrite still runs in finally. Errors from the rewrite itself reach
        /// the caller.
        /// </summary>
        public virtual void AggiornaFileConfigXmlAzienda()
        {
            try
            {
                if (File.Exists(file_config_app_xml))
                {
                    File.Delete(file_config_app_xml);
                }                    
            }
            catch {}
            finally
            {
                CreaFileConfigXml(file_config_app_xml);
            }
        }

        /// <summary>
        /// Returns one more than the highest id in ListaServerInDB. For example, ids 1, 2 and 5
        /// give 6, and an empty list gives 1. Ids of zero or below never raise the result above 1.
        /// </summary>
        public int GeNuovoId()
        {
            int Nuovoid = 0;
            foreach (AzureToAzureServer server in ListaServerInDB)
            {
                if (server.id > Nuovoid)
                {
                    Nuovoid = server.id;
                }
            }
            Nuovoid++;
            return Nuovoid;
        }
    }
}
