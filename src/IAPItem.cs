// A jewel pack sold in the store (RiverPurchaseManager's list).
public class IAPItem
{
	public string ItemId { get; set; }
	public string ProductId { get; set; }
	public int Jewels { get; set; }
	public float Price { get; set; }
}
