/*
 * Holds one transfer record: an id, a description, and a name, key and container string for a
 * source and a destination.
 */
namespace FromAzureBlobToAzureBlob
{
    public class AzureToAzureServer
    {
        public int id { get; set; }
        public string description { get; set; }
        public string sourcename { get; set; }
        /// <summary>
        /// Every property is a plain settable string or int with no checks, so unset strings stay
        /// null.
        /// </summary>
        public string sourcekey { get; set; }
        public string sourcecontainer { get; set; }
        public string destname { get; set; }
        public string destkey { get; set; }
        public string descontainer { get; set; }

    }
}
