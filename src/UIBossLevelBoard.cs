using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Board where the finished pieces of a boss level are put together.
/// </summary>
public class UIBossLevelBoard : MonoBehaviour
{
    public static UIBossLevelBoard SharedInstance;

    public GameObject Board;
    public RectTransform PiecesContent;

    private List<GameObject> pieces = new List<GameObject>();

    private void Awake()
    {
        SharedInstance = this;
    }

    public void EnableBossBoard(bool enable)
    {
        Board.SetActive(enable);
        PiecesContent.gameObject.SetActive(enable);
    }

    public void Reset()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i] != null)
                Destroy(pieces[i]);
        }
        pieces.Clear();
    }

    /// <summary>
    /// Moves the piece from where it was played to its own place on the board, where it takes its
    /// level scale inside the smaller board.
    /// </summary>
    public IEnumerator BossLevelFinishPiece(Image piece, float duration)
    {
        RectTransform rt = piece.rectTransform;
        Vector2 place = rt.anchoredPosition;
        Vector3 scale = rt.localScale;
        rt.SetParent(PiecesContent, true);
        pieces.Add(piece.gameObject);
        rt.DOAnchorPosX(place.x, duration);
        rt.DOAnchorPosY(place.y, duration);
        rt.DOScale(scale, duration);
        yield return new WaitForSeconds(duration);
    }

    public IEnumerator BossLevelFinishAll(float duration)
    {
        PiecesContent.DOScale(PiecesContent.localScale * 1.1f, duration / 2f).SetLoops(2, LoopType.Yoyo);
        yield return new WaitForSeconds(duration);
    }
}
