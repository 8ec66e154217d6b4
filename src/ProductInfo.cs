using UnityEngine;

// A product of the store: its ID and the method InAppPurchaseManager sends to its object when
// the product is bought (with the quantity).
public class ProductInfo : ScriptableObject
{
	public string m_id = string.Empty;
	public string m_handlerMethod;

	public string ID { get { return m_id; } }
}
