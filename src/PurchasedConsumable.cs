/// <summary>
/// A store purchase that is paid but not consumed yet: the game credits it through the server,
/// then consumes it.
/// </summary>
public class PurchasedConsumable
{
	private readonly string m_ProductID;
	private readonly string m_Receipt;
	private readonly string m_TransactionId;

	public PurchasedConsumable(string a_ProductID, string a_Receipt, string a_TransactionId)
	{
		m_ProductID		= a_ProductID;
		m_Receipt		= a_Receipt;
		m_TransactionId	= a_TransactionId;
	}

	public string ProductID { get { return m_ProductID; } }

	public string Receipt { get { return m_Receipt; } }

	public string TransactionId { get { return m_TransactionId; } }
}
