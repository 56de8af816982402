/*
 * Request carries a gold amount; response returns success plus the server's gold and gem balances.
 */
namespace PRIDALIN.DQ2
{
	[System.Serializable]
	public class PurchaseMissingGoldRequest : AuthenticatedServerRequest
	{
		public long goldAmount;
	}
	
	[System.Serializable]
	public class PurchaseMissingGoldResponse : BaseServerResponse
	{
		public bool success;
		public long serverGoldBalance;
		public long serverGemBalance;
	}
}
