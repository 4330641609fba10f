/*
 * Holds one in-app purchase's product, store item and id, together with the callbacks for success
 * and failure.
 */
using ServerObjects;
using System;
using UnityEngine.Purchasing;
namespace VALBEVIK
{
	public class PurchaseOperation
	{
		public System.Action<Product, ServerObj_Response> onComplete;
		public System.Action<Product, string, string> onFailure;

		public Product product;
		public GSStoreItems storeItem;

		public string productId;
	}
}
