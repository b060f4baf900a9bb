/*
 * Checks that BootstrapperApplicationData reads bundle and package properties from WiX
 * bootstrapper data XML, and that it falls back for unknown packages and unreadable sizes.
 */
using System.Xml;
using Xunit;

namespace Torlatix.Nlp.Setup.UI.Tests
{
    public class BootstrapperApplicationDataTests
    {
        /// <summary>
        /// Holds one bundle and two packages; the second package has a non-numeric InstalledSize so
        /// the fallback can be exercised.
        /// </summary>
        private static BootstrapperApplicationData Load()
        {
            var document = new XmlDocument();
            document.LoadXml(
                "<BootstrapperApplicationData xmlns='http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData'>" +
                "<WixBundleProperties DisplayName='NLP Components 3.0' />" +
                "<WixPackageProperties Package='Nlp' DisplayName='NLP Core' InstalledSize='1048576' />" +
                "<WixPackageProperties Package='vcredist_x64.exe' DisplayName='VC runtime' InstalledSize='large' />" +
                "</BootstrapperApplicationData>");
            return new BootstrapperApplicationData(document);
        }

        [Fact]
        public void ReadsBundleAndPackageProperties()
        {
            var data = Load();

            Assert.Equal("NLP Components 3.0", data.GetBundleDisplayName());
            Assert.Equal("NLP Core", data.GetPackageDisplayName("Nlp"));
            // The attribute text 1048576 comes back as a number of bytes, which is 1 MiB.
            Assert.Equal(1048576, data.GetPackageInstalledSize("Nlp"));
        }

        [Fact]
        public void UnknownPackageAndBadSizeFallBack()
        {
            var data = Load();

            // A missing package's display name falls back to its id and its size to 0; an
            // unparsable size also reads as 0, which InstallCost then adds as nothing.
            Assert.Equal("Missing", data.GetPackageDisplayName("Missing"));
            Assert.Equal(0, data.GetPackageInstalledSize("Missing"));
            Assert.Equal(0, data.GetPackageInstalledSize("vcredist_x64.exe"));
        }
    }
}
