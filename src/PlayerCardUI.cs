/*
 * Shows a player's bomb count, bomb range, speed and owned-point score. It caches the last shown
 * values so that text and a scale pulse change only when a value changes. Any value rising above
 * its cached one also sends a HappyAction state message for that player through MessageCenter.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCardUI : MonoBehaviour
{
    public TMP_Text BombCount;
    public TMP_Text BombRange;
    public TMP_Text Speed;

    public TMP_Text TotalOwnPoint;

    public RawImage Avatar;

    /// <summary>
    /// Starting at -1 means the first UpdateData with non-negative values treats every field as
    /// changed, so all of them are written and pulse, and the happy message is sent.
    /// </summary>
    private int bombCount = -1;
    private int bombRange = -1;
    private int speed = -1;
    private int totalOwnPoint = -1;

    public void UpdateData(UnityPlayer player, int ownerScore)
    {
        if(player.bombpackcount > bombCount || player.sweetpotioncount > bombRange || player.agilitybootscount > speed || ownerScore > totalOwnPoint)
        {
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new CharacterUIStateMessage()
            {
                PlayerId = player.id,
                CharacterUIState = (int)CharacterUIState.HappyAction
            });
        }

        if (bombCount != player.bombpackcount)
        {
            bombCount = player.bombpackcount;
            BombCount.text = player.bombpackcount.ToString();

            // Scales up to 1.5 over 0.2 s, then the yoyo loop brings it back, 0.4 s in all.
            BombCount.transform.DOScale(Vector3.one * 1.5f, 0.2f).From(Vector3.one).SetLoops(2, LoopType.Yoyo);
        }

        if (bombRange != player.sweetpotioncount)
        {
            bombRange = player.sweetpotioncount;
            BombRange.text = player.sweetpotioncount.ToString();
            BombRange.transform.DOScale(Vector3.one * 1.5f, 0.2f).From(Vector3.one).SetLoops(2, LoopType.Yoyo);
        }

        if (speed != player.agilitybootscount)
        {
            speed = player.agilitybootscount;
            Speed.text = player.agilitybootscount.ToString();
            Speed.transform.DOScale(Vector3.one * 1.5f, 0.2f).From(Vector3.one).SetLoops(2, LoopType.Yoyo);

        }

        if (totalOwnPoint != ownerScore)
        {
            // A score change updates the text without a pulse.
            totalOwnPoint = ownerScore;
            TotalOwnPoint.text = ownerScore.ToString();
        }

    }
}
