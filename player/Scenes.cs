using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// Scene builders (scenes are not written as files): each creates the few objects a scene holds
    /// and wires their Inspector fields, using the project's prefabs where they exist.
    /// </summary>
    public static class Scenes
    {
        static readonly Color Good = new Color(0.2f, 0.8f, 0.3f), Bad = new Color(0.9f, 0.2f, 0.2f);

        public static void Register(string arg)
        {
            Engine.RegisterScene("HomeScene", Home);
            foreach (var style in new[] { "Sweet", "Dark", "Huanghun", "Alice" }) Engine.RegisterScene(style, () => Level(style));
            Engine.RegisterScene("MapEditor", MapEditor);
            Engine.RegisterScene("LocalGame", () => LocalGame(arg));
        }

        static GameObject Go(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component => Go(name, parent, active).AddComponent<T>();

        static TMP_Text Text(string name, Transform parent, string text = "")
        {
            var t = Add<TMP_Text>(name, parent);
            t.text = text;
            return t;
        }

        static Camera MainCamera()
        {
            var camera = Add<Camera>("Main Camera");
            camera.gameObject.tag = "MainCamera";
            camera.transform.position = new Vector3(3.5f, 9, -5);
            camera.transform.localEulerAngles = new Vector3(55, 0, 0);
            return camera;
        }

        static TMP_Dropdown Dropdown(string name, Transform parent, params string[] options)
        {
            var d = Add<TMP_Dropdown>(name, parent);
            d.AddOptions(options.Select(o => new TMP_Dropdown.OptionData { text = o }).ToList());
            return d;
        }

        static void Home()
        {
            MainCamera();
            var canvas = Add<Canvas>("Canvas").transform;
            var home = Add<HomePageController>("HomePage", canvas);
            home.StartGameButton = Add<Button>("StartGameButton", home.transform);
            home.StartGameButton.gameObject.AddComponent<ClickCheck>().minTime = 1;
            Text("Label", home.StartGameButton.transform, "开始游戏");
            home.BlueTeam = Selector("BlueTeam", home.transform, Team.TeamBlue);
            home.RedTeam = Selector("RedTeam", home.transform, Team.TeamRed);
        }

        static TeamSelectController Selector(string name, Transform parent, Team team)
        {
            var s = Add<TeamSelectController>(name, parent);
            s.TeamType = team;
            s.TeamHealthColor = new[] { Good, Bad };
            s.TeamName = Text("TeamName", s.transform);
            s.teamStateIcon = Add<Image>("StateIcon", s.transform, false);
            s.OpenSearchButton = Add<Button>("OpenSearch", s.transform);
            s.OpenSearchButton.onClick.AddListener(s.OpenSearchPanel);
            s.SearchPanel = Go("SearchPanel", s.transform, false);
            s.SearchInput = Add<TMP_InputField>("SearchInput", s.SearchPanel.transform);
            s.SearchResultParent = Add<ToggleGroup>("Results", s.SearchPanel.transform).transform;
            var card = Add<TeamSearchResultCard>("ResultCard", s.transform, false);
            card.NameText = Text("Name", card.transform);
            card.Bg = Add<Image>("Bg", card.transform, false);
            s.ResultCardPrefab = card.gameObject;
            return s;
        }

        static void Level(string style)
        {
            var camera = MainCamera();
            if (style == "Huanghun")
            {
                var target = Go("LookTarget").transform;
                target.position = new Vector3(3.5f, 0, 2.5f);
                var path = camera.gameObject.AddComponent<PathFollower>();
                path.duration = 2;
                path.target = target;
                path.pathPoints = new[] { new Vector3(-6, 12, -10), new Vector3(0, 10, -8), new Vector3(3.5f, 9, -5) };
            }
            LevelCanvas();
            var yanhua = Add<YanhuaManager>("YanhuaManager");
            yanhua.yanhuas = new List<ParticleSystem> { Add<ParticleSystem>("Firework1", yanhua.transform, false), Add<ParticleSystem>("Firework2", yanhua.transform, false) };
            if (style == "Dark") Add<DarkSceneManager>("DarkSceneManager");
        }

        static void LevelCanvas()
        {
            var ui = Add<LevelPanelController>("Canvas");
            ui.gameObject.AddComponent<Canvas>();
            var t = ui.transform;
            ui.sliderImage = Add<Image>("Slider", t);
            ui.sliderImage.rectTransform.rect = new Rect(0, 0, 600, 24);
            ui.sliderImage.material = Resources.Load<Material>("UI/sliderMaterial");
            ui.sliderCenterLine = Add<Image>("CenterLine", ui.sliderImage.transform).rectTransform;
            ui.P1_Score = Text("BlueShare", t);
            ui.P2_Score = Text("RedShare", t);
            ui.BlueTeamName = Text("BlueTeamName", t);
            ui.RedTeamName = Text("RedTeamName", t);
            ui.BlueTeam = TeamInfo("BlueTeam", t);
            ui.RedTeam = TeamInfo("RedTeam", t);
            ui.LastTime = Text("LastTime", t);
            ui.BlueWinCount = Text("BlueWinCount", t);
            ui.RedWinCount = Text("RedWinCount", t);
            ui.TotalCount = Text("TotalCount", t);
            ui.changeViewDrop = Dropdown("ViewDrop", t);
            ui.bgms = new List<AudioClip> { Resources.Load<AudioClip>("Audio/sweet_bgm"), Resources.Load<AudioClip>("Audio/dark_bgm") };
            ui.changeMusicDrop = Dropdown("MusicDrop", t, "sweet_bgm", "dark_bgm");
            ui.changeMusicDrop.onValueChanged.AddListener(ui.ChangeBgm);
            ui.LocalMaps = Dropdown("LocalMaps", t);
        }

        static TeamInfoUI TeamInfo(string name, Transform parent)
        {
            var team = Add<TeamInfoUI>(name, parent);
            team.P1 = PlayerCard("P1", team.transform);
            team.P2 = PlayerCard("P2", team.transform);
            return team;
        }

        static PlayerCardUI PlayerCard(string name, Transform parent)
        {
            var card = Add<PlayerCardUI>(name, parent);
            card.BombCount = Text("BombCount", card.transform);
            card.BombRange = Text("BombRange", card.transform);
            card.Speed = Text("Speed", card.transform);
            card.TotalOwnPoint = Text("TotalOwnPoint", card.transform);
            card.Avatar = Add<RawImage>("Avatar", card.transform);
            card.Avatar.texture = new RenderTexture(256, 256, 24);
            return card;
        }

        static void MapEditor()
        {
            MainCamera();
            Object.Instantiate(Resources.Load<GameObject>("UI/ToastCanvas"));
            var m = Add<CreateMapManager>("Canvas");
            m.gameObject.AddComponent<Canvas>();
            var t = m.transform;
            TMP_InputField Input(string name) => Add<TMP_InputField>(name, t);
            (m.WidthInput, m.LengthInput, m.NameInput, m.BGMInput, m.TotalTimeInput) = (Input("Width"), Input("Length"), Input("Name"), Input("Bgm"), Input("TotalTime"));
            m.StyleInput = Dropdown("Style", t, "Sweet", "Dark");
            m.LocalMaps = Dropdown("LocalMaps", t);
            (m.CreateButton, m.SaveButton, m.LoadButton, m.AddBornPointButton) =
                (Add<Button>("Create", t), Add<Button>("Save", t), Add<Button>("Load", t), Add<Button>("AddBornPoint", t));
            m.FullMapViewButton = Add<Button>("FullMapView", t);
            m.FullMapViewButton.gameObject.AddComponent<Image>();
            m.fullScreenSprites = new[] { Resources.Load<Sprite>("UI/fullmap"), Resources.Load<Sprite>("UI/smallmap") };
            m.MapView = Add<Image>("MapView", t).rectTransform;
            m.MapView.offsetMax = new Vector2(0, -444);
            m.CellViewParent = Add<GridLayoutGroup>("Cells", m.MapView).transform;
            m.BornPointParent = Go("BornPoints", t).transform;

            // Templates are active under an inactive holder, so their copies come out active.
            var templates = Go("Templates", t, false).transform;
            var cell = Add<MapCellPrefab>("CellTemplate", templates);
            cell.Bg = Add<Image>("Bg", cell.transform);
            cell.AreaType = Add<TMP_Dropdown>("AreaType", cell.transform);
            cell.Shape = Add<TMP_Dropdown>("Shape", cell.transform);
            cell.colors = new List<Color> { Color.white, new Color(0, 0, 0), new Color(0.5f, 0.8f, 0.4f), new Color(0.6f, 0.6f, 0.6f),
                new Color(0.9f, 0.8f, 0.5f), new Color(0.4f, 0.2f, 0.1f), new Color(0.8f, 0.5f, 0.9f) };
            m.CellPrefab = cell.gameObject;

            var born = Add<BornPointView>("BornPointTemplate", templates);
            born.Xinput = Add<TMP_InputField>("X", born.transform);
            born.Yinput = Add<TMP_InputField>("Y", born.transform);
            born.DeleteButton = Add<Button>("Delete", born.transform);
            m.BornPointPrefab = born.gameObject;
        }

        static void LocalGame(string mapName)
        {
            MainCamera();
            LevelCanvas();
            Add<LevelManager>("LevelManager");
            Add<Test>("Test").MapName = mapName;
        }
    }
}
