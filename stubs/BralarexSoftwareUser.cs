// Stand-in for the maker's Azure library (Dorrovel.Azure), which no registry serves:
// the entity of the usage table that MainWindow.LogSuAzure reads and writes.
namespace Dorrovel.Azure
{
    using System;
    using Microsoft.WindowsAzure.Storage.Table;

    public class BralarexSoftwareUser : TableEntity
    {
        public BralarexSoftwareUser()
        {
        }

        public BralarexSoftwareUser(string partitionKey, string rowKey) : base(partitionKey, rowKey)
        {
        }

        public string Licenza { get; set; }
        public string Lingua { get; set; }
        public string UserName { get; set; }
        public string MachineName { get; set; }
        public string Dominio { get; set; }
        public string VersioneLocale { get; set; }
        public string IpInterno { get; set; }
        public string IpEsterno { get; set; }
        public string EmailAddress { get; set; }
        public int NumeroEsecuzioni { get; set; }
        public DateTime PrimoAccesso { get; set; }
    }
}
