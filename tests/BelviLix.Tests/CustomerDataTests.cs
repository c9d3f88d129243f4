using System.IO;
using BelviLix.Plugins.Models;
using Xunit;

namespace BelviLix.Tests
{
    public class CustomerDataTests
    {
        [Fact]
        public void CustomerDataIsReadFromItsSettingsFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, CustomerData.FileName),
                "<CustomerData><Customer>Obrevel</Customer><ApplicationName>BelviLix test</ApplicationName>" +
                "<XMLDownloadUrl>http://localhost:8080/results/</XMLDownloadUrl><RegistryFolder>HKEY_CURRENT_USER\\Software\\Obrevel</RegistryFolder></CustomerData>");

            var customerData = CustomerData.Read(folder);

            Assert.Equal("Obrevel", customerData.Customer);
            Assert.Equal("http://localhost:8080/results/", customerData.XMLDownloadUrl);
            Assert.Null(customerData.Logo);
            Assert.StartsWith("BelviLix test - ", customerData.GetApplicationNameVersion());

            var tempPath = Utils.GetApplicationTempPath(customerData.ApplicationName);
            File.WriteAllText(tempPath + "result.xml", "<x/>");
            customerData.ApplicationTempFilesClear();
            Assert.False(File.Exists(tempPath + "result.xml"));
        }
    }
}
