/// <summary>
/// Two level kinds used by the game: normal and boss levels.
/// </summary>
public enum LEVEL_TYPE{

    LEVEL_NORMAL, LEVEL_BOSS
}
