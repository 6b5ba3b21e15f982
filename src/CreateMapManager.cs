/*
 * Drives a map editor screen: width and length inputs build a blank grid, cell views mirror it,
 * and saving writes it to a JSON file under the streaming assets Maps folder. tempMap is the
 * single map being edited. CreateDefault or a dropdown load hands it to CreateMapView, which
 * reuses or rebuilds the cell view grid and the spawn point views. SaveMap reads the cell views
 * and active spawn point views back into tempMap before serialising, so the view grid and
 * tempMap.MapCells must share the same dimensions. Mouse scroll zooms the grid, and a middle click
 * or R resets the zoom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CreateMapManager: MonoBehaviour
{
    public Sprite[] fullScreenSprites;
    public GameObject CellPrefab;
    public GameObject BornPointPrefab;
    public TMP_InputField LengthInput, WidthInput, NameInput, BGMInput, TotalTimeInput;
    public TMP_Dropdown StyleInput, LocalMaps;

    public Button CreateButton, SaveButton, LoadButton, AddBornPointButton, FullMapViewButton;
    
    public Transform CellViewParent, BornPointParent;
    public RectTransform MapView;

    private Map tempMap;

    private GridLayoutGroup layoutGroup;

    /// <summary>
    /// Cell views indexed [width][length], matching tempMap.MapCells; CreateMapView rebuilds this
    /// array only when the dimensions change.
    /// </summary>
    private MapCellPrefab[][] mapCellPrefabs;

    private string defaultName = "defaultMap";

    private string path;

    private bool isFullMapView = false;

    /// <summary>
    /// Current zoom of CellViewParent; each unit of scroll delta adds or removes scrollRate.
    /// </summary>
    private float scale = 1;
    private float scrollRate = 0.1f;

    /// <summary>
    /// Maps parsed by the last LoadLocalMaps, in the same order as the LocalMaps dropdown options,
    /// so a dropdown index is also an index into this list.
    /// </summary>
    List<Map> localMaps = new List<Map>();

    private ToastManager toastManager;

    void Awake()
    {
        // SaveMap and LoadLocalMaps build the same folder path, so maps written there appear in
        // the next load list.
        path = $"{Application.streamingAssetsPath}/Maps/";
        if(!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        layoutGroup = CellViewParent.GetComponent<GridLayoutGroup>();
        CreateButton.onClick.AddListener(CreateDefault);
        SaveButton.onClick.AddListener(SaveMap);
        LoadButton.onClick.AddListener(LoadLocalMaps);
        LocalMaps.onValueChanged.AddListener(v =>
        {
            LoadLocalMap(v);
        });
        AddBornPointButton.onClick.AddListener(() => AddBornPoint(Vector2_S.zero));
        // Full view swaps the button sprite (index 0 while on) and moves the map view's top edge
        // between two fixed offsets.
        FullMapViewButton.onClick.AddListener(() =>
        {
            this.isFullMapView = !isFullMapView;
            FullMapViewButton.GetComponent<Image>().sprite = this.fullScreenSprites[this.isFullMapView ? 0 : 1];
            MapView.offsetMax = new Vector2(0, isFullMapView ? 0 : -444);
        });
        toastManager = FindFirstObjectByType<ToastManager>();
    }

    void Update()
    {
        if(Input.mouseScrollDelta.y != 0)
        {
            // For example, scale 1 with a scroll delta of 2 becomes 1.2; the result is clamped so
            // it never goes below zero.
            scale = Mathf.Max(0, scale + Input.mouseScrollDelta.y * scrollRate);
            CellViewParent.localScale = Vector3.one * scale;
        }

        // Mouse button 2 is the middle button.
        if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.R))
        {
            scale = 1;
            CellViewParent.localScale = Vector3.one;
        }
    }

    public void CreateDefault()
    {
        // Both sizes are required, but an empty name falls back to defaultMap instead of being
        // rejected.
        if (string.IsNullOrEmpty(WidthInput.text) || string.IsNullOrEmpty(LengthInput.text))
        {
            toastManager.ShowToast("长宽不能为空");
            return;
        }
        if(string.IsNullOrEmpty(NameInput.text))
        {
            NameInput.text = defaultName;
        }
        int w, l;
        Map map = new Map();
        w = int.Parse(WidthInput.text);
        l = int.Parse(LengthInput.text);
        map.Width = w;
        map.Length = l;
        map.MapStyle = (MapStyle)StyleInput.value;
        map.BornPoints = new List<Vector2_S>();
        // The outer index runs over width and the inner over length, so width 3 and length 5 give
        // 3 arrays of 5 cells, each Normal with shape 0.
        MapCellData[][] mapCellDatas = new MapCellData[w][];
        for(int i = 0; i < w; i++)
        {
            mapCellDatas[i] = new MapCellData[l];
            for (int j = 0; j < l; j++)
            {
                var data = new MapCellData();
                data.Shape = 0;
                data.AreaType = AreaType.Normal;
                mapCellDatas[i][j] = data;
            }
        }
        map.MapCells = mapCellDatas;

        // Name, music and total time are not set on the new map; SaveMap fills them from the
        // inputs.
        CreateMapView(map);
        
    }
    public void SaveMap()
    {
        if (tempMap != null)
        {
            // Total time must parse as a float; anything else aborts the save before tempMap is
            // changed.
            if (string.IsNullOrEmpty(TotalTimeInput.text))
            {
                toastManager.ShowToast("时长为空");
                return;
            }
            try
            {
                tempMap.TotalTime = float.Parse(TotalTimeInput.text);
            }
            catch (Exception)
            {
                toastManager.ShowToast("时长为非法字符");
                return;
            }

            tempMap.MapName = NameInput.text;
            tempMap.Bgm = BGMInput.text;
            tempMap.MapStyle = (MapStyle)StyleInput.value;
            // Writes into tempMap.MapCells at the same indices as the views, which holds because
            // CreateMapView sizes the views from that same map.
            for (int i = 0; i < mapCellPrefabs.Length; i++)
            {
                for (int j = 0; j < mapCellPrefabs[i].Length; j++)
                {
                    var cell = mapCellPrefabs[i][j];
                    var data = tempMap.MapCells[i][j];
                    data.AreaType = cell.GetAreaType();
                    data.Shape = cell.GetShapeType();
                }
            }
            // The list is emptied and rebuilt from the views on every save, so removed spawn
            // points do not linger in the file.
            if (tempMap.BornPoints == null)
            {
                tempMap.BornPoints = new List<Vector2_S>();
            }
            else
            {
                tempMap.BornPoints.Clear();
            }

            var bps = BornPointParent.GetComponentsInChildren<BornPointView>();
            if(bps != null && bps.Length > 0)
            {
                for (int i = 0; i < bps.Length; i++)
                {
                    // Only active views count; hidden ones are spare slots left by
                    // RefreshBornPointView.
                    if (bps[i].gameObject.activeSelf)
                    {
                        var v2 = bps[i].GetVector2();
                        if (!tempMap.BornPoints.Contains(v2))
                        {
                            tempMap.BornPoints.Add(v2);
                        }
                    }
                }
            }



            try
            {
                // The file name comes from the name input, so saving under an existing name
                // overwrites that file; any IO or serialisation error only shows a toast.
                File.WriteAllText($"{Application.streamingAssetsPath}/Maps/{NameInput.text}.json", JsonConvert.SerializeObject(tempMap));
                toastManager.ShowToast("保存成功");
            }
            catch (Exception)
            {
                toastManager.ShowToast("保存失败");
            }
        }
        else
        {
            toastManager.ShowToast("地图为空");
        }
    }

    private void CreateMapView(Map map)
    {
        // The passed map becomes the one SaveMap writes back to. Views are rebuilt only when none
        // exist yet or the width or length differs; otherwise the existing cells are kept and only
        // their data is reapplied below.
        tempMap = map;
        //格子生成
        if (mapCellPrefabs == null || map.Width != mapCellPrefabs.Length || map.Length != mapCellPrefabs[0].Length)
        {
            //清除所有重新生成
            for(int i = CellViewParent.childCount - 1; i >= 0; i--)
            {
                // DestroyImmediate removes children now rather than at frame end, so old cells are
                // gone before new ones are added in this frame; the loop runs backward because
                // each removal shifts the child indices.
                DestroyImmediate(CellViewParent.GetChild(i).gameObject);
            }

            mapCellPrefabs = new MapCellPrefab[map.Width][];
            for (int i = 0; i < map.Width; i++)
            {
                mapCellPrefabs[i] = new MapCellPrefab[map.Length];
                for (int j = 0; j < map.Length; j++)
                {
                    var go = Instantiate(CellPrefab, CellViewParent);
                    go.SetActive(true);
                    var template = go.GetComponent<MapCellPrefab>();
                    mapCellPrefabs[i][j] = template;
                    template.Init();
                }
            }
        }

        // A fixed column count of Length turns the row-major instantiation order into Width rows
        // of Length cells; for example, width 3 and length 5 give 3 rows of 5.
        layoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        layoutGroup.constraintCount = map.Length;

        for (int i = 0; i < map.Width; i++)
        {
            for (int j = 0; j < map.Length; j++)
            {
                var data = map.MapCells[i][j];
                var cell = mapCellPrefabs[i][j];
                cell.SetAreaType((int)data.AreaType);
                cell.SetShape(data.Shape);
            }
        }


        RefreshBornPointView(map.BornPoints);

    }

    private void LoadLocalMaps()
    {
        localMaps.Clear();
        // Every .json file in the Maps folder is tried; files that fail to read or parse, or that
        // parse to null, are skipped without a message.
        var files = Directory.GetFiles($"{Application.streamingAssetsPath}/Maps/", "*.json");
        for (int i = 0; i < files.Length; i++)
        {
            Map map;
            try
            {
                map = JsonConvert.DeserializeObject<Map>(File.ReadAllText(files[i]));
                if(map != null)
                {
                    localMaps.Add(map);
                }
            }
            catch (Exception)
            {
            }
        }
        if(localMaps != null)
        {
            var ops = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < localMaps.Count; i++)
            {
                // Options show the MapName stored inside each file, not the file name.
                ops.Add(new TMP_Dropdown.OptionData { text = localMaps[i].MapName });
            }
            LocalMaps.ClearOptions();
            LocalMaps.AddOptions(ops);
            // Invoking the listener directly loads whichever entry is now selected, through
            // LoadLocalMap, without the user changing the selection.
            LocalMaps.onValueChanged.Invoke(LocalMaps.value);
        }
    }

    private void LoadLocalMap(int index)
    {
        // An index beyond the list, such as 0 on an empty list, is ignored.
        if(index < localMaps.Count)
        {
            var map = localMaps[index];
            // Inputs are filled from the map first, so a later save keeps its name, music, time
            // and style.
            LengthInput.text = map.Length.ToString();
            WidthInput.text = map.Width.ToString();
            NameInput.text = map.MapName?.ToString();
            BGMInput.text = map.Bgm?.ToString();
            TotalTimeInput.text = map.TotalTime.ToString();
            StyleInput.value = (int)map.MapStyle;
            CreateMapView(map);
        }
    }

    /// <summary>
    /// Adds one spawn point view showing pos, reusing an inactive view among those returned from
    /// BornPointParent before instantiating another; SaveMap later reads it back through
    /// GetVector2.
    /// </summary>
    private void AddBornPoint(Vector2_S pos)
    {
        var bps = BornPointParent.GetComponentsInChildren<BornPointView>();
        if(bps != null && bps.Length > 0)
        {
            for (int i = 0; i < bps.Length; i++)
            {
                if (bps[i].gameObject.activeSelf == false)
                {
                    bps[i].SetText(pos);
                    bps[i].gameObject.SetActive(true);
                    return;
                }
            }
        }

        // A new view keeps the prefab's active state, since it is not activated here.
        var view = Instantiate(BornPointPrefab, BornPointParent).GetComponent<BornPointView>();
        if(view != null)
		{
            view.SetText(pos);
        }
        
    }

    /// <summary>
    /// Makes the views under BornPointParent match the list: views are reused in order, surplus
    /// views are hidden and missing ones are instantiated.
    /// </summary>
    public void RefreshBornPointView(List<Vector2_S> bps)
    {
        var gos = BornPointParent.GetComponentsInChildren<BornPointView>();
        // A null or empty list hides every view found.
        if (bps == null || bps.Count <= 0)
        {
            for (int i = 0; i < gos.Length; i++)
            {
                gos[i].gameObject.SetActive(false);
            }
        }
        else
        {
            // When there are more views than points, for example 5 views and 3 points, views 0 to
            // 2 show the points and views 3 and 4 are hidden.
            if (gos != null && gos.Length > bps.Count)
            {
                for (int i = 0; i < gos.Length; i++)
                {
                    if (i < bps.Count)
                    {
                        gos[i].gameObject.SetActive(true);
                        gos[i].SetText(bps[i]);
                    }
                    else
                    {
                        gos[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Otherwise existing views take the first points and the rest get new views; for
                // example, 2 views and 4 points reuse 2 views and instantiate 2.
                for (int i = 0; i < bps.Count; i++)
                {
                    if (gos != null && i < gos.Length)
                    {
                        gos[i].SetText(bps[i]);
                        gos[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        var view = Instantiate(BornPointPrefab, BornPointParent).GetComponent<BornPointView>();
                        if (view != null)
                        {
                            view.SetText(bps[i]);
                        }
                    }
                }
            }
        }

    }
}
