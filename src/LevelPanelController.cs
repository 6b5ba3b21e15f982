/*
 * Drives the in-match HUD: the blue-versus-red territory bar, team and per-player panels,
 * countdown clock, round counter, view and music dropdowns, and the character models that render
 * into player avatars. Start asks the server for match info and subscribes to countdown messages
 * through MessageCenter, and OnDestroy undoes the subscription. UpdateUI handles each game state:
 * it fills the four player slots through InitPlayers, counts owned cells per team and per player,
 * and pushes blue's share to the texts and the slider material. CreateCharacterUI needs those
 * slots to be filled first.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelPanelController : MonoBehaviour
{
    /// <summary>
    /// Its material receives _rate, blue's share from 0 to 1, through SetSliderValue.
    /// </summary>
    public Image sliderImage;
    public RectTransform sliderCenterLine;

    /// <summary>
    /// Shows blue's share despite the P1 name; P2_Score shows red's.
    /// </summary>
    public TMP_Text P1_Score;

    public TMP_Text P2_Score;


    public TeamInfoUI RedTeam;
    public TeamInfoUI BlueTeam;
    public TMP_Text RedTeamName;
    public TMP_Text BlueTeamName;

    public TMP_Text LastTime;
    public TMP_Text BlueWinCount;
    public TMP_Text RedWinCount;
    public TMP_Text TotalCount;

    public TMP_Dropdown changeViewDrop;
    public TMP_Dropdown changeMusicDrop;
    public TMP_Dropdown LocalMaps;

    public List<AudioClip> bgms;

    LevelManager levelManager;

    private AudioManager audioManager;

    private Material sliderM;

    /// <summary>
    /// Character UI objects keyed by player id; ClearCharacter destroys them all.
    /// </summary>
    private Dictionary<int, GameObject> characterUIDic;

    float silderLength;
    float redScore = 0;
    float blueScore = 0;
    int redP1Score = 0;
    int redP2Score = 0;
    int blueP1Score = 0;
    int blueP2Score = 0;

    /// <summary>
    /// Per-team slots filled by InitPlayers, with the lower id in P1 and the higher in P2.
    /// </summary>
    UnityPlayer redP1;
    UnityPlayer redP2;
    UnityPlayer blueP1;
    UnityPlayer blueP2;

    void Awake()
    {
        sliderM = sliderImage.material;
        levelManager = FindFirstObjectByType<LevelManager>();
        audioManager = FindFirstObjectByType<AudioManager>();
        characterUIDic = new Dictionary<int, GameObject>();
    }

    // Start is called before the first frame update
    void Start()
    {
        silderLength = sliderImage.rectTransform.rect.width;
        // The callback runs when the request finishes; a null info leaves the win counts and round
        // text as they were.
        GameManager.Instance.requestGather.GetMatchInfo(
            (info) =>
            {
                if (info != null)
                {
                    BlueWinCount.text = info.blue_score.ToString();
                    RedWinCount.text = info.red_score.ToString();
                    // The round shown is wins so far plus one: blue 2 and red 1 with 5 matches
                    // gives round 4 of 5.
                    TotalCount.text = string.Format("第{0}局/共{1}局",
                        info.blue_score + info.red_score + 1,
                        (info.total_match_number));
                }
            }, (e) => { Debug.LogError("GetMatchInfo fail:" + e.ToString()); });
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage(UnityMessageGather.CountTime,
            OnCountTimeMessage);
        SetSliderValue(0.5f);
    }


    private void OnDestroy()
    {
        ClearCharacter();
        // A method group makes a new delegate, but delegates with the same target and method
        // compare equal, so this removes the handler added in Start.
        SingletonMonobehaviour<MessageCenter>.Instance?.UnRegisterMessage(UnityMessageGather.CountTime,
            OnCountTimeMessage);
    }


    public void ClearCharacter()
    {
        foreach (var item in characterUIDic.Values)
        {
            // Unity reports a destroyed object as null, so entries already destroyed elsewhere are
            // skipped.
            if (item != null)
            {
                Destroy(item);
            }
        }

        characterUIDic.Clear();
    }

    public void OnCountTimeMessage(UnityMessageBase message)
    {
        // Any other message type makes the cast yield null, and the message is ignored.
        var countMessage = message as UnityMessageBase<int>;
        if (countMessage != null)
        {
            var time = countMessage.Data;
            // Seconds become mm:ss: 125 gives 02 and 05, shown as 02:05.
            LastTime.text = $"{(time / 60).ToString("00")}:{(time % 60).ToString("00")}";
        }
    }

    /// <summary>
    /// Sorts each team's players into slots by id. With red ids 7 then 3, 7 first takes P1; 3 is
    /// lower, so 7 moves to P2 and 3 takes P1. Players of any other team are skipped.
    /// </summary>
    public void InitPlayers(UnityPlayer[] players)
    {
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].team == Team.TeamRed)
            {
                if (redP1 == null)
                {
                    redP1 = players[i];
                }
                else
                {
                    if (players[i].id > redP1.id)
                    {
                        redP2 = players[i];
                    }
                    else
                    {
                        redP2 = redP1;
                        redP1 = players[i];
                    }
                }
            }
            else if (players[i].team == Team.TeamBlue)
            {
                if (blueP1 == null)
                {
                    blueP1 = players[i];
                }
                else
                {
                    if (players[i].id > blueP1.id)
                    {
                        blueP2 = players[i];
                    }
                    else
                    {
                        blueP2 = blueP1;
                        blueP1 = players[i];
                    }
                }
            }
        }
    }

    public void UpdateUI(RegularUnity state)
    {
        var grid = state.map.grid;
        var players = state.players;
        redScore = 0f;
        blueScore = 0f;
        redP1Score = 0;
        redP2Score = 0;
        blueP1Score = 0;
        blueP2Score = 0;
        // Slots are filled only while one of them is still null, so once all four are set, later
        // states leave them unchanged.
        if (redP1 == null || redP2 == null || blueP1 == null || blueP2 == null)
        {
            InitPlayers(players);
        }

        // Team names are written once, from each P1's data, and left alone while the text is
        // non-empty.
        if (string.IsNullOrEmpty(RedTeamName.text))
        {
            RedTeamName.text = string.Format("({0}){1}", redP1.companyName, redP1.TeamName);
        }

        if (string.IsNullOrEmpty(BlueTeamName.text))
        {
            BlueTeamName.text = string.Format("({0}){1}", blueP1.companyName, blueP1.TeamName);
        }
        for (int i = 0; i < grid.Length; i++)
        {
            for (int j = 0; j < grid[i].Length; j++)
            {
                // A team cell whose owner_id matches neither slot still counts toward the team
                // total, so the two player counts may sum to less than it.
                if (grid[i][j].ownership == OwnershipStatus.OwnershipRed)
                {
                    if (grid[i][j].owner_id == redP1.id)
                    {
                        redP1Score++;
                    }
                    else if (grid[i][j].owner_id == redP2.id)
                    {
                        redP2Score++;
                    }

                    redScore++;
                }
                else if (grid[i][j].ownership == OwnershipStatus.OwnershipBlue)
                {
                    if (grid[i][j].owner_id == blueP1.id)
                    {
                        blueP1Score++;
                    }
                    else if (grid[i][j].owner_id == blueP2.id)
                    {
                        blueP2Score++;
                    }

                    blueScore++;
                }
            }
        }

        float v = 0.5f;
        // With no owned cells the bar stays at the 0.5 midpoint, which also avoids dividing by
        // zero.
        if (blueScore != 0 || redScore != 0)
        {
            // Blue's share of owned cells: blue 30 and red 10 give 0.75.
            v = blueScore / (blueScore + redScore);
        }

        double first = System.Math.Round(v * 100, 1);
        // Red's text is 100 minus blue's rounded value: blue 1 and red 2 give 33.3% and 66.7%.
        double second = System.Math.Round(100 - first, 1);
        P1_Score.text = first + "%";
        P2_Score.text = second + "%";
        SetSliderValue(v);

        // Each panel gets the live player data and the cell count worked out above for its slot.
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].id == redP1.id)
            {
                RedTeam.P1.UpdateData(players[i], redP1Score);
            }
            else if (players[i].id == redP2.id)
            {
                RedTeam.P2.UpdateData(players[i], redP2Score);
            }
            else if (players[i].id == blueP1.id)
            {
                BlueTeam.P1.UpdateData(players[i], blueP1Score);
            }
            else if (players[i].id == blueP2.id)
            {
                BlueTeam.P2.UpdateData(players[i], blueP2Score);
            }
        }
    }


    public void StartGame()
    {
        // Nothing happens until a map is chosen; the level is loaded before StartGame is called.
        if (LevelManager.CurrentMap != null)
        {
            levelManager.LoadLevel(LevelManager.CurrentMap);

            levelManager.StartGame();
        }
    }

    public void CreateCharacterUI(UnityPlayer player)
    {
        // A repeat call for the same id returns early, so each player gets at most one character
        // UI.
        if (characterUIDic.ContainsKey(player.id))
        {
            return;
        }


        // The prefab path is CharacterBasePath, a slash, then the player's style followed by UI.
        var res = Instantiate(Resources.Load<GameObject>(string.Format("{0}/{1}UI",
            GameManager.Instance.levelManager.CharacterBasePath, player.style)));
        res.SetActive(true);

        // Placed at local (1000, 1000, 1000), away from the origin, while its child camera renders
        // it into an avatar texture.
        res.transform.localPosition = new Vector3(1000f, 1000f, 1000f);


        characterUIDic.Add(player.id, res);
        res.GetComponent<CandyCharacterUIState>().PlayerId = player.id;

        var cam = res.GetComponentInChildren<Camera>(true);
        // The camera's output goes to the avatar texture of the slot holding this id; a player in
        // no slot gets none.
        if (player.id == blueP1.id)
        {
            cam.targetTexture = BlueTeam.P1.Avatar.texture as RenderTexture;
        }
        else if (player.id == blueP2.id)
        {
            cam.targetTexture = BlueTeam.P2.Avatar.texture as RenderTexture;
        }
        else if (player.id == redP1.id)
        {
            cam.targetTexture = RedTeam.P1.Avatar.texture as RenderTexture;
        }
        else if (player.id == redP2.id)
        {
            cam.targetTexture = RedTeam.P2.Avatar.texture as RenderTexture;
        }
    }

    public void InitViewDrop()
    {
        // Old options and listeners are cleared first, so repeated calls don't stack handlers or
        // duplicate entries.
        changeViewDrop.ClearOptions();
        changeViewDrop.onValueChanged.RemoveAllListeners();
        List<TMP_Dropdown.OptionData> op = new List<TMP_Dropdown.OptionData>();
        op.Add(new TMP_Dropdown.OptionData() { text = "Main" });
        for (int i = 0; i < levelManager.playerCamera.Count; i++)
        {
            op.Add(new TMP_Dropdown.OptionData() { text = levelManager.playerCamera[i].name });
        }

        changeViewDrop.options = op;
        // The raw index goes to ChangeView: 0 is the Main entry and k is playerCamera[k - 1].
        changeViewDrop.onValueChanged.AddListener((index) => { levelManager.ChangeView(index); });
        changeViewDrop.RefreshShownValue();
    }


    public void ChangeBgm(int index)
    {
        // index must lie within bgms.
        var clip = bgms[index];
        audioManager.PlayBgm(clip);
    }


    public void Reset()
    {
        SetSliderValue(0.5f);
        P1_Score.text = "50%";
        P2_Score.text = "50%";
    }

    public void SetSliderValue(float v)
    {
        sliderM.SetFloat("_rate", v);
    }

    public void RefreshScoreUI(int p1, int p2)
    {
        int total = p1 + p2;
        // A zero total or a tie shows an even split and returns before dividing.
        if (total == 0 || p1 == p2)
        {
            SetSliderValue(0.5f);
            P1_Score.text = "50%";
            P2_Score.text = "50%";
            return;
        }

        // p1's share: 3 and 1 give 0.75, shown as 75% and 25%.
        float v = ((float)p1) / total;
        double first = System.Math.Round(v * 100, 1);
        double second = System.Math.Round(100 - first, 1);
        P1_Score.text = first + "%";
        P2_Score.text = second + "%";
        SetSliderValue(v);
    }

    /// <summary>
    /// The final share and a toast naming the winner; P1 is the blue team.
    /// </summary>
    public void ShowResult(int p1, int p2)
    {
        RefreshScoreUI(p1, p2);
        // p1 above p2 picks the first text, p1 below p2 the second, and a tie the third.
        GameManager.Instance.ToastManager.ShowToast(p1 > p2 ? "蓝方胜利" : p1 < p2 ? "红方胜利" : "平局");
    }
}
