using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    [Collection("World")]
    public class EditorTests
    {
        static CreateMapManager Editor(bool clean = true)
        {
            // Deletes edit*.json maps from earlier runs; clean: false keeps them so a reopened
            // editor can load what was saved.
            if (clean) foreach (var f in Directory.GetFiles(Path.Combine(World.DataPath, "StreamingAssets", "Maps"), "edit*.json")) File.Delete(f);
            Engine.LoadSceneNow("MapEditor");
            Engine.Step(1);
            return Object.FindFirstObjectByType<CreateMapManager>();
        }

        static MapCellPrefab[] Cells(CreateMapManager m) => m.CellViewParent.GetComponentsInChildren<MapCellPrefab>();
        static BornPointView[] BornPoints(CreateMapManager m) => m.BornPointParent.GetComponentsInChildren<BornPointView>();

        static void NewMap(CreateMapManager m, string width, string length)
        {
            m.WidthInput.text = width;
            m.LengthInput.text = length;
            // Creation reads the width and length fields when the button fires.
            m.CreateButton.onClick.Invoke();
        }

        static Map Save(CreateMapManager m, string name)
        {
            m.TotalTimeInput.text = "90";
            m.NameInput.text = name;
            m.SaveButton.onClick.Invoke();
            // The map file is named after NameInput under StreamingAssets/Maps.
            return JsonConvert.DeserializeObject<Map>(File.ReadAllText(Path.Combine(World.DataPath, "StreamingAssets", "Maps", name + ".json")));
        }

        [Fact]
        public void NewMap_OfNormalCells_NeedsWidthAndLength()
        {
            var m = Editor();
            NewMap(m, "", "4");
            Assert.Contains("长宽不能为空", World.Toasts());
            Assert.Empty(Cells(m));
            NewMap(m, "3", "4");
            // Width 3 by length 4 gives 12 cells; the grid uses the length as its fixed column
            // count, so width counts rows.
            Assert.Equal(12, Cells(m).Length);
            Assert.All(Cells(m), c => Assert.Equal(AreaType.Normal, c.GetAreaType()));
            var grid = m.CellViewParent.GetComponent<GridLayoutGroup>();
            Assert.Equal((GridLayoutGroup.Constraint.FixedColumnCount, 4), (grid.constraint, grid.constraintCount));
        }

        [Fact]
        public void CellEditing_AreaTypeTintsTheCell_AndIsSavedWithTheShape()
        {
            var m = Editor();
            NewMap(m, "2", "3");
            // In a 2 by 3 map, index 4 is row 1, column 1 (4 = 1 * 3 + 1); dropdown value 5 saves
            // as wall2.
            var cell = Cells(m)[4];
            cell.AreaType.value = 5;
            cell.Shape.value = 1;
            Assert.Equal(cell.colors[5], cell.Bg.color);
            var map = Save(m, "edit-cells");
            Assert.Equal((AreaType.wall2, 1), (map.MapCells[1][1].AreaType, map.MapCells[1][1].Shape));
            Assert.Equal(AreaType.Normal, map.MapCells[0][0].AreaType);
        }

        [Fact]
        public void BornPoints_AddEditDelete_AndTextThatIsNoNumberReadsAsZero()
        {
            var m = Editor();
            NewMap(m, "4", "4");
            // Three points are added; the first gets (2,3), the second non-numeric x that reads as
            // 0, the third is deleted, so two are saved.
            for (int i = 0; i < 3; i++) m.AddBornPointButton.onClick.Invoke();
            Engine.Step(1);
            var points = BornPoints(m);
            (points[0].Xinput.text, points[0].Yinput.text) = ("2", "3");
            points[1].Xinput.text = "a";
            points[2].DeleteButton.onClick.Invoke();
            Engine.Step(1);
            var map = Save(m, "edit-born");
            Assert.Equal(new[] { (2f, 3f), (0f, 0f) }, map.BornPoints.Select(p => (p.x, p.y)));
        }

        [Fact]
        public void Save_WritesTheMapFile_OrToastsWhatIsMissing()
        {
            var m = Editor();
            // Save checks in order: no map, then empty time, then non-numeric time, each with its
            // own toast.
            m.SaveButton.onClick.Invoke();
            Assert.Contains("地图为空", World.Toasts());
            NewMap(m, "2", "2");
            m.TotalTimeInput.text = "";
            m.SaveButton.onClick.Invoke();
            Assert.Contains("时长为空", World.Toasts());
            m.TotalTimeInput.text = "soon";
            m.SaveButton.onClick.Invoke();
            Assert.Contains("时长为非法字符", World.Toasts());

            // Style index 1 is saved as MapStyle.Dark.
            m.StyleInput.value = 1;
            m.BGMInput.text = "dark_bgm";
            var map = Save(m, "edit-save");
            Assert.Equal(("edit-save", MapStyle.Dark, 2, 2, 90f, "dark_bgm"), (map.MapName, map.MapStyle, map.Width, map.Length, map.TotalTime, map.Bgm));
            Assert.Contains("保存成功", World.Toasts());
        }

        [Fact]
        public void Load_ListsTheSavedMaps_AndOpensOne()
        {
            var m = Editor();
            NewMap(m, "2", "3");
            Cells(m)[5].AreaType.value = 6;
            m.AddBornPointButton.onClick.Invoke();
            BornPoints(m)[0].Xinput.text = "1";
            Save(m, "edit-load");

            m = Editor(false);
            m.LoadButton.onClick.Invoke();
            var names = m.LocalMaps.options.Select(o => o.text).ToList();
            Assert.Contains("edit-load", names);
            // Loading runs on onValueChanged, which fires only when the index actually changes.
            m.LocalMaps.value = names.IndexOf("edit-load");
            Assert.Equal(("2", "3", "edit-load", "90"), (m.WidthInput.text, m.LengthInput.text, m.NameInput.text, m.TotalTimeInput.text));
            Assert.Equal(6, Cells(m).Length);
            // Index 5 of a 2 by 3 map is row 1, column 2; value 6 was saved as mist.
            Assert.Equal(AreaType.mist, Cells(m)[5].GetAreaType());
            Assert.Equal("1", Assert.Single(BornPoints(m)).Xinput.text);
        }

        [Fact]
        public void View_WheelZooms_RResets_AndTheFullMapToggleSwapsSpriteAndOffset()
        {
            var m = Editor();
            Input.Scroll(2);
            Engine.Step(1);
            // Two scroll units raise the scale from 1 to 1.2, which fits 0.1 per unit.
            Assert.Equal(new Vector3(1.2f, 1.2f, 1.2f), m.CellViewParent.localScale);
            Input.Scroll(-20);
            Engine.Step(1);
            // Scrolling down 20 would go below zero, and the scale stops at zero.
            Assert.Equal(Vector3.zero, m.CellViewParent.localScale);
            Input.SetKey(KeyCode.R, true);
            Engine.Step(1);
            Input.SetKey(KeyCode.R, false);
            Assert.Equal(Vector3.one, m.CellViewParent.localScale);

            m.FullMapViewButton.onClick.Invoke();
            // The full-map view sets the top offset to 0 and the fullmap sprite; toggling back
            // restores -444 and smallmap.
            Assert.Equal((0f, "fullmap"), (m.MapView.offsetMax.y, m.FullMapViewButton.GetComponent<Image>().sprite.name));
            m.FullMapViewButton.onClick.Invoke();
            Assert.Equal((-444f, "smallmap"), (m.MapView.offsetMax.y, m.FullMapViewButton.GetComponent<Image>().sprite.name));
        }
    }
}
