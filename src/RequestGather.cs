/*
 * Wraps the game server's HTTP API with one method per endpoint. Each method builds its URL from
 * BaseUrl, sends the request through Best.HTTP and reports through success or fail callbacks. A
 * response counts as success only when it exists, reports IsSuccess and has status 200; anything
 * else becomes an ErrorMessage. POST bodies go out as JSON upload streams, and SetBaseUrl must be
 * called before any request so the paths have a host.
 */
using System;
using System.Runtime.ConstrainedExecution;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using UnityEngine;

public class ErrorMessage
{
    public int code;
    public string message;
    /// <summary>
    /// A null response gives code 0 with a fixed message, so callers can tell a missing response
    /// apart from an HTTP status.
    /// </summary>
    public ErrorMessage(HTTPResponse resp)
    {
        if (resp == null)
        {
            code = 0;
            message = "resp is null";
            return;
        }
        code = resp.StatusCode;
        message = resp.Message;
    }

    public ErrorMessage(int code, string message)
    {
        this.code = code;
        this.message = message;
    }

    /// <summary>
    /// Formats a 404 response with message Not Found as "errorCode:404 message:Not Found".
    /// </summary>
    public override string ToString()
    {
        string result = string.Format("errorCode:{0} message:{1}", code, message);
        return result;
    }
}
public class RequestGather
{
    string BaseUrl;

    public void SetBaseUrl(string url)
    {
        BaseUrl = url;
    }

    public void GetTeams(Action<TeamInfo[]> success, Action<ErrorMessage> fail)
    {
        string url = string.Format("{0}/v1/game/get_teams", BaseUrl);
        Debug.Log(url);
        HTTPRequest request = HTTPRequest.CreateGet(url, (HTTPRequest req, HTTPResponse resp) =>
        {
            if (resp != null && resp.IsSuccess)
            {
                // A successful response with any status other than 200 is still reported as a
                // failure.
                if (resp.StatusCode == 200)
                {
                    Teams teams = JsonConvert.DeserializeObject<Teams>(resp.DataAsText);
                    // Only the teams array from the Teams body reaches the success callback.
                    success?.Invoke(teams.teams);
                }
                else
                {
                    fail?.Invoke(new ErrorMessage(resp));
                }
            }
            else
            {
                fail?.Invoke(new ErrorMessage(resp));
            }
        });
        request.Send();
    }

    /// <summary>
    /// Posts requestdata serialized as JSON; the success callback receives no data.
    /// </summary>
    public void SetTeams(SetTeamRequest requestdata, Action success, Action<ErrorMessage> fail)
    {
        string url = string.Format("{0}/v1/game/set_teams", BaseUrl);
        Debug.Log(url);
        HTTPRequest request = HTTPRequest.CreatePost(url, (HTTPRequest req, HTTPResponse resp) =>
        {
            if (resp != null && resp.IsSuccess)
            {
                if (resp.StatusCode == 200)
                {
                    success?.Invoke();
                }
                else
                {
                    fail?.Invoke(new ErrorMessage(resp));
                }
            }
            else
            {
                fail?.Invoke(new ErrorMessage(resp));
            }
        });
        // The body stream has to be attached before Send.
        request.UploadSettings.UploadStream = new JSonDataStream<SetTeamRequest>(requestdata);
        request.Send();
    }


    /// <summary>
    /// GET with no body; only status 200 counts as a started game.
    /// </summary>
    public void StartGame(Action success, Action<ErrorMessage> fail)
    {
        string url = string.Format("{0}/v1/game/start", BaseUrl);
        Debug.Log(url);
        HTTPRequest request = HTTPRequest.CreateGet(url, (HTTPRequest req, HTTPResponse resp) =>
        {
            if (resp != null && resp.IsSuccess)
            {
                if (resp.StatusCode == 200)
                {
                    success?.Invoke();
                }
                else
                {
                    fail?.Invoke(new ErrorMessage(resp));
                }
            }
            else
            {
                fail?.Invoke(new ErrorMessage(resp));
            }
        });
        request.Send();
    }

    public void GetMatchInfo(Action<MatchInfo> success, Action<ErrorMessage> fail)
    {
        string url = string.Format("{0}/v1/game/get_match", BaseUrl);
        Debug.Log(url);
        HTTPRequest request = HTTPRequest.CreateGet(url, (HTTPRequest req, HTTPResponse resp) =>
        {
            if (resp != null && resp.IsSuccess)
            {
                if (resp.StatusCode == 200)
                {
                    // The whole response body is deserialized into MatchInfo.
                    MatchInfo matchInfo = JsonConvert.DeserializeObject<MatchInfo>(resp.DataAsText);
                    success?.Invoke(matchInfo);
                }
                else
                {
                    fail?.Invoke(new ErrorMessage(resp));
                }
            }
            else
            {
                fail?.Invoke(new ErrorMessage(resp));
            }
        });
        request.Send();
    }

    /// <summary>
    /// Posts a CheckTeamHealthRequest holding teamId and passes the server's is_healthy flag to
    /// success. fail defaults to null, so errors are ignored unless the caller passes a handler.
    /// </summary>
    public void CheckTeamHealth(int teamId, Action<bool> success, Action<ErrorMessage> fail = null)
    {
        string url = string.Format("{0}/v1/game/health_check", BaseUrl);
        Debug.Log(url);
        HTTPRequest request = HTTPRequest.CreatePost(url, (HTTPRequest req, HTTPResponse resp) =>
         {
             if (resp != null && resp.IsSuccess)
             {
                 if (resp.StatusCode == 200)
                 {
                     TeamNetHealth health = JsonConvert.DeserializeObject<TeamNetHealth>(resp.DataAsText);
                     success?.Invoke(health.is_healthy);
                 }
                 else
                 {
                     fail?.Invoke(new ErrorMessage(resp));
                 }
             }
             else
             {
                 fail?.Invoke(new ErrorMessage(resp));
             }
         });
        CheckTeamHealthRequest healthRequest = new CheckTeamHealthRequest();
        healthRequest.team_id = teamId;
        request.UploadSettings.UploadStream = new JSonDataStream<CheckTeamHealthRequest>(healthRequest);
        request.Send();
    }

}
