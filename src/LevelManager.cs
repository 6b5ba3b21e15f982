/*
 * Builds and runs one match on a grid map. LoadLevel instantiates a cell prefab per grid entry
 * chosen by the map's style, rings the grid with wall blocks and spawns two players per team, each
 * with its own camera. StartGame resets the panel, waits four seconds and then lets players move;
 * from then Update counts down the map's time, recounts cell ownership into both scores, advances
 * bombs and keeps prop objects in step with the shared propDatas list. Bombs burst in a cross,
 * claim the cells they reach for the owner's team and hit players standing there. When time runs
 * out, StopGame halts movement and shows the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

//地图关卡管理类
public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Static and set by LoadLevel; CreatePlayer and CreatePlayerUIView read its MapStyle and born
    /// points through it.
    /// </summary>
    public static Map CurrentMap;

    //游戏要展示的所有地图
    public static List<Map> Maps = new List<Map>();

    /// <summary>
    /// Loaded prefabs keyed by cell shape name or by prop name, so each is fetched from Resources
    /// only once.
    /// </summary>
    Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();

    //从r服务器获取的地图区域数据 ——区域类型 -对应区域类型的地图边墙、区域类型对应的地图边墙
    Dictionary<AreaType, List<string>> AreaShapeDic = new Dictionary<AreaType, List<string>>();
    /// <summary>
    /// Per map style, the prefab names each area type may use; LoadLevel copies the current style's
    /// table into AreaShapeDic, and a style missing here makes that dictionary lookup throw.
    /// </summary>
    Dictionary<MapStyle, Dictionary<AreaType, List<string>>> MapAreaShapeDics = new Dictionary<MapStyle, Dictionary<AreaType, List<string>>>();

    public Action LoadLevelFinish;

    List<Boom> booms = new List<Boom>(); //炸弹管理

    List<Player> players = new List<Player>();

    internal List<Camera> playerCamera = new List<Camera>();

    /// <summary>
    /// Indexed [row][column], that is [y][x]; a null entry means no cell object, either never
    /// created or destroyed by a burst.
    /// </summary>
    public MapCellGameobject[][] mapCellGOs;

    /// <summary>
    /// Scratch list for CheckBoom, filled and cleared within one call.
    /// </summary>
    List<Boom> prepareBurstBoom = new List<Boom>();

    private MapCellData[][] mapCells;
    private List<PropGameObject> propGameObjects = new List<PropGameObject>();
    /// <summary>
    /// Static so the static DestroyProp can remove entries; it holds every prop that should be
    /// shown, and UpdatePropGameObject brings the objects in line with it.
    /// </summary>
    private static List<PropData> propDatas = new List<PropData>();
    /// <summary>
    /// Per-frame scratch: the props that already have an object.
    /// </summary>
    private List<PropData> propCache = new List<PropData>();

    private LevelPanelController levelPanelController;

    /// <summary>
    /// Reused by each BurstBoom call, which clears it first.
    /// </summary>
    List<Vector2Int> burstArea = new List<Vector2Int>(); //当前爆炸区域

    private bool isGameStart;
    /// <summary>
    /// Seconds left in the match, set from the map's TotalTime and counted down in UpdateGame.
    /// </summary>
    float gameTime;

    int P1Score;
    int P2Score;
    internal Camera mainCamera;
    internal Camera curGameCamera;

    GameObject mapObjectParent;
    int mapLength;
    int mapWidth;

    AudioManager audioManager;

    string[] props;

    void Awake()
    {
        // Creates the pool, the audio manager and the request client that this scene's scripts use.
        GameManager.Instance.Init();

        #region 装载地图 

        //甜美地图
        Dictionary<AreaType, List<string>> dic = new Dictionary<AreaType, List<string>>();
        // Each list holds prefab names under Resources/MapCell; a cell's Shape value indexes into
        // the list for its area type.
        dic.Add(AreaType.void1, new List<string> { "empty" });
        dic.Add(AreaType.ground, new List<string> { "floor1" });
        dic.Add(AreaType.ground2, new List<string> { "floor2" });
        dic.Add(AreaType.ground3, new List<string> { "floor3" });
        dic.Add(AreaType.wall2, new List<string> { "wall1", "baichui" });
        dic.Add(AreaType.mist, new List<string> { "dangao1", "dangao2", "bangbangtang", "xianrenzhang" });
        MapAreaShapeDics.Add(MapStyle.Sweet, dic);


        Dictionary<AreaType, List<string>> dic1 = new Dictionary<AreaType, List<string>>();
        dic1.Add(AreaType.void1, new List<string> { "empty" });
        dic1.Add(AreaType.ground, new List<string> { "floor1Dark" });
        dic1.Add(AreaType.ground2, new List<string> { "floor2Dark" });
        dic1.Add(AreaType.ground3, new List<string> { "floor3Dark" });
        dic1.Add(AreaType.wall2, new List<string> { "WallDark", "yinyue" });
        dic1.Add(AreaType.mist, new List<string> { "DarkCell1", "DarkCell2", "DarkCell3", "DarkCell4" });
        MapAreaShapeDics.Add(MapStyle.Dark, dic1);

        #endregion 装载地图 

        // Camera.main is the overview camera that view 0 returns to.
        mainCamera = Camera.main;
        curGameCamera = mainCamera;
        
        levelPanelController = FindFirstObjectByType<LevelPanelController>();
        audioManager = FindFirstObjectByType<AudioManager>();

        props = new string[] { "heartprop","boomprop", "yaoshuiprop", "feixueprop" };

        propGameObjects = new List<PropGameObject>();

        // propDatas is static, so replacing it here drops any props left from an earlier
        // LevelManager.
        propDatas = new List<PropData>();
        propCache = new List<PropData>();
    }

    /// <summary>
    /// Repeats the camera, lookup and prop-list setup from Awake without rebuilding the map style
    /// tables.
    /// </summary>
    public void Init()
    {
         mainCamera = Camera.main;
        curGameCamera = mainCamera;
       
        levelPanelController = FindFirstObjectByType<LevelPanelController>();
        audioManager = FindFirstObjectByType<AudioManager>();

        props = new string[] { "heartprop","boomprop", "yaoshuiprop", "feixueprop" };

        propGameObjects = new List<PropGameObject>();

        propDatas = new List<PropData>();
        propCache = new List<PropData>();
    }
    public void ChangeScene(int index)
    {
        SceneManager.LoadScene(index);
    }

    public void StartGame()
    {
        // Movement is not enabled here but after the countdown in WaitGameStart; the view goes
        // back to the overview camera.
        levelPanelController.Reset();
        //倒计时
        StartCoroutine(WaitGameStart());
        //切换到一号视角
        ChangeView(0);
    }

    public void StopGame()
    {
        // Clearing isGameStart stops Update from calling UpdateGame; the result shows the scores
        // last computed by UpdateScore.
        isGameStart = false;
        foreach (var item in players)
        {
            item.MoveController.Reset();
        }

        levelPanelController.ShowResult(P1Score, P2Score);
    }

    public void UpdateGame()
    {
        // Example: with 0.3 s left and a 0.5 s frame, gameTime becomes -0.2, is clamped to 0, and
        // StopGame ends the match in that same frame without a final score update.
        gameTime -= Time.deltaTime;
        if (gameTime > 0)
        {

            UpdateScore();

            //更新道具
            CheckBoom();

            UpdatePropGameObject();

            UpdateMapCellGameObject();
        }
        else
        {
            gameTime = 0;
            StopGame();
        }
    }


    Coroutine CorUpdateTime;
    void Update()

    {
        if (isGameStart)
        {
            UpdateGame();
        }

    }

    IEnumerator WaitGameStart()
    {
        // Three one-second waits plus one more, so play starts four seconds after StartGame.
        for (int time = 3; time > 0; time--)
        {
            yield return new WaitForSeconds(1);
        }
        yield return new WaitForSeconds(1);

        isGameStart = true;
        // UpdateTime only waits while gameTime is positive; the countdown itself happens in
        // UpdateGame.
        CorUpdateTime = StartCoroutine(UpdateTime());
        foreach (var item in players)
        {
            item.MoveController.CanMove = true;
        }
    }

    void UpdateMapCellGameObject()
    {
       
    }

    /// <summary>
    /// Two passes: first drop objects whose data left propDatas, or whose object is gone, and note
    /// the data still shown; then create an object for every datum not noted. Example: propDatas
    /// {A, B} with objects for A and C destroys C, keeps A and creates B.
    /// </summary>
    void UpdatePropGameObject()
    {
        propCache.Clear();
     
        for (int i = 0; i < propGameObjects.Count; i++)
        {
            var prop = propGameObjects[i];
            // Unity's == treats destroyed objects as null, so objects destroyed elsewhere are
            // dropped here; the i-- after each removal keeps the loop from skipping the next item.
            if (prop == null || prop.gameObject == null)
            {
                propGameObjects.RemoveAt(i);
                i--;
                continue;
            }
            if (!propDatas.Contains(prop.data))
            { //如果数据不存在了，就要移除
                prop.DestroySelf();
                propGameObjects.Remove(prop);
                i--;
            }
            else
            {
                propCache.Add(prop.data);
            }
        }

        for (int i = 0; i < propDatas.Count; i++)
        {
            PropData tempData = propDatas[i];
            if (!propCache.Contains(tempData))
            {   //生成新的
                PropGameObject prop = CreatePropGO(tempData);
                propGameObjects.Add(prop);
            }
        }
    }

    //倒计时
    IEnumerator UpdateTime()
    {
        while (gameTime > 0)
        {
            yield return new WaitForSeconds(0.5f);
        }

    }

    //显示分数
    void UpdateScore()
    {
        // P1 is the blue team and P2 the red one; only cells with an object count.
        P1Score = 0;
        P2Score = 0;
        for (int i = 0; i < mapCellGOs.Length; i++)
        {
            for (int j = 0; j < mapCellGOs[i].Length; j++)
            {
                var cell = mapCellGOs[i][j];
                if (cell == null)
                {
                    continue;
                }
                if (cell.OwnershipStatus == OwnershipStatus.OwnershipBlue)
                {
                    P1Score++;
                }
                else if (cell.OwnershipStatus == OwnershipStatus.OwnershipRed)
                {
                    P2Score++;
                }
            }
        }
        // Scores are recounted from scratch every frame, so a cell that changes team moves its
        // point at once.
        levelPanelController.RefreshScoreUI(P1Score, P2Score);
    }

    //加载地图
    public void LoadLevel(Map map)
    {
        // The previous level's map object takes its cells, players and bomb objects with it.
        if (mapObjectParent != null)
        {
            Destroy(mapObjectParent);
        }
        // Old player, bomb and prop data go too, so the new map starts with none.
        players.Clear();
        booms.Clear();
        propDatas.Clear();

        CurrentMap = map;
        mapCells = map.MapCells;
        mapWidth = map.Width;
        mapLength = map.Length;
        gameTime = map.TotalTime;
        AreaShapeDic = MapAreaShapeDics[map.MapStyle];
        mapObjectParent = new GameObject("Map");

        // MapCells is [Width][Length]: cell [i][j] stands at (j, 0, i) with Pos (j, i).
        mapCellGOs = new MapCellGameobject[mapWidth][];
        for (int i = 0; i < mapWidth; i++)
        {
            mapCellGOs[i] = new MapCellGameobject[mapLength];
            for (int j = 0; j < mapLength; j++)
            {
                // A null result means the cell's area type has no prefab list in the current
                // style, and the grid entry stays null.
                GameObject go = LoadMapCell(mapCells[i][j]);
                if (go == null)
                {
                    continue;
                }
                go.transform.localPosition = new Vector3(j, 0, i);
                var cell = go.GetComponent<MapCellGameobject>();
                if (cell == null)
                {
                    continue;
                }
                cell.Pos = new Vector2Int(j, i);
                mapCellGOs[i][j] = cell;
            }
        }

        // LoadWall reads the size of mapCellGOs, so it must follow the grid build; CreateCharacter
        // needs CurrentMap and mapObjectParent set above.
        LoadWall();
        CreateCharacter();
        LoadLevelFinish?.Invoke();
    }

    //切换监视视角
    public void ChangeView(int index)
    {
        if (index == 0)
        {
            curGameCamera = mainCamera;
            for (int i = 0; i < playerCamera.Count; i++)
            {
                playerCamera[i].enabled = false;
            }
        }
        else
        {
            index = index - 1;
            if (index < playerCamera.Count)
            {
                mainCamera.enabled = false;
                curGameCamera = playerCamera[index];

                for (int i = 0; i < playerCamera.Count; i++)
                {
                    if (index == i)
                    {
                        continue;
                    }
                    playerCamera[i].enabled = false;
                }
            }
        }

        curGameCamera.enabled = true;
    }

    public static void DestroyProp(PropData d)
    {
        if (propDatas.Contains(d))
        {
            propDatas.Remove(d);
        }
    }

    public GameObject LoadMapCell(MapCellData cell)
    {

        // Shape picks the prefab from the style's list for the cell's area type, and a Shape past
        // the list's end falls back to the first entry. Example: mist on the Sweet style with
        // Shape 5 has only four names, so "dangao1" is used.
        if (AreaShapeDic.ContainsKey(cell.AreaType) && AreaShapeDic[cell.AreaType].Count > 0)
        {
            //准备创建的格子
            string shapeName = "";

            //随机取区域方块的类型
            if (cell.Shape < AreaShapeDic[cell.AreaType].Count)
            { //传过来的索引是正确的 用传过来的索引则去
                shapeName = AreaShapeDic[cell.AreaType][cell.Shape];
            }
            else
            {
                shapeName = AreaShapeDic[cell.AreaType][0];
            }
            if (!cache.ContainsKey(shapeName))
            {
                GameObject go = Resources.Load<GameObject>("MapCell/" + shapeName);
                cache.Add(shapeName, go);
            }
            // Parents the cell to mapObjectParent, so it needs LoadLevel to have created that
            // object.
            return Instantiate(cache[shapeName], mapObjectParent.transform);
        }
        return null;
    }


    //围墙
    public void LoadWall()
    {
        // length is the number of rows (z) and width the row length (x), matching cells placed at
        // (x, 0, y). The side columns run z 0..length, the bottom row x -1..width and the top row
        // x 0..width-1, which together close the ring. Example: 2 rows of 3 cells give 3 + 3 + 5 +
        // 3 = 14 blocks.
        int length = mapCellGOs.Length;
        int width = mapCellGOs[0].Length;

        GameObject go = Resources.Load<GameObject>("wall");

        for (int i = 0; i < length + 1; i++)
        { //生成左右两排墙
            GameObject wall = Instantiate(go, mapObjectParent.transform);
            wall.transform.localPosition = new Vector3(-1, 0, i);
        }

        for (int i = 0; i < length + 1; i++)
        {
            GameObject wall = Instantiate(go, mapObjectParent.transform);
            wall.transform.localPosition = new Vector3(width, 0, i);
        }

        for (int i = -1; i < width + 1; i++)
        {  //上下两排
            GameObject wall = Instantiate(go, mapObjectParent.transform);
            wall.transform.localPosition = new Vector3(i, 0, -1);
        }

        for (int i = 0; i < width; i++)
        {
            GameObject wall = Instantiate(go, mapObjectParent.transform);
            wall.transform.localPosition = new Vector3(i, 0, length);
        }
    }

    public void CreateCharacter()
    {
        
        // Each camera sits under its own root outside the map object, so the roots are destroyed
        // here rather than by LoadLevel's Destroy of the map.
        for (int i = 0; i < playerCamera.Count; i++)
                Destroy(playerCamera[i].transform.parent.gameObject);
        //相机也必须是各自的，不能共用
        playerCamera.Clear();

        //移动输入
        var input = new P1MoveInput();
        
        // Both players of a team share one input object; BornPoints needs at least four entries, 0
        // and 2 for blue and 1 and 3 for red.
        var p1 = CreatePlayer("blue_guowang",input,TeamType.P1,CurrentMap.BornPoints[0].Vector2());
        CreatePlayerUIView("blue_guowangUI");

        players.Add(p1);

        var p1Normal = CreatePlayer("blue_normal", input, TeamType.P1, CurrentMap.BornPoints[2].Vector2());
        CreatePlayerUIView("blue_normalUI");

        players.Add(p1Normal);

   

   
        var p2_input = new P2MoveInput();

        var p2 = CreatePlayer("red_guowang", p2_input, TeamType.P2, CurrentMap.BornPoints[1].Vector2());
        CreatePlayerUIView("red_guowangUI");

        players.Add(p2);

        var p2Normal = CreatePlayer("red_normal", p2_input, TeamType.P2, CurrentMap.BornPoints[3].Vector2());
        CreatePlayerUIView("red_normalUI");
        players.Add(p2Normal);

        levelPanelController.InitViewDrop();
    }

    private Player CreatePlayer(string name, IPlayerInput playerInput, TeamType teamType, Vector2 pos)
    {
        // The prefab path is Character/<name>, with dark/ inserted for the Dark style.
        if (CurrentMap.MapStyle == MapStyle.Dark) name = "dark/" + name;
        var player = Instantiate(Resources.Load<GameObject>("Character/" + name), mapObjectParent.transform).GetComponent<Player>();
        // The object stays inactive while its controller, input, team, position and camera are
        // set, and is activated only at the end.
        player.gameObject.SetActive(false);

        player.MoveController = player.GetComponent<PlayerMoveController>();
        player.playerInput = playerInput;
        player.teamType = teamType;
        player.transform.localPosition = new Vector3(pos.x, 0, pos.y);

        GameObject cameraRoot = new GameObject();
        CameraFollow cameraFollow = cameraRoot.AddComponent<CameraFollow>();
        GameObject cameraGo = new GameObject();
        Camera c = cameraGo.AddComponent<Camera>();
        cameraGo.transform.SetParent(cameraRoot.transform);
        cameraFollow.target = player.transform;

        // The camera sits 4 up and 5 back from its root, tilted 25 degrees down, and CameraFollow
        // on the root gets the player as target.
        cameraGo.transform.localPosition = new Vector3(0, 4, -5);
        c.transform.localEulerAngles = new Vector3(25, 0, 0);
        cameraRoot.name = player.teamType.ToString();
        cameraGo.name = player.teamType.ToString();
        // Stays disabled until ChangeView selects it.
        c.enabled = false;

        playerCamera.Add(c);

        player.gameObject.SetActive(true);

        return player;
    }
    private void CreatePlayerUIView(string name)
    {
        if (CurrentMap.MapStyle == MapStyle.Dark) name = "dark/" + name;
        GameObject g = Instantiate(Resources.Load<GameObject>("Character/" + name), mapObjectParent.transform);
        g.SetActive(true);
        // Placed far from the map at (1000, 1000, 1000), under the map object so the next
        // LoadLevel removes it.
        g.transform.localPosition = new Vector3(1000, 1000, 1000);
    }

    //生成道具
    public PropGameObject CreatePropGO(PropData d)
    {
        // PropName is both the Resources path and the cache key.
        if (!cache.ContainsKey(d.PropName))
        {
            GameObject go = Resources.Load<GameObject>(d.PropName);
            cache.Add(d.PropName, go);
        }
        GameObject g = Instantiate(cache[d.PropName], mapObjectParent.transform);
        // The object is created inactive at (x, 0, y) of the prop's position, and then Show is
        // called on its PropGameObject.
        g.SetActive(false);
        g.transform.localPosition = new Vector3(d.position.x, 0, d.position.y);
        // The true argument includes inactive children, which is needed because g was just
        // deactivated; a prefab without the component gets one added.
        var data = g.GetComponentInChildren<PropGameObject>(true);
        if (data == null)
            data = g.AddComponent<PropGameObject>();
        data.data = d;
        data.Show();
        return data;
    }

    //生成炸弹
    public void CreateBoom(Player player)
    {

        // The bomb is both a prop entry, shown through UpdatePropGameObject, and a Boom with range
        // 3 and BurstTime 1; PropData links the two so the burst can remove the shown object.
        var data = new PropData();
        data.PropName = "MapCell/zhadan";
        data.position = player.Pos;

        propDatas.Add(data);

        var boom = new Boom();
        boom.Pos = player.Pos;
        boom.Owner = player;
        boom.Range = 3;
        boom.BurstTime = 1f;
        boom.PropData = data;

        booms.Add(boom);

    }

    //炸弹检查
    public void CheckBoom()
    {
        for (int i = 0; i < booms.Count; i++)
        {
            // Each bomb is updated once per frame during play, and CanBurst decides when it goes
            // off.
            booms[i].Update();
            if (booms[i].CanBurst)
            {
                prepareBurstBoom.Add(booms[i]);
            }
        }

        // Bursting removes the bomb from booms, so it runs after the loop above.
        for (int i = 0; i < prepareBurstBoom.Count; i++)
        {
            BurstBoom(prepareBurstBoom[i]);
        }
        prepareBurstBoom.Clear();
    }

    private MapCellGameobject GetMapCell(Vector2Int pos)
    {
        // pos is (x, y) = (column, row); returns null outside the grid or where no cell object
        // stands.
        if (pos.x >= 0 && pos.x < mapLength && pos.y >= 0 && pos.y < mapWidth)
        {
            return mapCellGOs[pos.y][pos.x];
        }
        return null;
    }

    //爆炸
    public void BurstBoom(Boom boom)
    {
        // The bomb's cell and up to Range cells each way: the map's edge and a wall2 cell stop the
        // fire before them, a mist cell (a box) breaks and stops it after itself.
        burstArea.Clear();
        burstArea.Add(boom.Pos);
        Vector2Int[] dirs = { new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1) };
        // Example: a bomb at (2, 2) with range 3, a wall2 at (4, 2) and a mist at (2, 1) reaches
        // (3, 2) to the right, breaks the box at (2, 1) and stops there, and to the left stops at
        // the edge after (1, 2) and (0, 2).
        foreach (var dir in dirs)
        {
            for (int r = 1; r <= boom.Range; r++)
            {
                var pos = new Vector2Int(boom.Pos.x + dir.x * r, boom.Pos.y + dir.y * r);
                if (pos.x < 0 || pos.x >= mapLength || pos.y < 0 || pos.y >= mapWidth)
                {
                    break;
                }
                var data = mapCells[pos.y][pos.x];
                if (data.AreaType == AreaType.wall2)
                {
                    break;
                }
                burstArea.Add(pos);
                if (data.AreaType == AreaType.mist)
                {
                    var box = GetMapCell(pos);
                    if (box != null)
                    {
                        box.DestroySelf();
                    }
                    // The entry is cleared so UpdateScore and later lookups skip the destroyed
                    // box.
                    mapCellGOs[pos.y][pos.x] = null;
                    data.AreaType = AreaType.Normal;
                    break;
                }
            }
        }

        // P1 is the blue team, as in CreateCharacter.
        var ownership = boom.Owner.teamType == TeamType.P1 ? OwnershipStatus.OwnershipBlue : OwnershipStatus.OwnershipRed;
        foreach (var pos in burstArea)
        {
            var cell = GetMapCell(pos);
            if (cell != null)
            {
                cell.UpdateState(ownership);
            }
        }

        // Any player whose Pos lies in the area is hit, the bomb's owner included.
        foreach (var player in players)
        {
            if (burstArea.Contains(player.Pos))
            {
                player.Hit();
            }
        }

        // With its data gone, the bomb's object is destroyed by UpdatePropGameObject later in the
        // same UpdateGame call.
        DestroyProp(boom.PropData);
        audioManager.PlayBoom();
        RemoveBoom(boom);
    }

    //移除炸弹
    public void RemoveBoom(Boom boom)
    {
        if (booms.Contains(boom))
        {
            booms.Remove(boom);
        }
    }
}
