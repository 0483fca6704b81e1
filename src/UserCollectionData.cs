using System.Collections.Generic;

/// <summary>
/// The player's progress in one collection: stars and percent per played level.
/// </summary>
public class UserCollectionData
{
    public int Id;
    public List<int> Stars = new List<int>();
    public List<float> Percents = new List<float>();
    public bool IsClear;
    public bool IsReceiveGift;
}
