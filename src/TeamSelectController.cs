/*
 * Team picker for one side, red or blue. While the pointer is over this object, the search panel
 * lists the teams, filtered as the user types, using pooled result cards. Clicking a card records
 * the team in that side's static field, updates the label, raises OnTeamSelect and closes the
 * panel. After a team is set, a coroutine checks its health every 3 seconds and colors the status
 * icon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeamSelectController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// These fields are static, so they are shared by every controller and outlive any one of them;
    /// Start reads them to restore the label.
    /// </summary>
    public static TeamInfo RedselectTeam;
    public static TeamInfo BlueselectTeam;
    public Color[] TeamHealthColor;//0 good 1 error
    public Team TeamType;
    public TMP_Text TeamName;
    public Image teamStateIcon;
    public Button OpenSearchButton;
    public GameObject SearchPanel;
    public GameObject ResultCardPrefab;
    public TMP_InputField SearchInput;
    public Transform SearchResultParent;
    private List<TeamSearchResultCard> resultCards;
    private ToggleGroup toggleGroup;
    public TeamInfo[] teams;
    public Action<TeamInfo> OnTeamSelect;
    Coroutine CheckTeamHealthCor;

    void Start()
    {
        resultCards = new List<TeamSearchResultCard>();
        // The ToggleGroup on the result parent lets at most one card toggle be on at a time.
        toggleGroup= SearchResultParent.gameObject.GetComponent<ToggleGroup>();
        SearchInput.onValueChanged.AddListener(Search);
        TeamInfo team = TeamType == Team.TeamRed ? RedselectTeam : BlueselectTeam;
        if(team!=null)
        {
            SetName(team);
        }
    }

    public void SetName(TeamInfo team)
    {
        if(team!=null)
        {
            TeamName.text = $"({team.companyName}){team.teamName}";

            teamStateIcon.gameObject.SetActive(true);
            // Stops any earlier poll, so a controller only ever checks the team it currently
            // shows.
            if (CheckTeamHealthCor != null)
            {
                StopCoroutine(CheckTeamHealthCor);
                CheckTeamHealthCor = null;
            }
            CheckTeamHealthCor = StartCoroutine(CheckTeamHealth(team.teamid));
        }    
    }

    public void CloseSearchPanel()
    {
        SearchPanel.SetActive(false);
        SearchInput.text = "";
        ClearResult();
    }

    public void OpenSearchPanel()
    {
        SearchPanel.SetActive(true);
        SearchInput.text = "";
        if (teams != null)
        {
            RefreshSearchResult(teams.ToList());
        }

    }
    /// <summary>
    /// 按文字检索战队
    /// </summary>
    /// <param name="t"></param>
    public void Search(string t)
    {
        // An empty query shows every team; teams must be set by then.
        if (string.IsNullOrEmpty(t))
        {
            RefreshSearchResult(teams.ToList());
            return;
        }
        // string.Contains is ordinal and case-sensitive: the query "ab" matches "Tabby" but not
        // "ABC".
        List<TeamInfo> result = teams.Where(x => x.teamName.Contains(t)).ToList();
        if (result == null || result.Count == 0)
        {
            ClearResult();
            return;
        }
        RefreshSearchResult(result);
    }
    /// <summary>
    /// 刷新检索结果
    /// </summary>
    /// <param name="result"></param>
    public void RefreshSearchResult(List<TeamInfo> result)
    {
        // Cards are pooled by index. With 3 pooled cards and 5 results, cards 0 to 2 are refilled
        // and 2 new ones are made. With 5 cards and 2 results, cards 0 and 1 are refilled and 2 to
        // 4 are hidden.
        if (result.Count > resultCards.Count)
        {
            for (int i = 0; i < result.Count; i++)
            {
                if (i >= resultCards.Count)
                {
                   var card= Instantiate(ResultCardPrefab, SearchResultParent).GetComponent<TeamSearchResultCard>();
                    card.gameObject.SetActive(true);
                    card.ChangeState(false);
                    var team = result[i];
                    card.SetData(team);
                    // A Toggle is added only when a card is created, so each card has a single
                    // listener. The listener reads card.TeamInfo when clicked, so a reused card
                    // selects the team it shows now.
                    var _toggle= card.gameObject.AddComponent<Toggle>();
                    _toggle.group = toggleGroup;
                    _toggle.onValueChanged.AddListener(isOn =>
                    {
                        if (isOn)
                        {
                            if (TeamType == Team.TeamRed)
                            {
                                RedselectTeam= card.TeamInfo;
                            }
                            else if (TeamType == Team.TeamBlue)
                            {
                                BlueselectTeam= card.TeamInfo;
                            }
                            SetName(card.TeamInfo);
                            OnTeamSelect?.Invoke(card.TeamInfo);
                            // Closing runs ClearResult, which turns this toggle off again, so the
                            // same card can be picked on a later visit.
                            CloseSearchPanel();
                        }
                    });
                    resultCards.Add(card);
                }
                else
                {
                    var card = resultCards[i];
                    card.ChangeState(false);
                    card.gameObject.SetActive(true);
                    card.SetData(result[i]);
                }
            }
        }
        else
        {
            for (int i = 0; i < resultCards.Count; i++)
            {
                if (i >= result.Count)
                {
                    resultCards[i].gameObject.SetActive(false);
                    resultCards[i].ChangeState(false);
                }
                else
                {
                    var card = resultCards[i];
                    card.ChangeState(false);
                    card.gameObject.SetActive(true);
                    card.SetData(result[i]);
                }
            }
        }
    }

    public void ClearResult()
    {
        for (int i = 0; i < resultCards.Count; i++)
        {
            resultCards[i].gameObject.SetActive(false);
            // Setting isOn to false calls the card listener with false, which it ignores.
            resultCards[i].GetComponent<Toggle>().isOn = false;
        }
    }


    /// <summary>
    /// Resets the label, icon and polling but leaves the static selection fields as they are.
    /// </summary>
    public void ClearAll()
    {
        TeamName.text = "";
        teamStateIcon.gameObject.SetActive(false);
        if (CheckTeamHealthCor != null)
        {
            StopCoroutine(CheckTeamHealthCor);
            CheckTeamHealthCor = null;
        }
        ClearResult();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OpenSearchPanel();
    }

    /// <summary>
    /// Together with OnPointerEnter, this keeps the panel open only while the pointer is over this
    /// object.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        CloseSearchPanel();
    }

    /// <summary>
    /// Loops until SetName or ClearAll stops it, or until the GameObject is deactivated or
    /// destroyed.
    /// </summary>
    IEnumerator CheckTeamHealth(int id)
    {
        while (true)
        {
           
            GameManager.Instance.requestGather.CheckTeamHealth(id,(health)=> {
                teamStateIcon.color = health ? TeamHealthColor[0] : TeamHealthColor[1];
            },(e)=> {
                // On a failed request, a toast names the red or blue team and the icon shows the
                // error color.
                GameManager.Instance.ToastManager.ShowToast($"检测{(TeamType==Team.TeamRed?"红队":"蓝队")}连接失败");
                teamStateIcon.color = TeamHealthColor[1];
            });
            yield return new WaitForSeconds(3f);
        }       
    }
}
