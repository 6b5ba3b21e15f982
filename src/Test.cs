/*
 * Test helper that reads a map from StreamingAssets/Maps/{MapName}.json and loads it into the
 * scene's LevelManager. Start also starts the game. The CreateLevelEditor context menu only builds
 * the level, for use in the editor. CreateMapJson writes a blank map file.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Test : MonoBehaviour
{
    public string MapName;
    private LevelManager levelManager;
    private Map levelConfig;
    private Dictionary<int, string> mapCellNamesSweet;
    private Dictionary<int, string> mapCellNamesDark;
    private Dictionary<int, string> mapCellNames;
    // Start is called before the first frame update
    void Start()
    {
        levelManager = FindFirstObjectByType<LevelManager>();
        CreateLevelConfig();
        levelManager.LoadLevel(levelConfig);
        levelManager.StartGame();
    }

    [ContextMenu("CreateLevelEditor")]
    void CreateLevelEditor()
    {
        levelManager = FindFirstObjectByType<LevelManager>();
        // This path calls Init before loading, which Start does not.
        levelManager.Init();
        CreateLevelConfig();
        levelManager.LoadLevel(levelConfig);
    }

    void CreateLevelConfig()
    {
        // For example, MapName "Sweet" reads "<StreamingAssets>/Maps/Sweet.json".
        string json = System.IO.File.ReadAllText(Application.streamingAssetsPath + $"/Maps/{MapName}.json");
        if (json != null)
        {
            levelConfig = JsonConvert.DeserializeObject<Map>(json);
        }
    }

    [ContextMenu("CreateMapJson")]
    public void CreateMapJson()
    {
        Map map = new Map();
        map.Width =16;
        map.Length = 28;
        // The outer index runs over the 16 width columns and the inner one over 28 length cells,
        // each set to Normal.
        MapCellData[][] data = new MapCellData[map.Width][];
        for (int i = 0; i < map.Width; i++)
        {
            data[i] = new MapCellData[map.Length];
            for (int j = 0; j < map.Length; j++)
            {
                MapCellData cell = new MapCellData();
                cell.AreaType = AreaType.Normal;
                data[i][j] = cell;
            }
        }
        map.MapCells = data;
        map.MapStyle = MapStyle.Sweet;
        // The file goes to the StreamingAssets root, outside the Maps folder that
        // CreateLevelConfig reads.
        System.IO.File.WriteAllText(Application.streamingAssetsPath + $"/SweetMap.json", JsonConvert.SerializeObject(map));
    }
}
