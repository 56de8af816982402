/*
 * Serializable request carrying an item definition id, and a response reporting success.
 */
namespace PRIDALIN.DQ2
{
	[System.Serializable]
	public class DeleteItemRequest : AuthenticatedServerRequest
	{
		public int itemDefId;
	}
	
	[System.Serializable]
	public class DeleteItemResponse : BaseServerResponse
	{
		public bool success;
	}
}
