/*
 * Drives the home page: it loads the team list into both team pickers, keeps the two sides from
 * holding the same team, and on the start button runs a chain of server calls (health check of
 * both teams, SetTeams, StartGame) before opening the game WebSocket. Each step runs only in the
 * previous step's success callback, and each failure shows a toast and goes no further. Once the
 * socket opens, the heartbeat wait starts and the game is loaded; when it closes, the wait stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class HomePageController : MonoBehaviour
{
    public Button StartGameButton;
    public TeamSelectController BlueTeam;
    public TeamSelectController RedTeam;

    private void Awake() {

       Resources.UnloadUnusedAssets();
       // Init runs in Awake, before Start sends the GetTeams request through GameManager.Instance.
       GameManager.Instance.Init();
    }

    private void Start() {
        GameManager.Instance.requestGather.GetTeams((res)=>{
            // Both pickers share one team array, but each gets its own list from ToList for its
            // search results.
            BlueTeam.teams = res;
            BlueTeam.RefreshSearchResult(res.ToList());
            RedTeam.teams = res;
            RedTeam.RefreshSearchResult(res.ToList());
            
        },(e)=>{
            GameManager.Instance.ToastManager.ShowToast("获取队伍信息失败");
            Debug.LogError("GetTeams fail:"+e.ToString());
        });

        // Choosing on blue a team that red already holds clears red's pick, so one team can't be
        // on both sides; the red handler below does the same the other way round.
        BlueTeam.OnTeamSelect += (team)=>{
            if(TeamSelectController.RedselectTeam != null && TeamSelectController.RedselectTeam.teamid == team.teamid)
                {
                    RedTeam.ClearAll();
                    TeamSelectController.RedselectTeam = null;
                }
        };


       RedTeam.OnTeamSelect += (team)=>{
            if(TeamSelectController.BlueselectTeam != null && TeamSelectController.BlueselectTeam.teamid == team.teamid)
            {
                BlueTeam.ClearAll();
                TeamSelectController.BlueselectTeam = null;
            }
       };
       StartGameButton.onClick.AddListener(()=>{

            // When the button's ClickCheck rejects the click, nothing happens; otherwise it is
            // reset before the selection is checked.
            var script = StartGameButton.GetComponent<ClickCheck>();
            if(!script.Check())
            {
                return ;
            }
            script.Reset();
            if(TeamSelectController.BlueselectTeam != null && TeamSelectController.RedselectTeam != null)
            {
                // Red's id is passed first to match CheckTeamHealth's parameters, although blue is
                // checked first inside it.
                CheckTeamHealth(TeamSelectController.RedselectTeam.teamid,TeamSelectController.BlueselectTeam.teamid,()=>{
                    SetTeamRequest request =new SetTeamRequest();
                    request.blueteamid = TeamSelectController.BlueselectTeam.teamid;
                    request.redteamid = TeamSelectController.RedselectTeam.teamid;

                    GameManager.Instance.requestGather.SetTeams(request,()=>{
                        GameManager.Instance.requestGather.StartGame(()=>{

                           // The socket is opened only after StartGame succeeds; ConnectWS waits
                           // one second before connecting.
                           StartCoroutine(ConnectWS());


                        },(e)=>{
                            GameManager.Instance.ToastManager.ShowToast("开始游戏失败");
                            Debug.LogError("start game fail:"+e.ToString());
                        });


                    },(e)=>{
                        GameManager.Instance.ToastManager.ShowToast("设置队伍失败");
                        Debug.LogError("SetTeams fail:"+e.ToString());
                    });


                });
                
                
            }
            else
            {
                GameManager.Instance.ToastManager.ShowToast("请先选择双方队伍");
            }
            
       });
    }

    /// <summary>
    /// Checks blue, then red, one request after the other; success runs only when both report
    /// healthy. A false answer and a request error give different toasts, and neither calls
    /// success.
    /// </summary>
    public void CheckTeamHealth(int redTeamId,int blueTeamId,Action success)
    {
        //检查双方队伍连接状态
         GameManager.Instance.requestGather.CheckTeamHealth(blueTeamId,(bool health)=>{
            if(health)
            {
                GameManager.Instance.requestGather.CheckTeamHealth(redTeamId,(bool redHealth)=>{
                    if(redHealth)
                    {
                        success?.Invoke();
                    }
                    else
                    {
                        GameManager.Instance.ToastManager.ShowToast("红方队伍未连接");
                    }
                },(e)=>{
                    GameManager.Instance.ToastManager.ShowToast("请检查红方队伍连接状态");
                });
            }
            else
            {
                GameManager.Instance.ToastManager.ShowToast("蓝方队伍未连接");
            }
         },(e)=>{
                GameManager.Instance.ToastManager.ShowToast("请检查蓝方队伍连接状态");
         });
    }

    IEnumerator  ConnectWS()
    {
          yield return new WaitForSeconds(1);
           // WSIP is used as given, so it has to include the scheme and host; /ws/game/v1 is
           // appended directly.
           var wsaddress = $"{GameManager.Instance.ipConfig.WSIP}/ws/game/v1";
          Debug.Log(wsaddress);
          // The handlers are assigned before Connet so the open event finds them; each assignment
          // replaces the handlers set by an earlier call.
          GameManager.Instance.networkClient.OnClientOpen = () => {
             GameManager.Instance.heartBeatManager.StartHeartBeat();
             GameManager.Instance.LoadGame();
          };
          GameManager.Instance.networkClient.OnClientClose = ()=>
          {
            GameManager.Instance.heartBeatManager.StopHeartBeat();
          };
          GameManager.Instance.networkClient.Connet(wsaddress);
      
    }
}
