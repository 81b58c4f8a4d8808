namespace GameUpdater
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows.Forms;
    using System.Xml.Linq;

    /// <summary>
    /// Reads GameVersion.xml: a root GameVersion with a Version element and a Description element
    /// holding one Line element per patch-notes line. The local file lies in the working directory,
    /// the server's in the update folder.
    /// </summary>
    public class XMLProcessing
    {
        private static string LocalXmlPath => Directory.GetCurrentDirectory() + "\\GameVersion.xml";

        private string serverXMLLocation = "http://updates.example/update";
        private Form owner;

        public XMLProcessing(Version currentVersion, Form owner)
        {
            this.CurrentVersion = currentVersion;
            this.owner = owner;
        }

        public Version CurrentVersion { get; set; }

        public Version ServerVersion { get; private set; }

        /// <summary>
        /// Null when the local file is missing or unreadable.
        /// </summary>
        public static Version loadLocalXml()
        {
            try
            {
                return readVersion(XDocument.Parse(File.ReadAllText(LocalXmlPath)));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        public void setServerXMLLocation(string location)
        {
            this.serverXMLLocation = location;
        }

        /// <summary>
        /// Runs on the check thread, so every failure ends in a message and a result, never a throw.
        /// An unreadable server file offers the download anyway; an unreachable server gives false.
        /// </summary>
        public bool checkForUpdate()
        {
            string serverXml;
            try
            {
                using (WebClient client = new WebClient())
                {
                    serverXml = client.DownloadString(this.serverXMLLocation + "/GameVersion.xml");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                ErrorMessages.showError(ErrorType.ServerNotResponding, this.owner);
                return false;
            }

            try
            {
                this.ServerVersion = readVersion(XDocument.Parse(serverXml));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return ErrorMessages.showError(ErrorType.XmlError, this.owner) == DialogResult.Yes;
            }

            return this.CurrentVersion == null || this.ServerVersion > this.CurrentVersion;
        }

        /// <summary>
        /// Empty when the local file is missing or unreadable.
        /// </summary>
        public string[] getLocalUpdateDescription()
        {
            try
            {
                return XDocument.Parse(File.ReadAllText(LocalXmlPath)).Root.Element("Description").Elements("Line").Select(line => line.Value).ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return new string[0];
            }
        }

        private static Version readVersion(XDocument gameVersionXml)
        {
            return Version.Parse(gameVersionXml.Root.Element("Version").Value);
        }
    }
}
