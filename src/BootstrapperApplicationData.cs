/*
 * Reads bundle and package properties from an XML document whose elements are in the bootstrapper
 * application data namespace. That namespace is bound to the prefix bad so XPath queries can match
 * the elements. Package lookups fall back to a default value when they fail.
 */
#region

using System;
using System.Xml;
using Microsoft.Tools.WindowsInstallerXml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

#endregion

namespace Torlatix.Nlp.Setup.UI
{
    public class BootstrapperApplicationData
    {
        private readonly XmlDocument _Document;
        private readonly XmlNamespaceManager _Manager;


        public BootstrapperApplicationData(XmlDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            this._Document = document;
            this._Manager = new XmlNamespaceManager(this._Document.NameTable);
            // XPath does not match namespaced elements by their bare name, so every query below
            // uses the bad prefix registered here.
            this._Manager.AddNamespace("bad", "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData");
        }


        private string GetBundleProperty(string property)
        {
            return this._Document.DocumentElement.SelectSingleNode("bad:WixBundleProperties", this._Manager).Attributes[property].Value;
        }

        private string GetPackageProperty(string package, string property)
        {
            // Selects the first WixPackageProperties element whose Package attribute equals the
            // given id; a missing element or attribute makes this throw, and the callers below
            // catch that.
            return this._Document.DocumentElement.SelectSingleNode($"bad:WixPackageProperties[@Package='{package}']", this._Manager).Attributes[property].Value;
        }


        public string GetBundleDisplayName()
        {
            return GetBundleProperty("DisplayName");
        }

        public string GetPackageDisplayName(string package)
        {
            try
            {
                return this.GetPackageProperty(package, "DisplayName");
            }
            catch (Exception)
            {
                // Any failure, such as an unknown package id, yields the id itself as the display
                // name.
                return package;
            }
        }

        public int GetPackageInstalledSize(string package)
        {
            try
            {
                return int.Parse(this.GetPackageProperty(package, "InstalledSize"));
            }
            catch (Exception)
            {
                // A missing or non-numeric size is reported as 0.
                return 0;
            }
        }
    }
}
