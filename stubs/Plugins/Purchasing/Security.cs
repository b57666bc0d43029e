// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): no receipt is ever valid.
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
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			// Throws for every receipt, even one Unity IAP would accept.
			throw new IAPSecurityException("No valid receipt: billing is unpaid.");
		}
	}
}
