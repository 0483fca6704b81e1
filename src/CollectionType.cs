/*
 * Defines the three kinds of collection: free, video-unlocked and premium.
 */
using UnityEngine;

[System.Serializable]
public enum CollectionType
{
    Free,
    WatchVideo,
    Premium
}
