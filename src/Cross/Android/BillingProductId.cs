//--------------------------------------------------------------
//	Billing.cs
//	課金
//--------------------------------------------------------------
namespace Cross.Android
{
    /// <summary>
    /// Only one product is defined, continueticket, which gets the value 0 as the enum's first
    /// member.
    /// </summary>
    public enum BillingProductId
    {
        ///////////////////////////////////////
        // Key名
        ///////////////////////////////////////
        // 引き継ぎコード
        continueticket,
    }
}
