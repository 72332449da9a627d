// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security) and the generated
// obfuscated key classes (GooglePlayTangle, AppleTangle), which hold no keys: their data is empty.
// With no keys no store receipt can be verified, so Validate refuses every receipt (IAPSecurityException).
using System;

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
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("Receipt cannot be verified");
        }
    }
}
