/*
 * One row in the team search list: SetData stores the team and shows "(company)team", and the Bg
 * highlight turns on while the pointer is over the row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeamSearchResultCard : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{
    public TeamInfo TeamInfo;
    public TMP_Text NameText;
    public Image Bg;

    public void SetData(TeamInfo TeamInfo)
    {
        this.TeamInfo = TeamInfo;
        string name = $"({TeamInfo.companyName}){TeamInfo.teamName}";
        NameText.text = name;
    }

    public void ChangeState(bool select)
    {
        Bg.gameObject.SetActive(select);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ChangeState(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ChangeState(false);
    }
}
