// Stand-in for the store plug-in's product record: a product the store offers.
public class StoreKitProduct
{
	public string productIdentifier;
}
