/// <summary>
/// Subscription entry; the first entry's Id is the default active subscription.
/// </summary>
public class SubscriptionProductModel
{
    public string Id;
    public string Description;
}
