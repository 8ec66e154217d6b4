// Stand-in for the store plug-in's transaction record: a product bought, or restored, on this device.
public class StoreKitTransaction
{
	public string productIdentifier;
	public int quantity;
}
