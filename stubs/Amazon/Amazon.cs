// Stand-in for the AWS SDK for Unity (Amazon, Amazon.Runtime, Amazon.CognitoIdentity,
// Amazon.CognitoSync, Amazon.CognitoSync.SyncManager): credentials keep their logins; the old local
// Cognito datasets are read from <persistentDataPath>/cognito_local.json, shaped
// {"<dataset name>": {"<key>": {"Value": "<string>", "SyncCount": <long>} or "<string>", ...}, ...};
// Dataset.Delete removes that dataset from the file. Nothing goes to the network.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Amazon
{
    public sealed class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");
        public string SystemName { get; }
        RegionEndpoint(string name) { SystemName = name; }
        public static RegionEndpoint GetBySystemName(string systemName) => systemName == USEast1.SystemName ? USEast1 : new RegionEndpoint(systemName);
        public override string ToString() => SystemName;
    }

    public static class UnityInitializer
    {
        /// <summary>
        /// Does nothing in this stub, unlike the AWS SDK for Unity, where this call sets the SDK up
        /// on the given game object so its callbacks can run on the main thread.
        /// </summary>
        public static void AttachToGameObject(GameObject gameObject) { }
    }
}

namespace Amazon.Runtime
{
    public class ClientConfig
    {
        public RegionEndpoint RegionEndpoint { get; set; }
    }
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials
    {
        readonly Dictionary<string, string> logins = new Dictionary<string, string>();
        /// <summary>
        /// Pool id and region are ignored in this stub, unlike the SDK, whose credentials use them
        /// to get an identity from Amazon Cognito.
        /// </summary>
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) { }

        public void AddLogin(string providerName, string token) => logins[providerName] = token;
        public string[] CurrentLoginProviders => new List<string>(logins.Keys).ToArray();
    }
}

namespace Amazon.CognitoSync
{
    public class AmazonCognitoSyncConfig : Amazon.Runtime.ClientConfig { }
}

namespace Amazon.CognitoSync.SyncManager
{
    using Amazon.CognitoIdentity;

    public class CognitoSyncManager
    {
        internal const string FileName = "cognito_local.json";

        /// <summary>
        /// Credentials and config are ignored in this stub, unlike the SDK, whose manager uses them
        /// to reach Cognito Sync; here datasets come only from the local file.
        /// </summary>
        public CognitoSyncManager(CognitoAWSCredentials cognitoCredentials, AmazonCognitoSyncConfig config) { }

        public Dataset OpenOrCreateDataset(string datasetName) => new Dataset(datasetName);

        internal static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        internal static JsonObject ReadFile()
        {
            if (!File.Exists(FilePath)) return new JsonObject();
            return JsonNode.Parse(File.ReadAllText(FilePath)) as JsonObject ?? new JsonObject();
        }
    }

    public class Record
    {
        public string Key { get; internal set; }
        public string Value { get; internal set; }
        public long SyncCount { get; internal set; }
    }

    public class Dataset
    {
        readonly string name;
        readonly Dictionary<string, Record> records = new Dictionary<string, Record>();

        internal Dataset(string name)
        {
            this.name = name;
            if (!(CognitoSyncManager.ReadFile()[name] is JsonObject set)) return;
            foreach (var p in set)
            {
                var o = p.Value as JsonObject;
                records[p.Key] = new Record
                {
                    Key = p.Key,
                    Value = Text(o != null ? o["Value"] : p.Value),
                    SyncCount = o?["SyncCount"]?.GetValue<long>() ?? 0
                };
            }
        }

        static string Text(JsonNode n) => n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();

        public IDictionary<string, string> ActiveRecords
        {
            get
            {
                var d = new Dictionary<string, string>();
                foreach (var r in records.Values) if (r.Value != null) d[r.Key] = r.Value;
                return d;
            }
        }

        public string Get(string key) => records.TryGetValue(key, out var r) ? r.Value : null;

        public Record GetRecord(string key) => records.TryGetValue(key, out var r) ? r : null;

        public void Delete()
        {
            records.Clear();
            var all = CognitoSyncManager.ReadFile();
            if (!all.Remove(name)) return;
            File.WriteAllText(CognitoSyncManager.FilePath, all.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
