/*
 * Fills the end-of-match screen from a GameResult. It shows each team's share of occupied cells,
 * puts the winner and loser on the red or blue card according to the winner's team, and picks
 * which stat rows to show. The back button destroys this object and loads HomeScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ResultPageController : MonoBehaviour
{
    public TeamResultPageCard BlueTeamResult;
    public TeamResultPageCard RedTeamResult;

    public GameObject GridRate;
    public GameObject KillCount;
    public GameObject PropCount;
    public GameObject GridCount;

    public Button BackMainMenuButton;

    private void Start()
    {
        BackMainMenuButton.onClick.AddListener(BackMainMenu);
    }

    public void InitData(GameResult result)
    {

        // Unequal cell counts mean the occupied count decided the match, so the grid-count row
        // shows; otherwise the kill and prop rows show.
        bool isCountWin = result.winner.occupycount != result.loser.occupycount;

        GridRate.SetActive(true);
        GridCount.SetActive(isCountWin);
        KillCount.SetActive(!isCountWin);
        PropCount.SetActive(!isCountWin);

        // The 50/50 split stays when neither team occupied any cell, which avoids dividing by
        // zero. Example: 30 and 10 cells give 75% and 25%.
        double p1Rate = 50;
        double p2Rate = 50;
        if (result.winner.occupycount != 0 || result.loser.occupycount != 0)
        {
            p1Rate = System.Math.Round(((float)result.winner.occupycount / (result.winner.occupycount + result.loser.occupycount)) * 100, 1);
            // The loser's share is 100 minus the rounded winner's share, so the two add up to 100.
            p2Rate = System.Math.Round(100 - p1Rate, 1);

        }
        if (result.winner.teamtype == Team.TeamRed)
        {
            BlueTeamResult.SetData(result.loser, $"{p2Rate}%");
            BlueTeamResult.ChangeState(false);
            RedTeamResult.SetData(result.winner, $"{p1Rate}%");
            RedTeamResult.ChangeState(true);
        }
        else
        {
            RedTeamResult.SetData(result.loser, $"{p2Rate}%");
            RedTeamResult.ChangeState(false);
            BlueTeamResult.SetData(result.winner, $"{p1Rate}%");
            BlueTeamResult.ChangeState(true);
        }

    }

    public void BackMainMenu()
    {
        Destroy(gameObject);
        SceneManager.LoadScene("HomeScene");


    }
}
