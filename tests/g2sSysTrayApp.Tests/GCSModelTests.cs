/*
 * Writes a key file and a broker properties file, then checks what a new GCSModel reads from them.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace g2sSysTrayApp.Tests
{
    public class GCSModelTests
    {
        [Fact]
        public void ReadsTheKeyFileAndTheBrokerSettings()
        {
            Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "gb", "conf"));
            // The blank line must not disturb the broker settings that follow it.
            File.WriteAllLines(Path.Combine(TestEnvironment.Root, "gb", "conf", "g2sClient.properties"), new[] { "broker.protocol=https", "", "broker.ip=127.0.0.1", "broker.port=8443" });
            // A non-ASCII password checks that the fifth field is decoded as Base64 of UTF-8
            // bytes.
            string password = Convert.ToBase64String(Encoding.UTF8.GetBytes("pässword"));
            File.WriteAllLines(Path.Combine(TestEnvironment.GabattoDir, ".key"), new[]
            {
                "a@example.com|S-KEY|Standard|first",
                "a@example.com|P-KEY|Professional|first",
                "a@example.com|S-KEY2|Standard|first",
                "a@example.com|R-KEY|Applications|first|redmine",
                "a@example.com|L-KEY|Applications|first|ldap",
                "a@example.com|T-KEY|Applications|first|tomcat",
                "b@example.com|B-KEY|Standard|second|" + password,
                "too|short",
            });

            GCSModel model = new GCSModel();

            // Lines are grouped by instance name, giving two instances; the two-field line is
            // ignored.
            Assert.Equal(2, model.keyFileData.Count);
            GCS first = model.keyFileData["first"];
            // Professional outranks Standard: the later Standard line for first does not replace
            // the P-KEY entry.
            Assert.Equal("Professional", first.Type);
            Assert.Equal("P-KEY", first.Key);
            Assert.Equal("a@example.com", first.Emailid);
            // Applications lines add no instance of their own; their fifth field names which of
            // the instance's keys they fill.
            Assert.Equal(new[] { "R-KEY", "L-KEY", "T-KEY" }, new[] { first.Redmine, first.Ldap, first.Tomcat });
            Assert.Equal("pässword", model.keyFileData["second"].Password);
            Assert.Equal(new[] { "https", "127.0.0.1", "8443" }, new[] { model.MasterBrokerProtocol, model.MasterBrokerIPAddress, model.MasterBrokerPort });
            Assert.Equal("127.0.0.1", g2sGlobals.gMasterBrokerIP);
        }
    }
}
