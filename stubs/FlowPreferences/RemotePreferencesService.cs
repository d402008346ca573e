// Stand-in for the Flow server's remote preferences service (the real Flow server is not available):
// a WCF service implementing ReaderUtils' IRemotePreferences that returns the rows of the
// smc_preferences table of the database it is given.
using System.Collections.Generic;
using System.ServiceModel;
using MySql.Data.MySqlClient;
using ReaderUtils.FlowRemotePreferences;

namespace FlowPreferences
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RemotePreferencesService : IRemotePreferences
    {
        readonly string connectionString;

        public RemotePreferencesService(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public RemotePreferenceItem[] GetPreferenceKeys()
        {
            var items = new List<RemotePreferenceItem>();
            using (var conn = new MySqlConnection(connectionString))
            using (var cmd = new MySqlCommand("SELECT KeyGroupName, KeyName, KeyValue FROM smc_preferences ORDER BY KeyGroupName, KeyName", conn))
            {
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        items.Add(new RemotePreferenceItem
                        {
                            KeyGroupName = reader.IsDBNull(0) ? null : reader.GetString(0),
                            KeyName = reader.GetString(1),
                            KeyValue = reader.IsDBNull(2) ? null : reader.GetString(2)
                        });
            }
            return items.ToArray();
        }
    }
}
