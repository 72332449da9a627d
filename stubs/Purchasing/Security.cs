// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security) and the generated
// obfuscated key classes (GooglePlayTangle, AppleTangle), which hold no keys: their data is empty.
// With no keys no store receipt can be verified, so Validate refuses every receipt
// (IAPSecurityException) except one this process's TestStore issued for this bundle id.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
    }

    public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public GooglePurchaseState purchaseState { get; internal set; }
        public string purchaseToken { get; internal set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string originalTransactionIdentifier { get; internal set; }
        public DateTime cancellationDate { get; internal set; }
        public int quantity { get; internal set; }
    }

    public static class GooglePlayTangle
    {
        static readonly byte[] data = new byte[0];
        public static byte[] Data() => (byte[])data.Clone();
    }

    public static class AppleTangle
    {
        static readonly byte[] data = new byte[0];
        public static byte[] Data() => (byte[])data.Clone();
    }

    public class CrossPlatformValidator
    {
        readonly string bundleId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            bundleId = appBundleId;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (string.IsNullOrEmpty(unityIAPReceipt) || !TestStore.issued.Contains(unityIAPReceipt))
                throw new IAPSecurityException("Receipt cannot be verified");
            using (var doc = JsonDocument.Parse(unityIAPReceipt))
            {
                var payload = JsonSerializer.Deserialize<Dictionary<string, string>>(doc.RootElement.GetProperty("Payload").GetString());
                if (payload["packageName"] != bundleId)
                    throw new IAPSecurityException("Receipt is for another application: " + payload["packageName"]);
                return new IPurchaseReceipt[]
                {
                    new GooglePlayReceipt
                    {
                        productID = payload["productId"],
                        purchaseToken = payload["purchaseToken"],
                        purchaseState = GooglePurchaseState.Purchased
                    }
                };
            }
        }
    }
}
