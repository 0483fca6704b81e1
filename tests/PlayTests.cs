/*
 * Plays levels of collection 0 by holding the input for set seconds, then checks stars, grayscale,
 * coins, saved results, the camera, hints, the boss level and the tutorial. PlayFrom clears the
 * levels below the given one and presses Play, which starts that level. The hold times stand for
 * lines that end exact, short or overshooting. Line finds Vectrosity lines by name, while
 * Grayscale and StarsShown read the level-complete screen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using Xunit;

public class PlayTests : GameTest
{
    /// <summary>
    /// Starts collection 0 at the first level not yet cleared.
    /// </summary>
    void PlayFrom(int level)
    {
        Start();
        Cleared(0, level);
        Run("click UIPremiumPopup/BtnClose", "click UIStartGameManager/BtnPlay", "wait 1");
    }

    static VectorLine Line(string name) => VectorLine.Lines.FirstOrDefault(l => l.name == name);

    /// <summary>
    /// The finished image's _GrayscaleAmount runs from 0 for three stars to 1 for none.
    /// </summary>
    static float Grayscale => Find("UILevelCompleteManager/ImgLevel").GetComponent<Image>().material.GetFloat("_GrayscaleAmount");

    /// <summary>
    /// Counts which of Stars0 to Stars2 are shown.
    /// </summary>
    static int StarsShown => Enumerable.Range(0, 3).Count(i => Shown("UILevelCompleteManager/Stars" + i));

    [Fact] // job 8
    public void PlayingALevelWrapsTheLineAndSavesTheResult()
    {
        PlayFrom(2);
        Run("hold 1.7166", "wait 0.3");
        // Read 0.3 seconds after the hold: the line must have more than two drawn points and the
        // progress slider must have moved.
        Assert.True(Line("Line").DrawnPoints > 2);
        Assert.True(Find("UIInGameManager/SliderProgress").GetComponent<Slider>().value > 0f);
        Run("wait 5");
        Assert.True(Shown("UILevelCompleteManager/Content"));
        Assert.Equal(3, GameDataManager.SharedInstance.Star(0, 2));
        Assert.InRange(GameDataManager.SharedInstance.Percent(0, 2), 99f, 100f);
        Sprite saved = null;
        GameDataManager.SharedInstance.GetLevelImage(0, 2, sprite => saved = sprite);
        Assert.NotNull(saved);
        Assert.Contains("[Analytics] COLLECTION_PROGRESS", Log.ToString());
        Assert.Contains("[Analytics] LEVELS_PLAYED", Log.ToString());
    }

    [Theory] // job 8
    [InlineData("1.7166", 3, 0f)]
    [InlineData("1.65", 2, 0.5f)]
    [InlineData("1.6", 1, 0.8f)]
    [InlineData("1.0", 0, 1f)]
    [InlineData("2.0", 0, 1f)]
    public void StarsFollowTheLengthAndOvershootScoresNothing(string hold, int stars, float grayscale)
    {
        PlayFrom(2);
        Run("hold " + hold, "wait 8");
        Assert.Equal(stars, StarsShown);
        Assert.Equal(grayscale, Grayscale);
        Assert.Equal(stars > 0, Shown("UILevelCompleteManager/BtnNext"));
        Assert.Equal(stars, GameDataManager.SharedInstance.Star(0, 2));
        // Coins are paid by stars through {0, 10, 20, 30}, so two stars pay 20 and no stars pay
        // nothing. This is the first clear of level 2.
        Assert.Equal(new[] { 0, 10, 20, 30 }[stars], Money);
    }

    [Fact] // job 8
    public void AReplayKeepsTheBestResultAndPaysOnlyTheFirstClear()
    {
        PlayFrom(2);
        Run("hold 1.65", "wait 6");
        // The first clear, at 2 stars, pays 20. The 3-star and 1-star replays add nothing, while
        // the best result of 3 stars and about 100% is kept.
        Assert.Equal(20, Money);
        Run("click UILevelCompleteManager/BtnRetry", "wait 1", "hold 1.7166", "wait 6");
        Run("click UILevelCompleteManager/BtnRetry", "wait 1", "hold 1.6", "wait 6");
        Assert.Equal(20, Money);
        Assert.Equal(3, GameDataManager.SharedInstance.Star(0, 2));
        Assert.InRange(GameDataManager.SharedInstance.Percent(0, 2), 99f, 100f);
    }

    [Fact] // job 8
    public void TheOvershootAllowanceScalesWithTheLevelAndStaysOnRetry()
    {
        // Level 3 has scale 1.5 and length 9: an overshoot of 0.12 is allowed, 0.18 is not.
        PlayFrom(3);
        Run("hold 2.5166", "wait 6");
        Assert.Equal(3, StarsShown);
        Run("click UILevelCompleteManager/BtnRetry", "wait 1", "hold 2.5333", "wait 6");
        Assert.Equal(0, StarsShown);
    }

    [Fact] // job 14
    public void ASmallOutlineIsDrawnWholeAndTheCameraFitsTheLine()
    {
        PlayFrom(0);
        // Level 0's outline draws all 5 points and needs no zoom, so the camera keeps size 5.
        Assert.Equal(5, Line("ShapeLine").DrawnPoints);
        Assert.Equal(5f, Object.FindObjectOfType<Camera>().orthographicSize);
        PlayFrom(3);
        var camera = Object.FindObjectOfType<Camera>();
        Assert.True(camera.orthographicSize > 5f);
        var shape = Line("ShapeLine");
        // The top of the view, camera y plus orthographicSize, must reach the shape's first point
        // plus its length, within 0.001.
        Assert.True(camera.transform.position.y + camera.orthographicSize >= shape.points2[0].y + shape.GetLength() - 0.001f);
    }

    [Fact] // job 9
    public void NextPlaysOnAndRetryReplays()
    {
        PlayFrom(2);
        Run("hold 1.7166", "wait 6", "click UILevelCompleteManager/BtnNext", "wait 1");
        Assert.Contains("COLLECTION::0::LEVEL::3", Log.ToString());
        Assert.False(Shown("UILevelCompleteManager/Content"));
        Run("hold 1.0", "wait 3", "click UILevelCompleteManager/BtnRetry", "wait 1");
        // Next starts level 3 once. A short hold followed by Retry logs level 3 a second time, and
        // the shape line is drawn again.
        Assert.Equal(2, Count("COLLECTION::0::LEVEL::3"));
        Assert.NotNull(Line("ShapeLine"));
    }

    [Fact] // jobs 10 and 9
    public void TheBossIsPlayedPieceByPieceThenTheCollectionIsClearedAndLeft()
    {
        PlayFrom(4);
        Run("hold 1.2333", "wait 3");
        // The first piece done logs FINISH_BOSS::NO and puts one piece on the board. The 1.5
        // second hold then finishes the boss.
        Assert.Contains("FINISH_BOSS::NO", Log.ToString());
        Assert.Equal(1, Find("UIBossLevelBoard/PiecesContent").transform.childCount);
        Run("hold 1.5", "wait 8");
        Assert.Contains("FINISH_BOSS::YES", Log.ToString());
        Assert.Equal(2, StarsShown);
        Assert.Equal(2, GameDataManager.SharedInstance.Star(0, 4));
        Assert.True(GameDataManager.SharedInstance.IsClearCollection(0));
        // 20 is the two-star pay; the other 100 comes with the boss finishing collection 0.
        Assert.Equal(20 + 100, Money);
        Run("click UILevelCompleteManager/BtnNext", "wait 1");
        Assert.True(Shown("UICollectionManager/Transitioner"));
        Assert.Empty(GameDataManager.SharedInstance.CollectionData[0].Levels);
        // Next after the last level returns to the collections, unloads the levels and shows the
        // rate popup.
        Assert.True(Shown("UIRatePopup/Content"));
    }

    [Fact] // job 10
    public void AFailedBossPieceEndsTheRunAndANewRunStartsAfresh()
    {
        PlayFrom(4);
        // A 0.5 second hold fails the second piece, which ends the run with no stars and no Next
        // button.
        Run("hold 1.2333", "wait 3", "hold 0.5", "wait 3");
        Assert.Equal(0, StarsShown);
        Assert.False(Shown("UILevelCompleteManager/BtnNext"));
        Run("click UIInGameManager/BtnLevels", "wait 1", "click UILevelManager/LevelItems4/BtnLevel", "wait 1");
        // Reopening the boss from the list must start with an empty pieces board, and the full
        // two-piece run must then score 2 stars again.
        Assert.Equal(0, Find("UIBossLevelBoard/PiecesContent").transform.childCount);
        Run("hold 1.2333", "wait 3", "hold 1.5", "wait 8");
        Assert.Equal(2, StarsShown);
    }

    [Fact] // job 11
    public void AHintIsPaidOnceALevelAndWithTooFewCoinsOpensTheShop()
    {
        PlayFrom(2);
        Run("click UIInGameManager/BtnHint", "wait 1");
        Assert.True(Shown("UIShopManager/PopupAnimation"));
        // With too few coins the hint opens the shop and draws no Hint line.
        Assert.Null(Line("Hint"));
        Run("click UIShopManager/BtnClose", "wait 1");
        GameDataManager.SharedInstance.Money = 30;
        Run("click UIInGameManager/BtnHint", "wait 1");
        // With 30 coins a hint costs 25 and leaves 5. Its line must match the shape's length to
        // three decimal places.
        Assert.Equal(5, Money);
        Assert.Equal(Line("ShapeLine").GetLength(), Line("Hint").GetLength(), 3);
        Run("hold 1.0", "wait 3", "click UILevelCompleteManager/BtnRetry", "wait 1");
        Assert.NotNull(Line("Hint"));
        Run("click UIInGameManager/BtnHint", "wait 1");
        // After Retry the hint stays drawn, and a second tap on the same level costs nothing.
        Assert.Equal(5, Money);
    }

    [Fact] // job 12
    public void TheTutorialHoldsToTheFullLengthThenAsksForTheHint()
    {
        PlayFrom(0);
        Assert.True(Shown("UITutorialManager/Step1Hold"));
        Run("hold 0.5");
        // A short tutorial hold leaves the line's first two points at one place and saves no star.
        Assert.Equal(0f, Vector2.Distance(Line("Line").points2[0], Line("Line").points2[1]));
        Assert.Equal(0, GameDataManager.SharedInstance.Star(0, 0));
        Run("wait 1", "hold 2", "wait 6");
        Assert.Equal(3, GameDataManager.SharedInstance.Star(0, 0));
        Run("click UILevelCompleteManager/BtnNext", "wait 1");
        Assert.True(Shown("UITutorialManager/Step2"));
        Run("click UIInGameManager/BtnHint", "wait 1");
        // After Next the tutorial's second step asks for the hint; tapping Hint closes that step
        // and draws the hint line.
        Assert.False(Shown("UITutorialManager/Step2"));
        Assert.NotNull(Line("Hint"));
    }

    [Fact] // job 13
    public void LevelsLeavesTheGameForTheLevelList()
    {
        PlayFrom(2);
        Run("click UIInGameManager/BtnLevels", "wait 1");
        Assert.True(Shown("UILevelManager/BtnBack"));
        Assert.False(Shown("UIInGameManager/BtnHint"));
        // Program.Find must find no level_2 clone under GameManager, and the shape line must be
        // gone.
        Assert.Null(Program.Find("GameManager/level_2(Clone)"));
        Assert.Null(Line("ShapeLine"));
    }
}
