using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One collection as listed in the collections JSON. Levels and BossLevels are filled from its
/// bundle at run time and never written to the JSON.
/// </summary>
public class CollectionData
{
    public int Id;
    public string Title;
    public string BundleAndroid;
    public int Version;
    public CollectionType Type;
    public bool IsCached;
    public CollectionGift CollectionGift;

    [JsonIgnore]
    public List<GameObject> Levels = new List<GameObject>();
    [JsonIgnore]
    public List<GameObject> BossLevels = new List<GameObject>();
}

public class CollectionGift
{
    public int LevelIndex;
}
