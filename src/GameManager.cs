/*
 * Runs one line-drawing level. InitLevel spawns the level prefab, turns its collider outline into
 * a closed path that starts at the leftmost point, and draws it. While a touch is held, DrawLine
 * grows a vertical line from that start point; on release, PasteLineToShape bends the line along
 * the outline edge by edge. HandleOn_PasteLineFinish then scores stars by comparing the line
 * length with the outline length, pays rewards and shows the result. gameState gates the touch
 * handlers, going READY → DRAWING_LINE → PASTING_LINE, and Reset returns it to IDLE; boss levels
 * chain several pieces and average their results.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;

public class GameManager : MonoBehaviour
{
	
	/// <summary>
	/// Touch-down acts only in READY and touch-up only in DRAWING_LINE, and DrawLine keeps growing
	/// only while the state stays DRAWING_LINE.
	/// </summary>
	public enum GAME_STATE
	{
		IDLE,
		READY,
		DRAWING_LINE,
		PASTING_LINE
	}

	public static readonly int STARS_PER_LEVEL = 3;

	[Header("SHAPE CONFIG")]
	public Material ShapeMaterial;

	[Header("HINT CONFIG")]
	public Material HintMaterial;

	[Header("LINE CONFIG")]
	public Material LineMaterial;

	public static GameManager SharedInstance;

	public Camera GameCamera;

	PolygonCollider2D levelCollider;
	Image levelImage;
	/// <summary>
	/// Closed outline in the level's parent space, filled by InitLevel, whose first and last
	/// entries are both the leftmost collider point.
	/// </summary>
	Vector2[] shapePoints;

	VectorLine drawLine;
	VectorLine shapeLine;
	VectorLine hintLine;

	int levelId;
	int bossLevelId;
	int collectionId;
	LEVEL_TYPE levelType;

	GAME_STATE gameState;
	/// <summary>
	/// Keys are "collection-level", e.g. "2-5". A key's presence alone means that level's hint is
	/// paid, and it is kept only in this dictionary.
	/// </summary>
	Dictionary<string, bool> levelsUsedHint = new Dictionary<string, bool>();
	/// <summary>
	/// Star count and percent of each finished boss piece of the current run, averaged after the
	/// last piece.
	/// </summary>
	List<int> bossStarPieces = new List<int>();
	List<float> bossFillPieces = new List<float>();

	/// <summary>
	/// Extra length past the outline, in unscaled units, that still scores; InitLevel multiplies it
	/// by the level scale.
	/// </summary>
	public float OverloadLengthAllow = 0.1f;
	float overloadLengthAllowOfLevel;
	/// <summary>
	/// Seconds that each edge's bend tween takes during pasting.
	/// </summary>
	public float PasteLineSpeed = 0.04f;

	// Make sure that: PerfectPercent > GreatPercent > NotBadPercent > 0
	[Header("THIS DECIDE NUMBER OF STARS")]
	public float PerfectPercent = 99f; // >= this => 3 stars
	public float GreatPercent = 95f; // >= this => 2 stars
	public float NotBadPercent = 90f; // >= this => 1 star

	public float ShapeWidth = 0.08f;
	public float TextureScale = 2f;
	public Color ShapLineColor = Color.white;

	public float HintWidth = 0.035f;
	public Color HintLineColor = Color.white;

	public float LineWidth = 0.035f;
	public Color DrawLineColor = Color.black;
	/// <summary>
	/// Added to the line tip's y every frame while drawing.
	/// </summary>
	public float DrawLineYSpeed = 0.06f;

	void Awake ()
	{
		SharedInstance = this;

		ElvoZaTouch.On_TouchDown += HandleOn_TouchDown;
		ElvoZaTouch.On_TouchUp += HandleOn_TouchUp;

		VectorLine.SetCamera (GameCamera, true);

		Application.targetFrameRate = 60;
	}

	void Update ()
	{
		if (shapeLine != null)
		{
			// C# % keeps the sign, so the offset runs over (-1, 0]. At Time.time 0.3 it is -0.6,
			// which scrolls the outline texture two cycles a second.
			shapeLine.textureOffset = -Time.time * 2f % 1f;
		}
	}
    	
	public void InitLevel(LEVEL_TYPE levelType, int collectionId, int levelId, int bossLevelId = 0)
	{
        Debug.LogWarning("COLLECTION::" + collectionId + "::LEVEL::" + levelId);
		// Clears the previous level's lines, named coroutines and image before anything new is
		// built.
		Reset ();

		this.levelType = levelType;
		this.collectionId = collectionId;
		this.levelId = levelId;
		this.bossLevelId = bossLevelId;

		if (levelType == LEVEL_TYPE.LEVEL_BOSS)
		{
			// Piece 0 starts a boss run. Later pieces arrive through Retry with a nonzero id and
			// keep the collected results.
			if (bossLevelId == 0)
			{
				// A new boss run starts with no pieces scored, as the board starts with none.
				bossStarPieces.Clear();
				bossFillPieces.Clear();
				UIBossLevelBoard.SharedInstance.Reset();
				UIBossLevelBoard.SharedInstance.EnableBossBoard(true);
			}
		}
		else
		{
			UIBossLevelBoard.SharedInstance.EnableBossBoard(false);
		}

		// GetLevelPrefab reads the levelType field, not a parameter, so the field must be set
		// above first.
		var levelPrefab = GetLevelPrefab(collectionId, levelId, bossLevelId);

		var levelObject = Instantiate(levelPrefab);
		levelObject.transform.parent = this.transform;
		levelObject.transform.localScale = levelPrefab.transform.localScale;
		levelObject.transform.localPosition = levelPrefab.transform.localPosition;

		levelImage = levelObject.GetComponent<Image>();
		levelImage.fillAmount = 0f;
		levelImage.gameObject.SetActive (true);
		levelImage.material.shader = Shader.Find (levelImage.material.shader.name);//button material shader is replaced

		levelCollider = levelObject.GetComponent<PolygonCollider2D> ();

		shapePoints = ReArangePoints (levelCollider.points);

		var controlPoint = levelImage.rectTransform.anchoredPosition;
		var scaleOfLevel = levelImage.transform.localScale.x;
		// Maps collider-local points into the parent space: multiply by the x scale only, then add
		// the anchored position. For example, (10, 0) at scale 0.5 with anchor (100, 50) becomes
		// (105, 50).
		for (int i = 0; i < shapePoints.Length; i++)
		{
			shapePoints [i] = new Vector2 (shapePoints [i].x * (scaleOfLevel) + controlPoint.x, 
				shapePoints [i].y * (scaleOfLevel) + controlPoint.y);
		}

		// The allowed overshoot scales with the level, from the unchanged setting.
		overloadLengthAllowOfLevel = OverloadLengthAllow * scaleOfLevel;

		// Draw shape
		StartCoroutine (DrawShape ());

		// Zero stars means full grayscale while the level is unfinished.
		SetGrayscale (0);

		// Check if hint is used already
		ShowHint_AutoCall ();

		gameState = GAME_STATE.READY;

		// TUTORIAL
		if (collectionId == 0)
		{
			if (levelId == 0)
			{
				UITutorialManager.SharedInstance.PlayTutorialStep1();
			}
			else if (levelId == 1)
			{
				UITutorialManager.SharedInstance.PlayTutorialStep2();
			}
		}

		// shapeLine exists here because DrawShape builds it before its first yield, and
		// StartCoroutine runs up to that yield at once.
		CameraZoomController.SharedInstance.SetZoomWithShapeLength(shapeLine.GetLength(), shapePoints[0].y);
	}

	/// <summary>
	/// A hint already paid for redraws for free. Otherwise the price is charged once; with too
	/// little money the shop opens unless a tutorial is running.
	/// </summary>
	public void ShowHint_UserCall()
	{
		string collectionLevelName = string.Format("{0}-{1}", collectionId, levelId); // "0-0", "0-1"...

		// If paid for this Hint before
		if (levelsUsedHint.ContainsKey(collectionLevelName))
		{
			StartCoroutine(DrawHint());
			return;
		}

		else if (GameDataManager.SharedInstance.Money >= GameSettings.SharedInstance.PriceOfHint)
		{
			GameDataManager.SharedInstance.Money -= GameSettings.SharedInstance.PriceOfHint;

			levelsUsedHint.Add(collectionLevelName, true);

			StartCoroutine (DrawHint ());
		}
		else
		{
            if (!UITutorialManager.SharedInstance.IsPlayingTutorial)
            {
                UIShopManager.SharedInstance.Show();
            }
        }
	}
		
	public void Reset()
	{
		// The ref overload lets the helper clear each field, and DrawLine and DrawHint rebuild
		// their line when the field is null.
		VectorLine.Destroy (ref drawLine);
		VectorLine.Destroy (ref shapeLine);
		VectorLine.Destroy (ref hintLine);

		// Stopping by name reaches only coroutines started with a string name, as DrawLine and
		// PasteLineToShape are.
		StopCoroutine ("DrawLine");
		StopCoroutine ("PasteLineToShape");
		StopCoroutine ("SmoothDraw");

		if (levelImage != null) 
		{
			// A boss piece handed to the boss board has levelImage nulled beforehand, so it
			// survives this.
			Destroy (levelImage.gameObject);
		}

		UIInGameManager.SharedInstance.SetButtonsInteraction (true);
		UIInGameManager.SharedInstance.SetLevelProgress (0f);

		gameState = GAME_STATE.IDLE;
	}
    
	/// <summary>
	/// Retry current level
	/// </summary>
	public void Retry()
	{
		gameState = GAME_STATE.READY;
		InitLevel (levelType, collectionId, levelId, bossLevelId);
	}

	/// <summary>
	/// Hides the outline and hint while paused; on resume they are reactivated and redrawn. The
	/// drawn line is left as it is.
	/// </summary>
	public void Pause(bool isPause)
	{
		if (isPause)
		{
			if (shapeLine != null)
			{
				shapeLine.active = false;
			}

			if (hintLine != null)
			{
				hintLine.active = false;
			}
		}
		else
		{
			if (shapeLine != null)
			{
				shapeLine.active = true;
				shapeLine.Draw();
			}

			if (hintLine != null)
			{
				hintLine.active = true;
				hintLine.Draw();
			}
		}
	}
		
	/// <summary>
	/// Redraws an already-paid hint when a level loads, without charging.
	/// </summary>
	void ShowHint_AutoCall()
	{
		string collectionLevelName = string.Format("{0}-{1}", collectionId, levelId); // "0-0", "0-1"...
		if (levelsUsedHint.ContainsKey (collectionLevelName)) {
			StartCoroutine (DrawHint ());
		}
	}

	#region PRIVATE FUNCTIONS

	void HandleOn_TouchDown (Gesture gesture)
	{
		if (gameState != GAME_STATE.READY)
		{
			return;
		}

        if (UITutorialManager.SharedInstance.IsPlayingTutorial)
        {
            return;
        }

        // The state must change before DrawLine starts, because its loop runs only while
        // DRAWING_LINE holds.
        gameState = GAME_STATE.DRAWING_LINE;

		// Buttons stay locked until Reset re-enables them.
		UIInGameManager.SharedInstance.SetButtonsInteraction (false);

		StartCoroutine ("DrawLine");
	}

	void HandleOn_TouchUp (Gesture gesture)
	{
		if (gameState != GAME_STATE.DRAWING_LINE)
		{
			return;
		}

        if (UITutorialManager.SharedInstance.IsPlayingTutorial)
        {
            return;
        }

        // PASTING_LINE already ends DrawLine's loop; StopCoroutine halts it at once so the tip
        // stops growing this frame.
        gameState = GAME_STATE.PASTING_LINE;

		StopCoroutine ("DrawLine");
		StartCoroutine ("PasteLineToShape");
	}

	/// <summary>
	/// Animates a straight vertical hint from the outline start, as long as the whole outline. It
	/// takes 50 steps over 0.5 s, so each 0.01 s step reveals one more point.
	/// </summary>
	IEnumerator DrawHint()
	{
		int drawSteps = 50;
		float totalDuration = 0.5f;

		Vector2 startPos = shapePoints [0];
		Vector2 endPos = this.FindThePointWithDirectionAndDistance (startPos, startPos + Vector2.up, shapeLine.GetLength ());

		float stepDistance = Vector2.Distance (endPos, startPos) / drawSteps;
		float stepDuration = totalDuration / drawSteps;

		var pointsOnLine = new Vector2[drawSteps + 1];
		for (int i = 0; i < pointsOnLine.Length; i++) {
			pointsOnLine [i] = new Vector2 (startPos.x, startPos.y + i * stepDistance);
		}

		// An existing hint line is reused with fresh points, so repeated calls do not stack lines.
		if (hintLine == null) {
			hintLine = new VectorLine("Hint", pointsOnLine, HintLineColor, HintMaterial, HintWidth, LineType.Continuous, Joins.Weld);
			hintLine.layer = 0;
		}

		hintLine.points2 = pointsOnLine;

		for (int i = 0; i < pointsOnLine.Length; i++) 
		{
			// Reset or a finished paste can destroy the hint mid-animation, and the animation
			// stops then.
			if (hintLine == null)
			{
				yield break;
			}

			hintLine.maxDrawIndex = i;
			hintLine.Draw ();

			yield return new WaitForSeconds (stepDuration);
		}

		hintLine.maxDrawIndex = pointsOnLine.Length;
		hintLine.Draw ();
	}

	// Draw shape
	IEnumerator DrawShape()
	{
		int drawSteps = 20;
		float totalDuration = 0f;

		// With totalDuration 0 every wait is zero seconds. loopJump reveals several points per
		// step, e.g. 45 points / 20 steps = 2.
		shapeLine = new VectorLine ("ShapeLine", shapePoints, ShapLineColor, ShapeMaterial, ShapeWidth, LineType.Continuous, Joins.None);
		shapeLine.layer = 0;
		shapeLine.textureScale = TextureScale;

		float stepDuration = totalDuration / drawSteps;
		// At least one point a step, for outlines of fewer than 20 points.
		var loopJump = Mathf.Max(1, shapePoints.Length / drawSteps);

		for (int i = 0; i < shapePoints.Length; i += loopJump) 
		{
			shapeLine.maxDrawIndex = i;
			shapeLine.Draw ();

			yield return new WaitForSeconds (stepDuration);
		}

		shapeLine.maxDrawIndex = shapePoints.Length; // Fix that last point is not drew
		shapeLine.Draw ();
	}

	IEnumerator DrawLine()
	{
		// One slot per outline point plus one, so PasteLineToShape can pin each vertex and carry
		// the tip one slot further. While drawing, only slots 0 and 1 are used, and the tip rises
		// straight up from the start point.
		var linePoints = new Vector2[shapePoints.Length + 1];
		linePoints [0] = linePoints [1] = shapePoints [0];

		if (drawLine == null)
		{
			drawLine = new VectorLine ("Line", linePoints, DrawLineColor, LineMaterial, LineWidth, LineType.Continuous, Joins.Weld);
			drawLine.layer = 0;
			drawLine.maxDrawIndex = 1;//line not drewed at startup
		}

		// A fresh array each attempt discards the bent points of an earlier attempt.
		drawLine.points2 = linePoints;

		while (gameState == GAME_STATE.DRAWING_LINE)
		{
			linePoints[1].y += this.DrawLineYSpeed;

			drawLine.Draw ();

			yield return new WaitForEndOfFrame ();
		}

	}
		
	/// <summary>
	/// Paste the line to the shape when player release the finger
	/// </summary>
	IEnumerator PasteLineToShape()
	{
		// The straight line's length is fixed here, and each outline edge then consumes part of
		// it.
		var lineLength = Vector2.Distance (drawLine.points2 [0], drawLine.points2 [1]);
		var lineLengthLeft = lineLength;

		for (int i = 1; i < shapePoints.Length; i++)
		{
			// The line ends within this edge, so the tip rotates onto the edge at the remaining
			// distance and the loop stops. Example: with 5 units drawn and a first edge 3 long,
			// the else branch pins 3 and leaves 2; a second edge 4 long then takes the last 2
			// here.
			if (lineLengthLeft <= Vector2.Distance (drawLine.points2 [i - 1], shapePoints [i])) 
			{
				// find line in next discrete
				var rootPointOfVector = shapePoints [i - 1];
				var topPointOfVector = shapePoints [i];

				var topLinePointDes = this.FindThePointWithDirectionAndDistance ( rootPointOfVector, topPointOfVector, lineLengthLeft);

				// make the line top on shape
				drawLine.maxDrawIndex = i;
				yield return StartCoroutine (SmoothDraw (drawLine, i, topLinePointDes, lineLengthLeft, PasteLineSpeed));
			
				// left length = 0
				lineLengthLeft = 0f;
				break;
			}
			else {
				// Longer than this edge: swing the tip onto the edge's direction at the full
				// remaining length, past the vertex, before the vertex is pinned below.
				var rootPointOfVector = shapePoints [i - 1];
				var topPointOfVector = shapePoints [i];

				var topLinePointDes = this.FindThePointWithDirectionAndDistance (shapePoints [i - 1], shapePoints [i], lineLengthLeft);

				// make the line top on shape
				yield return StartCoroutine (SmoothDraw (drawLine, i, topLinePointDes, lineLengthLeft, PasteLineSpeed));
			}

			drawLine.maxDrawIndex = i + 1;

			// Moves the tip to the next slot and pins the vertex in its place, so the bend sits
			// exactly on the corner.
			drawLine.points2 [i + 1] = drawLine.points2 [i];
			drawLine.points2 [i] = shapePoints [i];

			lineLengthLeft -= Vector2.Distance (drawLine.points2 [i], drawLine.points2 [i - 1]);

			if (lineLengthLeft <= 0)
			{
				break;
			}

			// Update progress
			var finishAmount = (lineLength - lineLengthLeft) / shapeLine.GetLength();
			levelImage.fillAmount = finishAmount;
			UIInGameManager.SharedInstance.SetLevelProgress (finishAmount);
		}

		// This is started, not awaited, so a caller yielding on PasteLineToShape resumes while
		// scoring still runs.
		StartCoroutine (HandleOn_PasteLineFinish (lineLength));
	}
		
	/// <summary>
	/// Tweens a target from the current point to toPoint. Each update places the point
	/// lineLengthLeft away from its predecessor toward the target, so the segment rotates at
	/// constant length instead of stretching. The coroutine waits as long as the tween lasts.
	/// </summary>
	IEnumerator SmoothDraw(VectorLine vtLine, int pointIndexNeedToUpdate, Vector2 toPoint, float lineLengthLeft, float duration)
	{
		Vector2 runPoint = vtLine.points2 [pointIndexNeedToUpdate];

		DOTween.To (() => runPoint, (x) => runPoint = x, toPoint, duration)
					.OnUpdate (() => {
						var rootPointOfVector = vtLine.points2 [pointIndexNeedToUpdate - 1];
						var topPointOfVector = runPoint;

						vtLine.points2 [pointIndexNeedToUpdate] = FindThePointWithDirectionAndDistance (rootPointOfVector, topPointOfVector, lineLengthLeft);
						vtLine.Draw ();
						});

		yield return new WaitForSeconds(duration);
	}

	IEnumerator HandleOn_PasteLineFinish(float lineLength)
	{
		var levelImagePos = levelImage.transform.position;
		// CalculateStarCount also sets the image fill to the final percent.
		var starCount = CalculateStarCount (lineLength, shapeLine.GetLength());
		var percent = CalculateCompletePercent (lineLength, shapeLine.GetLength ());

		// Grayscale reflects the result before the image is shown or handed away.
		SetGrayscale(starCount);

		// Clear hint
		VectorLine.Destroy (ref hintLine);

		if (levelType == LEVEL_TYPE.LEVEL_BOSS)
		{
			// A failed boss piece ends the run at once with the result screen.
			if (starCount == 0)
			{
				yield return new WaitForSeconds (0.5f);
				
				UILevelCompleteManager.SharedInstance.Show(collectionId, levelId, 
                    levelImage.sprite, GetGrayscaleAmount(),
                    starCount, percent);

				Reset ();
				yield break;
			}
			else
			{
				yield return StartCoroutine (UIBossLevelBoard.SharedInstance.BossLevelFinishPiece(levelImage, 0.7f));
				// The board now holds this image; nulling it keeps Reset from destroying it.
				levelImage = null;

                bossStarPieces.Add(starCount);
                bossFillPieces.Add(percent);

				// Not finish all bossLevel => play next
				if (bossLevelId < (GameDataManager.SharedInstance.CollectionData[collectionId].BossLevels.Count - 1))
				{
                    // Reset runs before the wait to clear the lines. bossLevelId must rise before
                    // Retry so the next prefab loads, and being nonzero it keeps the collected
                    // results.
                    Debug.Log("FINISH_BOSS::NO");
                    Reset ();

					yield return new WaitForSeconds (0.5f);

					bossLevelId++;
					Retry ();
					yield break;
				}
				// Finish all bossLevel => show complete
				else
				{
                    Debug.Log("FINISH_BOSS::YES");
                    bossLevelId = 0;

                    percent = Mathf.Ceil(bossFillPieces.Sum() / bossFillPieces.Count);
                    // Average stars round up: pieces 3, 2, 2 give 7/3 ≈ 2.33, which becomes 3.
                    starCount = Mathf.CeilToInt(((float)bossStarPieces.Sum() / bossStarPieces.Count));

                    // The reported percent is the plain mean, e.g. 98, 96 and 91 give 95.
                    percent = bossFillPieces.Sum() / bossFillPieces.Count;

                    // Cleared so the next boss run starts from nothing.
                    bossStarPieces.Clear();
                    bossFillPieces.Clear();

					yield return StartCoroutine (UIBossLevelBoard.SharedInstance.BossLevelFinishAll(0.5f));
				}
			}
		}
		else
		{
			yield return new WaitForSeconds (0.5f);
		}

		// The result image comes from the collection's regular level list at levelId.
		var levelAvatar = GameDataManager.SharedInstance.CollectionData[collectionId].Levels[levelId].GetComponent<Image>().sprite;

		// Clear level
		if (starCount > 0)
		{
			// This is the first time play this level, give money
			if (GameDataManager.SharedInstance.Star(collectionId, levelId) == 0)
			{
				// MoneyByStar is indexed by star count, so it needs entries up to index 3; premium
				// users get the amount multiplied.
				var money = GameSettings.SharedInstance.Settings.MoneyByStar[starCount];

				if (UIPremiumPopup.SharedInstance.IsPremiumUser)
				{
					money *= GameSettings.SharedInstance.MultiplyFactorForPremium;
				}

				UIInGameManager.SharedInstance.PlayAddMoneyAnimation(money, 0.7f, levelImagePos, UIInGameManager.SharedInstance.RunMoneyEndPos.position, 1, null);

				GameDataManager.SharedInstance.ClearLevel (collectionId, levelId, starCount, percent);

				GameDataManager.SharedInstance.SaveLevelImage (collectionId, levelId, levelAvatar);

				AnalyticsManager.SharedInstance.TrackCollectionProgress(collectionId, levelId);
				AnalyticsManager.SharedInstance.TrackLevelPlayed();

				// Gives the money animation time to play before the result screen.
				yield return new WaitForSeconds (2f);
			}
			else
			{
				// Replays still record the result but pay nothing.
				GameDataManager.SharedInstance.ClearLevel (collectionId, levelId, starCount, percent);
			}

			Reset ();
		}

		// Shown for every outcome that reaches here, including zero stars, which skip the Reset
		// above.
		UILevelCompleteManager.SharedInstance.Show(collectionId, levelId, levelAvatar, GetGrayscaleAmount(), starCount, percent);
	}

	/// <summary>
	/// Overshoot beyond the allowance fails outright: with an outline of 10, an allowance of 0.2
	/// and a line of 10.3, the result is 0 stars. Otherwise, with the default thresholds, 98% gives
	/// 2 stars and 89% gives 0. It also sets the image fill as a side effect.
	/// </summary>
	int CalculateStarCount(float lineLength, float shapeLength)
	{
		if (lineLength > shapeLength + overloadLengthAllowOfLevel) 
		{
			return 0;
		}

		var percent = CalculateCompletePercent (lineLength, shapeLength);
		levelImage.fillAmount = percent / 100;

		Debug.Log ("Percent complete: " + percent);

		if (percent >= PerfectPercent) 
		{
			return 3;
		} 
		else if (percent >= GreatPercent)
		{
			return 2;
		}
		else if (percent >= NotBadPercent) 
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Clamped at 100, so an overshoot within the allowance counts as perfect.
	/// </summary>
	float CalculateCompletePercent(float lineLength, float shapeLength)
	{
		var percent = (lineLength / shapeLength) * 100;
		return percent > 100 ? 100 : percent;
	}

	/// <summary>
	/// Any other star value leaves the current amount unchanged.
	/// </summary>
	void SetGrayscale(int stars)
	{
		if (levelImage == null)
			return;
		
		if (stars == 3)
			levelImage.material.SetFloat ("_GrayscaleAmount", 0f);
		
		else if (stars == 2)
			levelImage.material.SetFloat ("_GrayscaleAmount", 0.5f);
		
		else if (stars == 1)
			levelImage.material.SetFloat ("_GrayscaleAmount", 0.8f);
		
		else if (stars == 0)
			levelImage.material.SetFloat ("_GrayscaleAmount", 1f);
	}

	/// <summary>
	/// Returns 0 when there is no image, such as after a boss piece was handed to the board.
	/// </summary>
	float GetGrayscaleAmount()
	{
		if (levelImage != null)
		{
			return levelImage.material.GetFloat ("_GrayscaleAmount");
		}

		return 0f;
	}

	GameObject GetLevelPrefab(int collectionId, int levelId, int bossLevelId)
	{
		var collectionData = GameDataManager.SharedInstance.CollectionData;
		
		if (levelType == LEVEL_TYPE.LEVEL_BOSS)
		{
			return collectionData[collectionId].BossLevels[bossLevelId];
		}

		return collectionData[collectionId].Levels[levelId];
	}

	/// <summary>
	/// Returns the point at the given distance from root toward top: root (1,1), top (1,5) and
	/// distance 2 give (1,3). Equal points normalize to zero and return root.
	/// </summary>
	Vector2 FindThePointWithDirectionAndDistance(Vector2 rootPointOfVector, Vector2 topPointOfVector, float distance)
	{
		var factor = (topPointOfVector - rootPointOfVector).normalized * distance;
		return factor + rootPointOfVector;
	}

	/// <summary>
	/// Returns n+1 points. From the leftmost point it walks the indices down to 0, wraps to the
	/// last index and walks down to the leftmost again, closing the loop; for n=4 with the leftmost
	/// at index 2 the order is 2,1,0,3,2.
	/// </summary>
	Vector2[] ReArangePoints (Vector2[] points)
	{
		// Find index of point has min x
		var minXIndex = 0;
		for (int i = 1; i < points.Length; i++)
		{
			if (points [i].x < points [minXIndex].x)
			{
				minXIndex = i;
			}
		}

		// From min going to last index
		var newPoints = new Vector2[points.Length + 1];
		System.Array.Copy (points, newPoints, points.Length);
		var newArrayIndex = 0;
		for (int i = minXIndex; i >= 0; i--)
		{
			newPoints [newArrayIndex] = points [i];
			newArrayIndex++;
		}

		// Return to min
		for (int i = points.Length - 1; i >= minXIndex; i--)
		{
			newPoints [newArrayIndex] = points [i];
			newArrayIndex++;
		}

		return newPoints;
	}

    #endregion

    #region TUTORIAL FUNCTIONS

    /// <summary>
    /// Plays the hold for the tutorial: grows the line, polling every 0.1 s until it reaches the
    /// outline length. It then trims the overshoot so the line is exactly as long as the outline.
    /// </summary>
    public IEnumerator ActionTutorialStep1_Hold(System.Action finishCallback = null)
    {
        if (gameState != GAME_STATE.READY)
        {
            yield break;
        }

        gameState = GAME_STATE.DRAWING_LINE;

        StartCoroutine("DrawLine");

        while (Vector2.Distance(drawLine.points2[0], drawLine.points2[1]) < shapeLine.GetLength())
        {
            yield return new WaitForSeconds(0.1f);
        }

        StopCoroutine("DrawLine");

        // Draw line is longer so shorten back to length of line
        Vector2 endPos = this.FindThePointWithDirectionAndDistance(drawLine.points2[0], drawLine.points2[0] + Vector2.up, shapeLine.GetLength());
        drawLine.points2[1] = endPos;
        drawLine.Draw();

        if (finishCallback != null)
        {
            finishCallback();
        }
    }

    /// <summary>
    /// A forced fail or a too-short line collapses the line and replays step 1 from READY.
    /// Otherwise pasting runs, and the callback fires when the paste coroutine ends while scoring
    /// continues.
    /// </summary>
    public IEnumerator ActionTutorialStep1_Release(bool isForceFail, System.Action finishCallback = null)
    {
        if (isForceFail)
        {
            StopCoroutine("Action_Tutorial_Step1_Hold");
            StopCoroutine("DrawLine");

            drawLine.points2[1] = drawLine.points2[0];
            drawLine.Draw();

            gameState = GAME_STATE.READY;

            UITutorialManager.SharedInstance.PlayTutorialStep1();

            yield break;
        }

        // No force fail, play like normal
        if (Vector2.Distance(drawLine.points2[0], drawLine.points2[1]) < shapeLine.GetLength())
        {
            StopCoroutine("Action_Tutorial_Step1_Hold");
            StopCoroutine("DrawLine");

            drawLine.points2[1] = drawLine.points2[0];
            drawLine.Draw();

            gameState = GAME_STATE.READY;

            UITutorialManager.SharedInstance.PlayTutorialStep1();

            yield break;
        }

        // Draw full length
        gameState = GAME_STATE.PASTING_LINE;

        yield return StartCoroutine("PasteLineToShape");

        if (finishCallback != null)
        {
            finishCallback();
        }
    }

    /// <summary>
    /// Marks the hint as used without charging, then draws it.
    /// </summary>
    public void ActionTutorialStep2_Hint(System.Action finishCallback = null)
    {
        string collectionLevelName = string.Format("{0}-{1}", collectionId, levelId); // "0-0", "0-1"...

        // If didn't pay for this Hint before
        if (!levelsUsedHint.ContainsKey(collectionLevelName))
        {
            levelsUsedHint.Add(collectionLevelName, true);
        }

        StartCoroutine(DrawHint());

        if (finishCallback != null)
        {
            finishCallback();
        }
    }

    /// <summary>
    /// True once the current level's hint is paid for or granted.
    /// </summary>
    public bool IsUsedHint()
    {
        string collectionLevelName = string.Format("{0}-{1}", collectionId, levelId); // "0-0", "0-1"...
        return levelsUsedHint.ContainsKey(collectionLevelName);
    }

    #endregion
}
