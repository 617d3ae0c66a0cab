/*
 * Tests the configuration loader against real files on disk, using an app name that is unique to
 * each test instance so every test gets its own folders, which Dispose then deletes. Most tests
 * call Config once so that it creates the default file and sets file_config_app_xml, overwrite
 * that file, then call Config again to read it back. Saving goes through
 * AggiornaFileConfigXmlAzienda, and a later Config call reloads what was saved. Entry and Fields
 * build server entries and flatten them into strings, so a whole list can be compared in one
 * assertion.
 */
namespace FromAzureBlobToAzureBlob.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using Xunit;

    /// <summary>
    /// Drives FromAzureToAzureConfig.Config as MainWindow does, each test under its own app name,
    /// removing the folders that Config creates.
    /// </summary>
    public class FromAzureToAzureConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, and the Guid in "N" format (32 hex
        /// digits, no hyphens) gives each instance its own app name, so tests never share files.
        /// </summary>
        private readonly string appName = "CfgTest" + Guid.NewGuid().ToString("N");
        private readonly FromAzureToAzureConfig config = new FromAzureToAzureConfig();

        public void Dispose()
        {
            // Config creates folders under both CommonApplicationData and Personal, so both are
            // cleared.
            foreach (var folder in new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.Personal })
            {
                string bralarex = Path.Combine(Environment.GetFolderPath(folder), "Bralarex");
                string app = Path.Combine(bralarex, appName);
                if (Directory.Exists(app)) Directory.Delete(app, true);
                // The shared parent folder is removed only when it is empty, so folders of other
                // apps, or of tests running in parallel, are left alone.
                if (Directory.Exists(bralarex) && !Directory.EnumerateFileSystemEntries(bralarex).Any()) Directory.Delete(bralarex);
            }
        }

        /// <summary>Starts once, so the file exists, then writes the given Configuration body into it and starts again.</summary>
        private void ConfigWithFile(string body)
        {
            config.Config(appName);
            // This replaces the default content with the given body inside a Configuration root,
            // for example "<Configuration><Language value=\"de-DE\"/></Configuration>".
            File.WriteAllText(config.file_config_app_xml, "<?xml version=\"1.0\"?><Configuration>" + body + "</Configuration>");
            config.Config(appName);
        }

        private static AzureToAzureServer Entry(int id, string name)
        {
            // Each field gets its own letter prefix, so Entry(3, "a") gives "da", "sa", "ka",
            // "ca", "ta", "ua", "va"; a field read into the wrong member then shows up in the
            // comparison.
            return new AzureToAzureServer
            {
                id = id, description = "d" + name, sourcename = "s" + name, sourcekey = "k" + name, sourcecontainer = "c" + name,
                destname = "t" + name, destkey = "u" + name, descontainer = "v" + name
            };
        }

        private static string Fields(AzureToAzureServer s)
        {
            return string.Join("|", s.id, s.description, s.sourcename, s.sourcekey, s.sourcecontainer, s.destname, s.destkey, s.descontainer);
        }

        [Fact]
        public void FirstStartCreatesTheDefaultFileAndTheNextStartReadsIt()
        {
            var messages = new List<bool>();
            // Records the Errore flag of every passaErrore event; the test expects true on the
            // first start, which creates the file, and false on the second, which reads it.
            config.passaErrore += (s, e) => messages.Add(e.Errore);
            config.Config(appName);

            string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Bralarex", appName, "data", appName + "_01.xml");
            Assert.Equal(expected, config.file_config_app_xml);
            var doc = new XmlDocument();
            doc.Load(expected);
            // The default language is the current UI culture name, for example "en-US".
            Assert.Equal(Thread.CurrentThread.CurrentUICulture.ToString(), doc.SelectSingleNode("/Configuration/Language/@value").Value);
            Assert.Equal("", doc.SelectSingleNode("/Configuration/EmailAddresses/EmailAddress/@value").Value);
            Assert.Single(doc.SelectNodes("/Configuration/EmailAddresses/EmailAddress").Cast<XmlNode>());
            Assert.Empty(doc.SelectSingleNode("/Configuration/ServersAzure").ChildNodes.Cast<XmlNode>());

            config.Config(appName);
            Assert.Equal(new[] { true, false }, messages);
            Assert.Equal(expected, config.file_config_app_xml);
            Assert.Equal(Thread.CurrentThread.CurrentUICulture.ToString(), config.LinguaNelConfigCodice);
            Assert.Empty(config.ListaServerInDB);
            Assert.True(Directory.Exists(Path.GetDirectoryName(config.file_config_utente_xml)));
        }

        [Theory]
        [InlineData("de-DE", "German")]
        [InlineData("pt-BR", "Italian")]
        public void ReadsTheLanguage(string code, string description)
        {
            ConfigWithFile("<Language value=\"" + code + "\"/>");
            Assert.Equal(code, config.LinguaNelConfigCodice);
            Assert.Equal(description, config.LinguaNelConfigDescri);
        }

        [Fact]
        public void KeepsTheLastEmailAddressThatIsNotBuiltIn()
        {
            ConfigWithFile("<EmailAddresses><EmailAddress value=\"first@user.example\"/><EmailAddress value=\"last@user.example\"/>"
                + "<EmailAddress value=\"info@company.example\"/><EmailAddress value=\"\"/><EmailAddress value=\"postmaster@service.example\"/></EmailAddresses>");
            // The test expects the last user address, with the company, empty and service
            // addresses after it passed over.
            Assert.Equal("last@user.example", config.EmailAddressUser);
        }

        [Fact]
        public void ReadsServersWithTheIdFromCounterAndMissingAttributesNull()
        {
            ConfigWithFile("<ServersAzure><Server counter=\"4\" SourceName=\"sa\" SourceKey=\"ka\" SourceContainer=\"ca\" DestName=\"ta\" DestKey=\"ua\" DestContainer=\"va\" Description=\"da\"/>"
                + "<Server counter=\"9\" SourceName=\"sb\"/></ServersAzure>");
            // The ids come from the counter attributes 4 and 9, not from list positions, and the
            // second server's missing attributes come out empty here.
            Assert.Equal(new[] { "4|da|sa|ka|ca|ta|ua|va", "9||sb|||||" }, config.ListaServerInDB.Select(Fields));
            Assert.Null(config.ListaServerInDB[1].destkey);
        }

        [Fact]
        public void ANonNumericCounterThrowsFormatException()
        {
            // The FormatException from parsing the counter "x" propagates out of Config.
            Assert.Throws<FormatException>(() => ConfigWithFile("<ServersAzure><Server counter=\"x\" SourceName=\"sa\"/></ServersAzure>"));
        }

        [Fact]
        public void AnEmptyFileStartsWithNoEntries()
        {
            config.Config(appName);
            // An empty file must give no entries and an empty email address instead of an error.
            File.WriteAllText(config.file_config_app_xml, "");
            config.Config(appName);
            Assert.Empty(config.ListaServerInDB);
            Assert.Equal("", config.EmailAddressUser);
        }

        [Fact]
        public void SavedEntriesComeBackRenumbered()
        {
            config.Config(appName);
            config.ListaServerInDB.AddRange(new[] { Entry(3, "a"), Entry(5, "b"), Entry(7, "c") });
            // Removing the entry at index 1 drops id 5 and leaves ids 3 and 7; after saving and
            // reloading they are expected as 1 and 2, so saving renumbers entries in list order.
            config.ListaServerInDB.RemoveAt(1);
            config.AggiornaFileConfigXmlAzienda();

            config.Config(appName);
            Assert.Equal(new[] { "1|da|sa|ka|ca|ta|ua|va", "2|dc|sc|kc|cc|tc|uc|vc" }, config.ListaServerInDB.Select(Fields));
        }

        [Fact]
        public void AnEntryWithAnEmptyFieldSurvivesSaveReloadAndSave()
        {
            config.Config(appName);
            var entry = Entry(1, "a");
            // The empty sourcekey must survive a save, a reload and a second save, and still come
            // back empty.
            entry.sourcekey = "";
            config.ListaServerInDB.Add(entry);
            config.AggiornaFileConfigXmlAzienda();
            config.Config(appName);
            config.AggiornaFileConfigXmlAzienda();

            config.Config(appName);
            Assert.Equal(new[] { "1|da|sa||ca|ta|ua|va" }, config.ListaServerInDB.Select(Fields));
        }

        [Fact]
        public void GeNuovoIdIsOneMoreThanTheHighestId()
        {
            config.Config(appName);
            Assert.Equal(1, config.GeNuovoId());
            config.ListaServerInDB.AddRange(new[] { Entry(1, "a"), Entry(4, "b"), Entry(2, "c") });
            // The highest id is 4, so the expected result is 5, not count + 1 (4) or last + 1 (3).
            Assert.Equal(5, config.GeNuovoId());
        }
    }
}
