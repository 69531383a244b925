/*
 * Holds compile-time endpoint strings; Main embeds Application, and LoadAdTable extends Main.
 */
using UnityEngine;


namespace Cross
{
	public class Url {
		/// <summary>
		/// Constants fold at compile time, so using Main before its declaration is fine.
		/// </summary>
		public const string LoadAdTable = Url.Main + "/ad/loadAdTable";

		public const string ReflectPurchase = "http://pay.billing.example:8080/Jewels3BillingWeb/rest/billing/reflectPurchase"; 

		public const string Application = "jewelleryskycustomweb";

		public const string Main = "http://203.0.113.10:8080/" + Application + "/rest";
	}
}
