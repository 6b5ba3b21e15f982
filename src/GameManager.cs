/*
 * Holds the game's shared services in a lazily created singleton and routes server messages to the
 * level manager. Init must run once before the rest. It creates or finds the persistent
 * GlobalManager and AudioManager objects, loads the network config, creates the client and
 * heartbeat, and registers the handlers with MessageCenter. Each handler casts the incoming
 * message to its typed payload and forwards it to levelManager; a message with another payload
 * type is ignored. The Send methods push request messages out through networkClient.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System;
using System.IO;
using UnityEngine;

public class GameManager
{
    static GameManager instance;
    /// <summary>
    /// Created on first access; the static field is set only here, so every caller shares one
    /// instance.
    /// </summary>
    public static GameManager Instance
    {
        get
        {
            if (instance == null) 
                instance = new GameManager();
            return instance;
        }
    }

    internal LevelNetManager levelManager;

    internal ToastManager ToastManager;

    internal RequestGather requestGather;

    internal NetworkClient networkClient;

    internal HeartBeatManager heartBeatManager;

    internal GameObjectPoolManager gameObjectPoolManager;

    internal AudioManager audioManager;

    internal IPConfig ipConfig;

    private string ipConfigPath;

    /// <summary>
    /// Guards Init so that repeated calls do nothing.
    /// </summary>
    private bool init = false;

    public bool GameRunning = false;

    /// <summary>
    /// MapStyle.Length means no override: OnLoadMap replaces the server's map style only when this
    /// field holds another value.
    /// </summary>
    public MapStyle mapStyle = MapStyle.Length;

    public void Init()
    {
        if (!init)
        {
            init = true;

            GameRunning = true;
            //注释Log
            Debug.unityLogger.logEnabled = false;
            // An existing GlobalManager object is reused as it is, without adding components;
            // otherwise a new persistent one is built with GlobalManager and MessageCenter.
            var GO = GameObject.Find("GlobalManager");
            if (GO == null)
            {
                GO = new GameObject();
                GO.name = "GlobalManager";
                GO.AddComponent<GlobalManager>();
                GO.AddComponent<MessageCenter>();
                GameObject.DontDestroyOnLoad(GO);
            }
            var AMGO = GameObject.Find("AudioManager");
            // audioManager is assigned only on this branch; when an AudioManager object already
            // exists, the field stays unset.
            if (AMGO == null)
            {
                AMGO = new GameObject();
                AMGO.name = "AudioManager";
                audioManager = AMGO.AddComponent<AudioManager>();
                AMGO.AddComponent<AudioListener>();
                GameObject.DontDestroyOnLoad(AMGO);
            }
            
            levelManager = new();
            requestGather = new();
            gameObjectPoolManager = new();
            // The toast canvas is loaded from Resources and instantiated here, which the init flag
            // limits to once.
            ToastManager = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/ToastCanvas")).GetComponent<ToastManager>();
            ipConfigPath = $"{Application.streamingAssetsPath}/ipconfig.config";
            // Config is loaded before the client is created and the base URL set; a null config
            // leaves the request base URL untouched.
            LoadIP();
            networkClient = new();
            if (ipConfig != null)
            {
                requestGather.SetBaseUrl(ipConfig.httpIP);
            }
            // The heartbeat component sits on the persistent global object and shares this client.
            heartBeatManager = GO.AddComponent<HeartBeatManager>();
            heartBeatManager.NetClient = networkClient;
            // Registration needs the MessageCenter instance, which the global object above
            // provides when it is created here.
            RegisterMessages();
        }
    }

    public void RegisterMessages()
    {
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("initialmap", OnLoadMap);
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("gamestate", OnGameState);
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("pleaseendgame", OnGameEnd);
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("randomevent", OnGameEvent);
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("result", OnGameResult);
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("itemrain", OnItemRain);
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("lossgrid", OnLossGrid);
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("addgrid", OnAddGrid);
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("lastgameended", OnLastGameEnd);
    }

    /// <summary>
    /// Method-group delegates for the same instance and method compare equal, so each removal
    /// matches its registration.
    /// </summary>
    public void UnRegisterMessages()
    {
        SingletonMonobehaviour<MessageCenter>.Instance.UnRegisterMessage("initialmap", OnLoadMap);
        SingletonMonobehaviour<MessageCenter>.Instance.UnRegisterMessage("gamestate", OnGameState);
        SingletonMonobehaviour<MessageCenter>.Instance.UnRegisterMessage("pleaseendgame", OnGameEnd);
        SingletonMonobehaviour<MessageCenter>.Instance.UnRegisterMessage("randomevent", OnGameEvent);
        SingletonMonobehaviour<MessageCenter>.Instance.UnRegisterMessage("result", OnGameResult);
        SingletonMonobehaviour<MessageCenter>.Instance.UnRegisterMessage("itemrain", OnItemRain);
        SingletonMonobehaviour<MessageCenter>.Instance.UnRegisterMessage("lossgrid", OnLossGrid);
        SingletonMonobehaviour<MessageCenter>.Instance.UnRegisterMessage("addgrid", OnAddGrid);
        SingletonMonobehaviour<MessageCenter>.Instance.UnRegisterMessage("lastgameended", OnLastGameEnd);
    }

    public void LoadIP()
    {
        // Any read or parse failure, including a missing file, falls back to a default config that
        // points both addresses at the same local server.
        try
        {
            var json = File.ReadAllText(ipConfigPath);
            ipConfig = JsonConvert.DeserializeObject<IPConfig>(json);
        }
        catch (Exception)
        {
            ipConfig = new IPConfig() { httpIP = "http://localhost:3000", WSIP = "http://localhost:3000" };
        }
    }

    public void LoadGame()
    {
        SendLoadGame();
    }

    public void SendLoadGame()
    {
        networkClient.SendMessage(new NetMessage { message = "pleaseloadmap" });
    }

    public void SendStartGame()
    {
        networkClient.SendMessage(new NetMessage { message = "pleasestartgame" });
    }

    public void OnLoadMap(UnityMessageBase message)
    {
        Debug.Log("OnLoadMap" + message.ToString());
        // The as-cast gives null for any other payload type, and the message is then dropped.
        UnityMessageBase<FirstUnity> unityMessage = message as UnityMessageBase<FirstUnity>;
        if(unityMessage != null)
        {
            var data = unityMessage.Data;
            // For example, with mapStyle left at MapStyle.Length the server's style is kept; any
            // other value overwrites data.map.mapstyle before loading.
            if(mapStyle != MapStyle.Length)
            {
                data.map.mapstyle = mapStyle;
            }
            levelManager.LoadMapGameobjects(data);
        }
    }

    public void OnGameState(UnityMessageBase message)
    {
        UnityMessageBase<RegularUnity> unityMessage = message as UnityMessageBase<RegularUnity>;
        if (unityMessage != null)
        {
            levelManager.UpdateGameState(unityMessage.Data);
        }
    }

    public void OnGameEvent(UnityMessageBase message)
    {
        Debug.Log("OnGameEvent" + message.ToString());
        UnityMessageBase<RandomEventType> unityMessage = message as UnityMessageBase<RandomEventType>;
        if (unityMessage != null)
        {
            RandomEventType data = unityMessage.Data;
            levelManager.ShowGameEvent(data);
        }
    }

    public void OnGameResult(UnityMessageBase message)
    {
        Debug.Log("OnGameResult" + message.ToString());
        UnityMessageBase<GameResult> unityMessage = message as UnityMessageBase<GameResult>;
        if (unityMessage != null)
        {
            GameResult data = unityMessage.Data;
            levelManager.SetResult(data);
        }
    }

    public void OnItemRain(UnityMessageBase message)
    {
        Debug.Log("OnItemRain" + message.ToString());
        UnityMessageBase<ItemRain> unityMessage = message as UnityMessageBase<ItemRain>;
        if (unityMessage != null)
        {
            ItemRain data = unityMessage.Data;
            levelManager.ItemRain(data.items);
        }
    }

    public void OnGameEnd(UnityMessageBase message)
    {
        levelManager.LoadResultPage();
        // Reconnection is switched off after the result page is requested.
        NetworkClient.NeedReconnet = false;
    }

    public void OnLossGrid(UnityMessageBase message)
    {
        UnityMessageBase<LossGrid> unityMessage = message as UnityMessageBase<LossGrid>;
        if (unityMessage != null)
        {
            var data = unityMessage.Data;
            if (data != null)
            {
                // Losses and gains share CreateGridEffect and are told apart by the last argument:
                // false here, true in OnAddGrid.
                levelManager.CreateGridEffect(data.id, data.loss_grid_num, false);
            }
        }
    }

    public void OnAddGrid(UnityMessageBase message)
    {
        UnityMessageBase<AddGrid> unityMessage = message as UnityMessageBase<AddGrid>;
        if (unityMessage != null)
        {
            var data = unityMessage.Data;
            if (data != null)
            {
                levelManager.CreateGridEffect(data.id, data.add_grid_num, true);
            }
        }
    }

    public void OnLastGameEnd(UnityMessageBase message)
    {
        // The reconnect flag is cleared before the scene change and before the client is closed.
        NetworkClient.NeedReconnet = false;
        levelManager.BackHomeScene();
        networkClient.Close();
    }

}
