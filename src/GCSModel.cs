/*
 * Loads two local files and uses one of them to reach a remote broker. The master broker's
 * protocol, address and port come from a properties file and are copied into g2sGlobals. A
 * pipe-delimited key file under APPDATA is merged into one GCS record per instance name.
 * brokerRequest builds a query URL from those broker settings and returns the trimmed answer. The
 * constructor reads the broker settings before the key file, and both readers swallow every
 * exception, so a missing or malformed file leaves fields null or the dictionary partly filled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using g2sSysTrayApp.Properties;

namespace g2sSysTrayApp
{
    /// <summary>
    /// Pairs a text item with an occurrence count given together at construction.
    /// </summary>
    public class ChartCollection
    {
        public string Item { get; set; }
        public int Occurance { get; set; }

        public ChartCollection(string e, int o)
        {
            Item = e;
            Occurance = o;
        }

    }

    public class GCSModel
    {
        private string keyFilePath = System.Environment.GetEnvironmentVariable("APPDATA") + "\\zentabex\\gabatto\\.key";
        /// <summary>
        /// Keyed by instance name, the fourth field of a key file line, so each instance gets a
        /// single GCS record.
        /// </summary>
        public Dictionary<string, GCS> keyFileData;
        public string MasterBrokerProtocol;
        public string MasterBrokerIPAddress;
        public string MasterBrokerPort;

        /// <summary>
        /// Broker settings are read first, and the dictionary must exist before populateKeyFileData
        /// adds to it.
        /// </summary>
        public GCSModel()
        {
            populateMasterBrokerProperties();
            keyFileData = new Dictionary<string, GCS>();
            populateKeyFileData();
        }

        public void populateKeyFileData()
        {
            try
            {
                if (System.IO.File.Exists(keyFilePath))
                {
                    string[] lines = System.IO.File.ReadAllLines(System.Environment.GetEnvironmentVariable("APPDATA") + "\\zentabex\\gabatto\\.key", Encoding.Default);
                    if (!lines.Equals(""))
                    {
                        foreach (string data in lines)
                        {
                            string[] val = data.Split('|');
                          
                            // A line needs at least four fields (email, key, type, instance name)
                            // to be used, and shorter lines are skipped; a fifth field is
                            // optional.
                            if (val.Length > 3)
                            {
                                // A repeated instance name merges into the existing record.
                                // Professional always replaces type and key, and Standard replaces
                                // them only if the record is not already Professional. So Standard
                                // then Professional ends as Professional, and Professional then
                                // Standard stays Professional.
                                if (keyFileData.ContainsKey(val[3]))
                                {
                                    GCS gcs = keyFileData[val[3]];

                                    // assign key and type.
                                    if (val[2].Equals(g2sSysTrayApp.Properties.Resources.Professional)
                                       || (val[2].Equals(g2sSysTrayApp.Properties.Resources.StandardLbl) && !gcs.Type.Equals(g2sSysTrayApp.Properties.Resources.Professional)))
                                    {
                                        gcs.Type = val[2];
                                        gcs.Key = val[1];
                                    }
                                    else if (val.Length > 4 && val[2].Equals(g2sSysTrayApp.Properties.Resources.Applications))
                                    {
                                        if (val[4].Equals(g2sSysTrayApp.Properties.Resources.RedmineLbl.ToLower()))
                                        {
                                            gcs.Redmine = val[1];
                                        }

                                        else if (val[4].Equals(g2sSysTrayApp.Properties.Resources.LdapLbl.ToLower()))
                                        {
                                            gcs.Ldap = val[1];
                                        }
                                        else if (val[4].Equals(g2sSysTrayApp.Properties.Resources.TomcatLbl.ToLower()))
                                        {
                                            gcs.Tomcat = val[1];
                                        }
                                    }
                                }
                                else
                                {
                                    // The first line for an instance fills every basic field from
                                    // the first four fields.
                                    GCS gcs = new GCS();
                                    gcs.Emailid = val[0];
                                    gcs.Key = val[1];
                                    gcs.Type = val[2];
                                    gcs.InstanceName = val[3];
                                    if (val.Length > 4)
                                    {
                                        MyBase64str encoding;

                                        // The fifth field means an application name for
                                        // Applications lines and an encoded password for any other
                                        // type.
                                        if (val[2].Equals(g2sSysTrayApp.Properties.Resources.Applications))
                                        {
                                            if (val[4].Equals(g2sSysTrayApp.Properties.Resources.RedmineLbl.ToLower()))
                                            {
                                                gcs.Redmine = val[1];
                                            }
                                            else if (val[4].Equals(g2sSysTrayApp.Properties.Resources.LdapLbl.ToLower()))
                                            {
                                                gcs.Ldap = val[1];
                                            }
                                            else if (val[4].Equals(g2sSysTrayApp.Properties.Resources.TomcatLbl.ToLower()))
                                            {
                                                gcs.Tomcat = val[1];
                                            }
                                        }
                                        else
                                        {
                                            // The password text is decoded by MyBase64str set up
                                            // with "UTF-8".
                                            encoding = new MyBase64str("UTF-8");
                                            gcs.Password = encoding.Decode(val[4]);
                                        }
                                    }
                                    // Add cannot meet a duplicate here because ContainsKey was
                                    // checked above. An exception on a later line stops the loop,
                                    // but records already added stay.
                                    keyFileData.Add(gcs.InstanceName, gcs);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Asks the master broker: call with its name/value pairs, values URL-escaped. The plain
        /// text answer, trimmed; "" when the broker cannot be reached.
        /// </summary>
        public string brokerRequest(string call, params string[] nameValues)
        {
            // gMasterBrokerIP is the value populateMasterBrokerProperties stored, so an unset or
            // unreachable broker gives "" without any request.
            if (!Utility.isAlive(g2sGlobals.gMasterBrokerIP))
            {
                return "";
            }
            string query = "";
            // Items are read as name/value pairs, and a trailing name with no value is dropped.
            // For example, ("id", "a b") gives "?id=a%20b". Names are not escaped, and a null
            // value becomes an empty one.
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                query += (i == 0 ? "?" : "&") + nameValues[i] + "=" + Uri.EscapeDataString(nameValues[i + 1] ?? "");
            }
            return Utility.connectUri(MasterBrokerProtocol + "://" + MasterBrokerIPAddress + ":" + MasterBrokerPort + "/g2sbroker/" + call + query).Trim();
        }

        private void populateMasterBrokerProperties()
        {
            try
            {
                // GBDIR is joined to "conf\..." with no separator, so it must end in a backslash
                // for the path to resolve.
                string client = System.Environment.GetEnvironmentVariable("GBDIR") + "conf\\g2sClient.properties";
                if (System.IO.File.Exists(client))
                {
                    foreach (string line in System.IO.File.ReadLines(client, Encoding.Default))
                    {
                        if (!line.Equals(""))
                        {
                            // Matching uses Contains, and the value is whatever follows the last
                            // '=' on the line. For example, "port=8080" gives "8080". A later
                            // matching line overwrites an earlier one, and a key never found
                            // leaves its field null.
                            if (line.Contains("protocol="))
                            {
                                MasterBrokerProtocol = line.Substring(line.LastIndexOf("=") + 1);
                                g2sGlobals.gMasterBrokerProtocol = MasterBrokerProtocol;
                            }
                            if (line.Contains("ip="))
                            {
                                MasterBrokerIPAddress = line.Substring(line.LastIndexOf("=") + 1);
                                g2sGlobals.gMasterBrokerIP = MasterBrokerIPAddress;
                            }
                            if (line.Contains("port="))
                            {
                                MasterBrokerPort = line.Substring(line.LastIndexOf("=") + 1);
                                g2sGlobals.gMasterBrokerPort = MasterBrokerPort;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Holds one instance's data from the key file. Type and Key reflect the strongest license line
    /// seen, and Redmine, Ldap and Tomcat hold per-application keys.
    /// </summary>
    public class GCS
    {
        public string InstanceName { get; set; }
        public string IP { get; set; }
        public string Type { get; set; }
        public string Key { get; set; }
        public string Emailid { get; set; }
        public string Redmine { get; set; }
        public string Ldap { get; set; }
        public string Tomcat { get; set; }
        public string Password { get; set; }

    }
}
