using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("World")]
    public class ComponentTests
    {
        /// <summary>
        /// Each test works on a fresh copy of the resource prefab, so the loaded asset itself is
        /// never changed.
        /// </summary>
        static GameObject Load(string path) => UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path));

        [Fact]
        public void Toast_ShowsForTwoSeconds_ThenServesTheNextToast()
        {
            Engine.LoadSceneNow("HomeScene");
            var manager = Load("UI/ToastCanvas").GetComponent<ToastManager>();
            manager.ShowToast("one");
            var toast = manager.ToastParent.GetComponentInChildren<Toast>();
            Assert.Equal("one", toast.Text.text);
            // The toast stays for two seconds: still shown at 1.9 s, hidden by 2.1 s.
            Engine.StepSeconds(1.9f);
            Assert.True(toast.gameObject.activeSelf);
            Engine.StepSeconds(0.2f);
            Assert.False(toast.gameObject.activeSelf);
            manager.ShowToast("two");
            // A hidden toast is reused for the next message rather than a second one being
            // created.
            Assert.Same(toast, Assert.Single(manager.ToastParent.GetComponentsInChildren<Toast>()));
            Assert.Equal("two", toast.Text.text);
        }

        [Fact]
        public void Pools_HandBackReturnedObjects_AndAudioReusesFinishedSources()
        {
            var pool = GameManager.Instance.gameObjectPoolManager;
            var fire = pool.GetObject("Particles/boomfire");
            fire.transform.localPosition = new Vector3(3, 0, 3);
            // Returning the object deactivates it, and the next request for the same path hands
            // back that instance with its local position reset to zero.
            pool.Inner(fire);
            Assert.False(fire.activeSelf);
            Assert.Same(fire, pool.GetObject("Particles/boomfire"));
            Assert.Equal((true, Vector3.zero), (fire.activeSelf, fire.transform.localPosition));

            var rain = pool.GetObject("Particles/itemrain");
            // AutoInnerPool returns the object to the pool after DelayTime seconds: active at 0.9
            // s, gone by 1.1 s.
            rain.AddComponent<AutoInnerPool>().DelayTime = 1;
            Engine.StepSeconds(0.9f);
            Assert.True(rain.activeSelf);
            Engine.StepSeconds(0.2f);
            Assert.False(rain.activeSelf);

            var audio = GameManager.Instance.audioManager;
            // Every source is stopped first, so the count check below shows that finished sources
            // are reused instead of new ones being added.
            foreach (var s in audio.GetComponentsInChildren<AudioSource>()) s.Stop();
            audio.PlayAudio("Audio/event");
            Assert.Equal(new[] { "event" }, Viewer.Sounds());
            int sources = audio.GetComponentsInChildren<AudioSource>().Length;
            foreach (var s in audio.GetComponentsInChildren<AudioSource>()) s.Stop();
            audio.PlayBoom();
            Assert.Equal(sources, audio.GetComponentsInChildren<AudioSource>().Length);
            Assert.Contains("boom", Viewer.Sounds());
            // An empty clip name falls back to default_bgm.
            audio.PlayBgm("");
            Assert.Equal("default_bgm", GameObject.Find("bgmSource").GetComponent<AudioSource>().clip.name);

            var earlier = new GameObject("Earlier").AddComponent<Center>();
            var later = new GameObject("Later").AddComponent<Center>();
            // With two instances alive, destroying the first and stepping a frame must leave the
            // second as Instance.
            UnityEngine.Object.Destroy(earlier.gameObject);
            Engine.Step(1);
            Assert.Same(later, Center.Instance);
            UnityEngine.Object.Destroy(later.gameObject);
        }

        /// <summary>A singleton of its own, so the game's MessageCenter stays in place.</summary>
        class Center : SingletonMonobehaviour<Center> { }

        [Fact]
        public void Effects_OverFrames()
        {
            Engine.LoadSceneNow("Sweet");
            var camera = new GameObject("Eye").AddComponent<Camera>();
            GameManager.Instance.levelManager.curGameCamera = camera;
            var target = new GameObject("Target").transform;
            var follow = Load("UI/PlayerUIFollow").GetComponent<UiFollowSpaceWorld>();
            (follow.Target, follow.TargetRect) = (target, GameObject.Find("Canvas").transform as RectTransform);
            target.position = new Vector3(0, 0, 12.5f);
            var billboard = new GameObject("Billboard").AddComponent<LookAtCamera>().transform;
            billboard.position = new Vector3(0, 0, 5);
            // One frame after the follower is set up, a target 12.5 units in front of the camera
            // at the origin gives scale 0.75.
            Engine.Step(1);
            Assert.Equal(0.75f, follow.transform.localScale.x, 3);
            // The billboard at z 5 turns to face the camera: its forward becomes (0,0,-1) while it
            // stays upright.
            Assert.Equal(-1f, billboard.forward.z, 3);
            Assert.Equal(1f, billboard.up.y, 3);
            target.position = new Vector3(0, 0, 3);
            Engine.Step(1);
            Assert.Equal(1f, follow.transform.localScale.x, 3);
            target.position = new Vector3(0, 0, -3);
            Engine.Step(1);
            // A target behind the camera collapses the follower to zero scale.
            Assert.Equal(Vector3.zero, follow.transform.localScale);

            var move = Load("MoveP").GetComponent<MoveParticle>();
            move.Open = true;
            Engine.StepSeconds(0.35f);
            // 0.35 s with Open set gives three plays.
            Assert.Equal(3, move.p.playCount);

            var yanhua = UnityEngine.Object.FindFirstObjectByType<YanhuaManager>();
            yanhua.Play();
            Engine.StepSeconds(4.9f);
            Assert.True(yanhua.yanhuas[0].gameObject.activeSelf);
            Engine.StepSeconds(0.2f);
            // Play() keeps the first firework on for about five seconds; Play(false) leaves it on
            // past six.
            Assert.False(yanhua.yanhuas[0].gameObject.activeSelf);
            yanhua.Play(false);
            Engine.StepSeconds(6);
            Assert.True(yanhua.yanhuas[0].gameObject.activeSelf);

            var flashing = new GameObject("Flash");
            var mesh = new GameObject("Mesh").AddComponent<MeshRenderer>();
            mesh.transform.SetParent(flashing.transform);
            flashing.AddComponent<Flash>().TotalTime = 1;
            mesh.enabled = false;
            Engine.StepSeconds(0.9f);
            // Flash holds the renderer off for TotalTime (1 s) and turns it back on after.
            Assert.False(mesh.enabled);
            Engine.StepSeconds(0.2f);
            Assert.True(mesh.enabled);

            var banner = new GameObject("Banner");
            banner.AddComponent<AutoDestory>().DelayTime = 0.5f;
            var keep = new GameObject("Keep");
            keep.AddComponent<DontDestory>();
            var pickup = Load("Particles/pickup").GetComponent<PropBoomEffect>();
            Engine.StepSeconds(0.2f);
            Assert.True(pickup.mesh.activeSelf);
            Engine.StepSeconds(0.2f);
            // The pickup mesh shows at 0.2 s and is hidden by 0.4 s; the banner's 0.5 s
            // AutoDestory has run by 0.6 s.
            Assert.False(pickup.mesh.activeSelf);
            Engine.StepSeconds(0.2f);
            // Checked with == rather than Assert.Null, since the destroyed object's reference is
            // itself still non-null.
            Assert.True(banner == null);
            Engine.LoadSceneNow("HomeScene");
            // DontDestory carries Keep across the scene load, while the camera made in the old
            // scene is gone.
            Assert.True(keep != null && camera == null);
            // Keep outlives scene loads, so it is removed here to stay out of later tests.
            UnityEngine.Object.Destroy(keep);
        }

        [Fact]
        public void TakePhoto_SpaceWritesAPngInsideDataPath()
        {
            Engine.LoadSceneNow("HomeScene");
            var photo = new GameObject("Photo").AddComponent<TakePhoto>();
            photo.cropCamera = photo.gameObject.AddComponent<Camera>();
            photo.Size = new Vector2(4, 3);
            // The component gets a frame to run before Space is pressed.
            Engine.Step(1);
            var before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Input.SetKey(KeyCode.Space, true);
            Engine.Step(1);
            Input.SetKey(KeyCode.Space, false);
            var file = Assert.Single(Directory.GetFiles(World.DataPath, "*.png"));
            var ms = double.Parse(Path.GetFileNameWithoutExtension(file));
            // The file is named after Unix milliseconds, taken no earlier than just before the key
            // press.
            Assert.InRange(ms, before - 1, before + 5000);
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(file).Take(4));
            // The crop camera renders into a texture as wide as Size.x (4).
            Assert.Equal(4, photo.cropCamera.targetTexture.width);
        }

        [Fact]
        public void Portraits_TimeTheirStates_AndSwapMaterials()
        {
            Engine.LoadSceneNow("HomeScene");
            var rig = Load("Character/redcandyUI");
            var ui = rig.GetComponent<CandyCharacterUIState>();
            ui.PlayerId = 5;
            var animator = rig.GetComponent<Animator>();
            var body = rig.GetComponentInChildren<SkinnedMeshRenderer>();
            var center = SingletonMonobehaviour<MessageCenter>.Instance;
            Engine.StepSeconds(4.9f);
            Assert.Equal(0, animator.GetInteger("state"));
            Engine.StepSeconds(0.2f);
            // Idle (0) lasts about five seconds, then state 3 for about two, then back to 0.
            Assert.Equal(3, animator.GetInteger("state"));
            Engine.StepSeconds(2);
            Assert.Equal(0, animator.GetInteger("state"));
            // A message for another player id leaves this portrait unchanged.
            center.SendMessage(new CharacterUIStateMessage { PlayerId = 6, CharacterUIState = 2 });
            Engine.StepSeconds(2.1f);
            Assert.Equal(0, animator.GetInteger("state"));
            center.SendMessage(new CharacterUIStateMessage { PlayerId = 5, CharacterUIState = 2 });
            Engine.Step(1);
            Assert.Equal(2, animator.GetInteger("state"));
            center.SendMessage(new CharacterLiveStateMessage { PlayerId = 5, PlayerStatus = PlayerStatus.PlayerStatusDead });
            Engine.Step(1);
            Assert.Same(ui.dead_m, body.sharedMaterial);
            center.SendMessage(new CharacterLiveStateMessage { PlayerId = 5, PlayerStatus = PlayerStatus.PlayerStatusAlive });
            Engine.Step(1);
            Assert.Same(ui.normal_m, body.sharedMaterial);

            var character = Load("Character/redcandy").GetComponent<CandyCharacterState>();
            var mesh = character.GetComponentInChildren<SkinnedMeshRenderer>();
            var player = new UnityPlayer { id = 7, status = PlayerStatus.PlayerStatusDead, extra_status = new() { PlayerExtraStatus.PlayerStatusLighting } };
            character.UpdateState(player);
            // Dead takes precedence over the lightning status.
            Assert.Same(character.M_Dead, mesh.sharedMaterial);
            player.status = PlayerStatus.PlayerStatusAlive;
            character.UpdateState(player);
            Assert.Same(character.M_Lightning, mesh.sharedMaterial);
            Assert.True(character.transform.Find("Lightning(Clone)").gameObject.activeSelf);
            player.extra_status = null;
            // A null extra_status counts as no extra statuses: normal material, lightning child
            // hidden.
            character.UpdateState(player);
            Assert.Same(character.M_Normal, mesh.sharedMaterial);
            Assert.False(character.transform.Find("Lightning(Clone)").gameObject.activeSelf);
        }
    }
}
