/*
 * Builds and updates the game-level scene from network data: style-specific asset tables, the map
 * grid of cell objects, player avatars with their own follow cameras, bomb and item effects, event
 * banners and the result page. LoadMapGameobjects is the entry point and must run first, because
 * it stores the map that InitMap and the Create methods read and finds the canvas and UI
 * controller that later calls use. After that, UpdateGameState applies each state snapshot in a
 * fixed order: cells, players, bomb fire, then UI. All scene objects except banners, the result
 * page and the follow UI come from the shared object pool and are parented under one "Map" root.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelNetManager
{
    /// <summary>
    /// Asset names per terrain type for the current map style, selected from MapAreaShapeDics in
    /// InitMap and read by CreateTerrain.
    /// </summary>
    private Dictionary<TerrainType,List<string>> AreaShapeDic;

    /// <summary>
    /// Asset-name tables for every supported map style, filled once by Init.
    /// </summary>
    private Dictionary<MapStyle, Dictionary<TerrainType, List<string>>> MapAreaShapeDics;
    
    private FirstUnityMap map;
    
    /// <summary>
    /// Cell objects indexed as [row][column], matching the server grid layout; UpdateMapCell walks
    /// this array, so its shape decides which server cells are read.
    /// </summary>
    private CellGOs[][]  mapCellGOs;
    
    /// <summary>
    /// World positions that already have an item-rain effect, used to avoid spawning the same
    /// effect twice; cleared each time a level is loaded.
    /// </summary>
    private List<Vector3> itemRains = new ();
    
    /// <summary>
    /// Root transform that owns every pooled map object, so destroying it in InitMap removes the
    /// whole previous map at once.
    /// </summary>
    internal Transform mapObjectParent;
    
    internal LevelPanelController UIController;

    private NetPlayer[] Players;
    
    private Dictionary<MapStyle, Dictionary<ItemType, string>> itemDics;
    
    private Dictionary<ItemType, string> itemNameDic;
    
    internal ResultPageController ResultController;

    private Canvas mainCanvas;
    
    internal string CharacterBasePath;

    private GameResult result; 
    
    internal Camera mainCamera;

    /// <summary>
    /// One follow camera per player id, created once and reused when that player's avatar is
    /// rebuilt; cleared only when a new scene loads.
    /// </summary>
    internal Dictionary<int, Camera> playerCamera = new Dictionary<int, Camera>();

    /// <summary>
    /// The camera that is currently rendering; ChangeView switches it, and CreateGridEffect hands
    /// it to new follow UI.
    /// </summary>
    internal Camera curGameCamera;

    public LevelNetManager()
    {
        Init();
    }

    /// <summary>
    /// Rebuilds every lookup table from scratch, so calling it again never hits a duplicate-key
    /// error from Add. Each style lists two wall and four box variants, and the cell's shape number
    /// picks among them. The empty entry is never loaded, because CreateTerrain returns early for
    /// empty terrain.
    /// </summary>
    public void Init()
    {
        AreaShapeDic = new Dictionary<TerrainType, List<string>>();
        MapAreaShapeDics = new Dictionary<MapStyle, Dictionary<TerrainType, List<string>>>();
        itemDics = new Dictionary<MapStyle, Dictionary<ItemType, string>>();
        var sweetShapes = new Dictionary<TerrainType, List<string>>();
        sweetShapes.Add(TerrainType.TerrainEmpty,new List<string>(){"empty"});
        sweetShapes.Add(TerrainType.TerrainGrass,new List<string>(){"floor1"});
        sweetShapes.Add(TerrainType.TerrainRock,new List<string>(){"floor2"});
        sweetShapes.Add(TerrainType.TerrainSand,new List<string>(){"floor3"});
        sweetShapes.Add(TerrainType.TerrainWall,new List<string>(){"Sweet/wall","Sweet/baichui"});
        sweetShapes.Add(TerrainType.TerrainBox,new List<string>(){"Sweet/dangao1","Sweet/dangao2","Sweet/bangbangtang","Sweet/xianrenzhang"});
        MapAreaShapeDics.Add(MapStyle.Sweet,sweetShapes);
        
        var darkShapes = new Dictionary<TerrainType, List<string>>();
        darkShapes.Add(TerrainType.TerrainEmpty,new List<string>(){"empty"});
        darkShapes.Add(TerrainType.TerrainGrass,new List<string>(){"Dark/floor1Dark"});
        darkShapes.Add(TerrainType.TerrainRock,new List<string>(){"Dark/floor2Dark"});
        darkShapes.Add(TerrainType.TerrainSand,new List<string>(){"Dark/floor3Dark"});
        darkShapes.Add(TerrainType.TerrainWall,new List<string>(){"Dark/WallDark","Dark/yinyue"});
        darkShapes.Add(TerrainType.TerrainBox,new List<string>(){"Dark/DarkCell1","Dark/DarkCell2","Dark/DarkCell3","Dark/DarkCell4"});
        MapAreaShapeDics.Add(MapStyle.Dark,darkShapes);
        
        var huanghunShapes = new Dictionary<TerrainType, List<string>>();
        huanghunShapes.Add(TerrainType.TerrainEmpty,new List<string>(){"empty"});
        huanghunShapes.Add(TerrainType.TerrainGrass,new List<string>(){"floor1"});
        huanghunShapes.Add(TerrainType.TerrainRock,new List<string>(){"floor2"});
        huanghunShapes.Add(TerrainType.TerrainSand,new List<string>(){"floor3"});
        huanghunShapes.Add(TerrainType.TerrainWall,new List<string>(){"Huanghun/wall","Huanghun/fengche"});
        huanghunShapes.Add(TerrainType.TerrainBox,new List<string>(){"Huanghun/lihe","Huanghun/lihe1","Huanghun/aixin","Huanghun/xianrenzhang"});
        MapAreaShapeDics.Add(MapStyle.Huanghun,huanghunShapes);
        
        var aliceShapes = new Dictionary<TerrainType, List<string>>();
        aliceShapes.Add(TerrainType.TerrainEmpty,new List<string>(){"empty"});
        aliceShapes.Add(TerrainType.TerrainGrass,new List<string>(){"floor1"});
        aliceShapes.Add(TerrainType.TerrainRock,new List<string>(){"floor2"});
        aliceShapes.Add(TerrainType.TerrainSand,new List<string>(){"floor3"});
        aliceShapes.Add(TerrainType.TerrainWall,new List<string>(){"Alice/wall","Alice/hongmen"});
        aliceShapes.Add(TerrainType.TerrainBox,new List<string>(){"Alice/mogu","Alice/mogu2","Alice/muzhuang","Alice/xianrenzhang"});
        MapAreaShapeDics.Add(MapStyle.Alice,aliceShapes);

        var sweetItems = new Dictionary<ItemType, string>();
        sweetItems.Add(ItemType.ItemBombPack,"boomprop");
        sweetItems.Add(ItemType.ItemCandyShield,"heartprop");
        sweetItems.Add(ItemType.ItemSweetPotion,"yaoshuiprop");
        sweetItems.Add(ItemType.ItemAgilityBoots,"feixueprop");
        itemDics.Add(MapStyle.Sweet,sweetItems);
        
        var darkItems = new Dictionary<ItemType, string>();
        darkItems.Add(ItemType.ItemBombPack,"boompropDark");
        darkItems.Add(ItemType.ItemCandyShield,"heartprop");
        darkItems.Add(ItemType.ItemSweetPotion, "yaoshuiprop");
        darkItems.Add(ItemType.ItemAgilityBoots,"feixueprop");
        itemDics.Add(MapStyle.Dark,darkItems);
        
        var huanghunItems = new Dictionary<ItemType, string>();
        huanghunItems.Add(ItemType.ItemBombPack,"boomprop");
        huanghunItems.Add(ItemType.ItemCandyShield,"heartprop");
        huanghunItems.Add(ItemType.ItemSweetPotion, "yaoshuiprop");
        huanghunItems.Add(ItemType.ItemAgilityBoots,"feixueprop");
        itemDics.Add(MapStyle.Huanghun,huanghunItems);
        
        var aliceItems = new Dictionary<ItemType, string>();
        aliceItems.Add(ItemType.ItemBombPack,"boomprop");
        aliceItems.Add(ItemType.ItemCandyShield,"heartprop");
        aliceItems.Add(ItemType.ItemSweetPotion, "yaoshuiprop");
        aliceItems.Add(ItemType.ItemAgilityBoots,"feixueprop");
        itemDics.Add(MapStyle.Alice,aliceItems);
    }

    /// <summary>
    /// Scene names match the style names; any style not listed falls back to the Sweet scene.
    /// </summary>
    public string GetSceneName(MapStyle style)
    {
        var sceneName = "";
        switch (style)
        {
            case MapStyle.Sweet:
                sceneName = "Sweet";
                break;
            case MapStyle.Dark:
                sceneName = "Dark";
                break;
            case MapStyle.Huanghun:
                sceneName = "Huanghun";
                break;
            case MapStyle.Alice:
                sceneName = "Alice";
                break;
            default:
                sceneName = "Sweet";
                break;
        }
        return sceneName;
    }
    
    /// <summary>
    /// Only the Dark style has its own character folder; Alice and any other style use the default
    /// "Character" folder through the default case.
    /// </summary>
    public string GetCharacterBasePath(MapStyle style)
    {
        var basePath = "";
        switch (style)
        {
            case MapStyle.Sweet:
                basePath = "Character";
                break;
            case MapStyle.Dark:
                basePath = "Character/dark";
                break;
            case MapStyle.Huanghun:
                basePath = "Character";
                break;
            default:
                basePath = "Character";
                break;
        }
        return basePath;
    }
    
    /// <summary>
    /// Takes one of two paths. When a different scene is needed, it loads it asynchronously and
    /// does all setup, including the map build, inside the completion callback, since scene objects
    /// such as the camera and canvas exist only after the load. When the scene is already active,
    /// it skips camera, BGM, canvas and map setup and keeps the existing Players array, updating
    /// avatars by id instead.
    /// </summary>
    public void LoadMapGameobjects(FirstUnity firstData,System.Action finish = null)
    {
        map = firstData.map;
        var sceneName = GetSceneName(map.mapstyle);
        CharacterBasePath = GetCharacterBasePath(map.mapstyle);
        var curSceen = SceneManager.GetActiveScene();
        if (curSceen.name != sceneName)
        {
            // Frees assets from the previous level before the new scene is loaded.
            Resources.UnloadUnusedAssets();
            SceneManager.LoadSceneAsync(sceneName).completed += (op) =>
            {
                InitCamera();

                itemRains.Clear();
                GameManager.Instance.audioManager.PlayBgm(map.bgm);
                mainCanvas = GameObject.Find("Canvas")?.GetComponent<Canvas>();
                InitMap(firstData);
                // Clearing Players makes UpdatePlayers build a fresh avatar array for the new
                // scene instead of matching by id against avatars from the old one.
                Players = null;
                var players = firstData.players;
                UpdatePlayers(players);
                UIController = Object.FindFirstObjectByType<LevelPanelController>();
                UIController.InitPlayers(players);
                UIController.ClearCharacter();
                foreach (var p in players)
                {
                    UIController.CreateCharacterUI(p);
                }

                // If the scene has an intro path animation, the start-game request waits for it to
                // finish; otherwise it is sent at once.
                var pathFollower = Object.FindFirstObjectByType<PathFollower>();
                if (pathFollower != null)
                {
                    pathFollower.Finish += () =>
                    {
                        GameManager.Instance.SendStartGame();
                    };
                }
                else
                {
                    GameManager.Instance.SendStartGame();
                }
                
                // The finish callback runs right after setup, without waiting for the path
                // animation and the start-game request.
                finish?.Invoke();
            };
        }
        else
        {
            var players = firstData.players;
            UpdatePlayers(players);
            UIController = Object.FindFirstObjectByType<LevelPanelController>();
            UIController.InitPlayers(players);
            UIController.ClearCharacter();
            foreach (var p in players)
            {
                UIController.CreateCharacterUI(p);
            }
            itemRains.Clear();
            GameManager.Instance.SendStartGame();
            finish?.Invoke();
        }
    }

    /// <summary>
    /// Player cameras from a previous scene are gone after a scene load, so the id-to-camera map is
    /// emptied here.
    /// </summary>
    void InitCamera()
    {
        mainCamera = Camera.main;
        curGameCamera = mainCamera;
        playerCamera.Clear();
    }

    /// <summary>
    /// Replaces any previous map root with a new empty "Map" object, picks the style's tables, then
    /// creates one CellGOs per grid cell. Requires map to be set, which LoadMapGameobjects does
    /// first. A "mapchange" message is broadcast only after every cell exists.
    /// </summary>
    public void InitMap(FirstUnity firstData)
    {
        if (mapObjectParent != null)
        {
            GameObject.Destroy(mapObjectParent.gameObject);
            mapObjectParent = null;
        }
        var mapGo = new GameObject();
        mapGo.transform.localPosition = Vector3.zero;
        mapGo.name = "Map";
        mapObjectParent = mapGo.transform;
        AreaShapeDic = MapAreaShapeDics[map.mapstyle];
        itemNameDic = itemDics[map.mapstyle];
        var grid = map.grid;
        mapCellGOs = new CellGOs[grid.Length][];
        for (int i = 0; i < grid.Length; i++)
        {
            mapCellGOs[i] = new CellGOs[grid[i].Length];
            for (int j = 0; j < grid[i].Length; j++)
            {
                var cell = grid[i][j];
                Debug.Log( "........"+ cell.terrain.ToString() + "-" + cell.shape.ToString() +"-"+new  Vector2Int(i, j).ToString());
                // Position is passed as (column, row), so x follows j and y follows i; for
                // grid[2][5] the cell gets Pos (5, 2).
                CellGOs cellGos = CreateCellGOs(cell, new Vector2Int(j, i));
                mapCellGOs[i][j] = cellGos;
            }
        }
        SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase(){MessageName = "mapchange"});
    }

    /// <summary>
    /// The order matters for what the UI reads: cells and avatars are updated before the UI
    /// refreshes from the same snapshot.
    /// </summary>
    public void UpdateGameState(RegularUnity state)
    {
        UpdateMapCell(state.map);
        UpdatePlayers(state.players);
        UpdateBombRange(state.bombrange);
        UpdateUI(state);
    }

    /// <summary>
    /// Creates the result page on first use as the last child of the canvas so it draws on top, and
    /// just re-activates it afterwards. Data stored earlier by SetResult is applied here, so the
    /// result can arrive before or after the page is shown.
    /// </summary>
    public void LoadResultPage()
    {
        if (ResultController == null)
        {
            var go = Object.Instantiate(Resources.Load<GameObject>("UI/ResultPage"), mainCanvas.transform);
            ResultController = go.GetComponent<ResultPageController>();
            ResultController.transform.SetAsLastSibling();
        }
        else
        {
            ResultController.gameObject.SetActive(true);
        }
        if(result != null) ResultController.InitData(result);
        GameManager.Instance.audioManager.CloseBgm();
        GameManager.Instance.audioManager.PlayAudio("Audio/win",0.8f);
    }

    public void SetResult(GameResult result)
    {
        this.result = result;
        if (ResultController != null)
            ResultController.InitData(result);
    }

    /// <summary>
    /// Converts each grid position (x, y) to world (x, 0, y) and spawns an effect only for
    /// positions not seen since the last level load; a null array does nothing.
    /// </summary>
    public void ItemRain(ItemRainItem[] items)
    {
        if (items != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                Vector3 pos = new Vector3(items[i].pos.x, 0, items[i].pos.y);
                if (!itemRains.Contains(pos))
                {
                    CreateItemRain(pos); 
                    itemRains.Add(pos);
                }
            }
        }
    }

    public void UpdateUI(RegularUnity state)
    {
        UIController.UpdateUI(state);
    }

    /// <summary>
    /// Walks the existing cell objects and reads the matching server cell at the same
    /// [row][column], so the incoming grid must be at least as large as the one the map was built
    /// from. A null map leaves every cell unchanged.
    /// </summary>
    public void UpdateMapCell(UnityRegularMap map)
    {
        if (map != null)
        {
            for (int i = 0; i < mapCellGOs.Length; i++)
            {
                for (int j = 0; j < mapCellGOs[i].Length; j++)
                {
                    var cell = map.grid[i][j];
                    mapCellGOs[i][j].UpdateGOs(cell);
                }
            }
        }
    }

    /// <summary>
    /// On the first call it creates one avatar per incoming player, in order. Later calls match
    /// incoming players to existing avatars by id: a changed style destroys and rebuilds the avatar
    /// in the same slot, while ids with no existing avatar are ignored. The live-state message is
    /// sent for each incoming player only on these later calls.
    /// </summary>
    public void UpdatePlayers(UnityPlayer[] players)
    {
        if(Players == null)
        {
            Players = new NetPlayer[players.Length];
            for (int i = 0; i < players.Length; i++)
            {
                var p = CreatePlayer(players[i]);
                p.UpdatePlayer(players[i]);
                Players[i] = p;
            }
        }
        else
        {
            for (int i = 0; i < players.Length; i++)
            {
                for (int j = 0; j < Players.Length; j++)
                {
                    if (Players[j].player.id == players[i].id)
                    {
                        if (Players[j].player.style != players[i].style)
                        {
                            Players[j].DestroySelf();
                            var p = CreatePlayer(players[i]);
                            p.UpdatePlayer(players[i]);
                            Players[j] = p;
                        }
                        else
                        {
                            Players[j].UpdatePlayer(players[i]);
                        }
                    }
                }

                SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new CharacterLiveStateMessage() { PlayerId = players[i].id, PlayerStatus = players[i].status });
            }
        }
    }

    /// <summary>
    /// Spawns one fire effect per damaged grid cell, placing each grid (x, y) at world (x, 0, y),
    /// but plays the explosion sound only once per blast. Null or empty ranges do nothing.
    /// </summary>
    public void UpdateBombRange(UnityBombExplosion bombRange)
    {
        if (bombRange != null && bombRange.damage_range!=null && bombRange.damage_range.Length > 0)
        {
            for (int i = 0; i < bombRange.damage_range.Length; i++)
            {
                Vector3 pos = new Vector3(bombRange.damage_range[i].x, 0, bombRange.damage_range[i].y);
                CreateBombFire(pos);
            }
            GameManager.Instance.audioManager.PlayBoom();
        }
    }

    /// <summary>
    /// Every pooled object is parented under the map root, so it is removed together with the map
    /// when InitMap runs again.
    /// </summary>
    public GameObject CreateCellGO(string fullName)
    {
        var go = GameManager.Instance.gameObjectPoolManager.GetObject(fullName);
        go.transform.SetParent(mapObjectParent.transform);
        return go;
    }

    /// <summary>
    /// The shape index chooses among the style's variants for the terrain type, and falls back to
    /// the first variant when the index is too large. For example, Sweet box terrain with shape 5
    /// has only 4 variants and so loads "MapCell/Sweet/dangao1". A MapCellGameobject component is
    /// added if the pooled prefab lacks one.
    /// </summary>
    public MapCellGameobject CreateTerrain(TerrainType tt,int shape)
    {
        if (tt == TerrainType.TerrainEmpty)
        {
            return null;
        }

        if (AreaShapeDic.ContainsKey(tt) && AreaShapeDic[tt].Count>0)
        {
            var goname = "";
            if (shape < AreaShapeDic[tt].Count)
            {
                goname = AreaShapeDic[tt][shape];
            }
            else
            {
                goname = AreaShapeDic[tt][0];
            }

            var fullname = string.Format("MapCell/{0}", goname);
            var go = CreateCellGO(fullname);
            var mapgo = go.GetComponent<MapCellGameobject>();
            if (mapgo == null)
            {
                mapgo = go.AddComponent<MapCellGameobject>();
            }
            return mapgo;
        } 
        return null;
    }

    /// <summary>
    /// Looks up the prop asset name for the current style and loads it under "Prop/"; returns null
    /// for no item or for an item type the style does not map.
    /// </summary>
    public PropGameObject CreateProp(ItemType item)
    {
        if (item == ItemType.ItemNone)
        {
            return null;
        }

        if (itemNameDic.ContainsKey(item))
        {
            var goname = itemNameDic[item];

            var fullname = string.Format("Prop/{0}", goname);
            var go = CreateCellGO(fullname);
            return go.GetComponent<PropGameObject>();
        }
        return null;
    }

    /// <summary>
    /// The bomb prefab is shared by all styles; a MapGameObject component is added if the prefab
    /// lacks one.
    /// </summary>
    public MapGameObject CreateBomb()
    {
        var go = CreateCellGO("MapCell/zhadan");
        var mapgo = go.GetComponent<MapGameObject>();
        if (mapgo == null)
        {
            mapgo = go.AddComponent<MapGameObject>();
        }
        return  mapgo;
    }
    
    public void CreateBombFire(Vector3 pos)
    {
        var go = CreateCellGO("Particles/boomfire");
        go.transform.localPosition = pos;
    }
    
    public void CreateItemRain(Vector3 pos)
    {
        var go = CreateCellGO("Particles/itemrain");
        go.transform.localPosition = pos;
    }
    
    /// <summary>
    /// This effect is not parented to the map root; CreateGridEffect attaches it to a player's
    /// follow UI instead.
    /// </summary>
    public GameObject CreateLossGridEffect()
    {
        return GameManager.Instance.gameObjectPoolManager.GetObject(map.mapstyle == MapStyle.Dark ? "Particles/lossGridEffectdark" : "Particles/lossGridEffect");
    }
    
    /// <summary>
    /// Loads the avatar from the style's character folder, named after the player's style, and
    /// attaches a NetPlayer. The first time a player id appears, it also builds a disabled
    /// follow-camera rig (parent with CameraFollow, child camera 4 up and 5 back, pitched 25
    /// degrees) named after the team. Later rebuilds of that id only point the existing rig at the
    /// new avatar.
    /// </summary>
    public NetPlayer CreatePlayer(UnityPlayer unityPlayer)
    {
        var go = CreateCellGO(string.Format("{0}/{1}",CharacterBasePath,unityPlayer.style));
        if (go != null)
        {
            var player = go.AddComponent<NetPlayer>();
            player.player = unityPlayer;
            
            if (playerCamera.ContainsKey(unityPlayer.id))
            {
                playerCamera[unityPlayer.id].GetComponentInParent<CameraFollow>().target = player.transform;
            }
            else
            {
                var follow = new GameObject();
                var cf = follow.AddComponent<CameraFollow>();
                var cameraGo = new GameObject();
                var camera = cameraGo.AddComponent<Camera>();
                cameraGo.transform.SetParent(follow.transform);
                cf.target = player.transform;
                cameraGo.transform.localPosition = new Vector3(0,4,-5);
                camera.transform.localEulerAngles = new Vector3(25, 0, 0);
                follow.name = player.player.team.ToString();
                cameraGo.name = player.player.team.ToString();
                camera.enabled = false;
                playerCamera.Add(unityPlayer.id,camera);
            }
            return player;   
        }
        return null; 
    }

    public CellGOs CreateCellGOs(Cell cell, Vector2Int Pos)
    {
        CellGOs cellGOs = new CellGOs();
        cellGOs.Pos = Pos;
        cellGOs.UpdateGOs(cell);

        return cellGOs; 
    }

    /// <summary>
    /// Shows a banner prefab chosen by event type, plays the firework effect and the event sound,
    /// and removes the banner after 3 seconds. The break event also broadcasts "mapchange", because
    /// obstacles change.
    /// </summary>
    public void ShowGameEvent(RandomEventType randomEvent)
    { 
        var resName = "";
        switch (randomEvent)
        {
            case RandomEventType.EventSpeedBoost:
                resName = "tangdoukuaipao";
                break;
            case RandomEventType.EventBreak:
                resName = "zhangaiposui";
                SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase(){MessageName = "mapchange"});
                break;
            case RandomEventType.EventBattle:
                resName = "zhandoushuang";
                break;
            case RandomEventType.EventItemRain:
                resName = "daojuyu";
                break;
            case RandomEventType.EventInvincibleMoment:
                resName = "wudishike";
                break;
            case RandomEventType.EventSoulSwap:
                resName = "linghunhuhuan";
                break;
            case RandomEventType.EventBombStorm:
                resName = "zhadanfengbao";
                break;
            case RandomEventType.EventLightningBean:
                resName = "shandiandou";
                break;
            // EventNone has no banner, so nothing is shown.
            case RandomEventType.EventNone:
                return;
        } 
        Object.FindFirstObjectByType<YanhuaManager>().Play(true);
        var go = Object.Instantiate(Resources.Load<GameObject>(string.Format("UI/Event/{0}", resName)));
        go.transform.SetParent(mainCanvas.transform);
        go.transform.SetAsLastSibling();
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        var au = go.AddComponent<AutoDestory>();
        au.DelayTime = 3f;
        GameManager.Instance.audioManager.PlayAudio("Audio/event",0.8f);
    }

    /// <summary>
    /// Parameterless variant that always shows the same banner, loaded from "UI/" rather than
    /// "UI/Event/", without the event sound or a scale reset.
    /// </summary>
    public void ShowGameEvent()
    {
        var resName = "tangdoukuaipao"; 
        Object.FindFirstObjectByType<YanhuaManager>().Play(true);
        var go = Object.Instantiate(Resources.Load<GameObject>(string.Format("UI/{0}", resName)));
        go.transform.SetParent(mainCanvas.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.SetAsLastSibling();
        var au = go.AddComponent<AutoDestory>();
        au.DelayTime = 3f;
    }

    /// <summary>
    /// Id 0 selects the main camera and disables all player cameras; a known player id disables the
    /// main camera and every other player camera. An unknown nonzero id leaves curGameCamera as it
    /// was, so the final line just re-enables the current view. For example, calling 3 then 7 with
    /// no camera for 7 keeps player 3's view.
    /// </summary>
    public void ChangeView(int id)
    {
        if (id == 0)
        {
            curGameCamera = mainCamera;
            foreach (var cameraKeyValue in playerCamera)
            {
                cameraKeyValue.Value.enabled = false;
            }
        }
        else
        {
            if (playerCamera.ContainsKey(id))
            {
                mainCamera.enabled = false;
                curGameCamera = playerCamera[id];
                foreach (var cameraKeyValue in playerCamera)
                {
                    if (cameraKeyValue.Key != id)
                    {
                        cameraKeyValue.Value.enabled = false;
                    }
                }            
            }
        }
        curGameCamera.enabled = true;
    }

    /// <summary>
    /// Shows a grid-count effect above the given player's avatar, doing nothing if no avatar has
    /// that id. A follow-UI root named "{id}_uifollow" is created under the canvas once per player
    /// and reused afterwards.
    /// </summary>
    public void CreateGridEffect(int id, int num, bool add=false)
    {
        var player = Players.FirstOrDefault(x => x.player.id == id);
        if (player != null)
        {
            Transform spaceUIRoot = mainCanvas.transform.Find(string.Format("{0}_uifollow", player.player.id));
            if (spaceUIRoot == null)
            {
                spaceUIRoot = Object.Instantiate(Resources.Load<GameObject>("UI/PlayerUIFollow"), mainCanvas.transform).transform;
                spaceUIRoot.gameObject.name = string.Format("{0}_uifollow",player.player.id);

                var uif = spaceUIRoot.GetComponent<UiFollowSpaceWorld>();
                uif.Target = player.transform;
                // The camera is captured when the follow UI is first created, so it keeps tracking
                // with that camera even after ChangeView switches views.
                uif.TargetCamera = curGameCamera;
                uif.TargetRect = mainCanvas.transform as RectTransform;
                uif.Offset = new Vector3(0, 1.5f, 0);
            }

            GameObject objectEffect = CreateLossGridEffect() ;
            var autoInnerPool = objectEffect.GetComponent<AutoInnerPool>();
            if (autoInnerPool == null)
            {
                autoInnerPool =  objectEffect.AddComponent<AutoInnerPool>();
            }
            // The pooled effect is set to return to the pool after 3 seconds, and the component is
            // added only when the prefab lacks one.
            autoInnerPool.DelayTime = 3f;
            var effect = objectEffect.GetComponent<LossGridEffect>();
            effect.Init();
            effect.SetData(player.player.team, num,add);
            
            objectEffect.transform.SetParent(spaceUIRoot);
            objectEffect.transform.localScale = Vector3.one;
            objectEffect.SetActive(true);
            
            // Rebuilds the layout immediately so stacked effects are arranged in the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(spaceUIRoot.transform as RectTransform);
        }
    }

    /// <summary>
    /// Loads the home scene synchronously, and only when it is not already the active scene.
    /// </summary>
    public void BackHomeScene()
    {
        var curSceen = SceneManager.GetActiveScene();
        if (curSceen.name != "HomeScene") SceneManager.LoadScene("HomeScene");
    }
    
}
