/// <summary>
/// Shop entry with an id, a price text and an integer value.
/// </summary>
public class ShopProductModel
{
    public string Id;
    public string Price;
    public int Value;
}
