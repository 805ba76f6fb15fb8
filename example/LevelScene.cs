using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.StandIn;

namespace Example
{
	/// <summary>
	/// Builds a level scene, as Unity loads one, from a layout file: one object a line, "kind x y",
	/// then the kind's numbers and optional key=value settings (README "Level layouts"). Besides the
	/// objects it lists, every level has what every scene carries (MainScene.BuildCommon), a camera,
	/// the player, the "GameManager" object with the soundtrack, and the EnvironmentManager.
	/// </summary>
	public static class LevelScene
	{
		/// <summary>
		/// The layout played by every scene that has none of its own.
		/// </summary>
		const string SampleLayout = "monday";

		/// <summary>
		/// The levels TestManager plays.
		/// </summary>
		public static readonly string[] TestLevels = { "Elec1", "Shake It Off", "Pirates" };

		/// <summary>
		/// A test build of the levels: each level scene is built with its AutoPlayer on (TestManager's runs).
		/// </summary>
		public static bool AutoPlay;

		/// <summary>
		/// Ground top under the player's start; the player's pivot stands this high above it.
		/// </summary>
		const float GroundOffset = 1.1f;

		/// <summary>
		/// Registers a builder for each level of the content data, each layout file and TestManager's levels.
		/// </summary>
		public static void Register()
		{
			var content = MainScene.ReadContentData();
			var names = content.storyMode.Concat(content.topHits).Select(level => level.sceneName).Concat(TestLevels)
				.Concat(Directory.GetFiles(LevelsFolder, "*.txt").Select(Path.GetFileNameWithoutExtension));
			foreach (string name in names.Distinct())
			{
				string scene = name;
				Host.RegisterScene(scene, () => Build(File.ReadAllText(LayoutPath(scene))));
			}
		}

		/// <summary>
		/// TestManager's run, as a test build starts it: the levels built with their auto player on.
		/// </summary>
		public static void RunTests()
		{
			AutoPlay = true;
			Assets.Scripts.Managers.Manager<TestManager>.Instance().RunTests();
		}

		/// <summary>
		/// example/Levels/scene.txt, or the sample layout for a scene without one.
		/// </summary>
		static string LayoutPath(string scene)
		{
			string path = Path.Combine(LevelsFolder, scene + ".txt");
			return File.Exists(path) ? path : Path.Combine(LevelsFolder, SampleLayout + ".txt");
		}

		/// <summary>
		/// Levels/ beside the program, copied there by the build.
		/// </summary>
		static readonly string LevelsFolder = Path.Combine(AppContext.BaseDirectory, "Levels");

		/// <summary>
		/// The whole level scene: what every scene carries, then the level from the layout text.
		/// </summary>
		public static void Build(string layout)
		{
			MainScene.BuildCommon();
			GameObject.Find("AutoPlayer").GetComponent<AutoPlayer>().enabled = AutoPlay;
			var camera = Make("Main Camera", 0f, 0f, "MainCamera");
			camera.AddComponent<Camera>();
			camera.transform.position = new Vector3(0f, 0f, -10f);
			Make("EnvironmentManager", 0f, 0f).AddComponent<EnvironmentManager>();

			// The player comes first, as in the scene: its triggers run before those of the objects it meets.
			string[] start = layout.Split('\n').Select(Words).FirstOrDefault(w => w.Length > 2 && w[0] == "player") ?? new[] { "player", "0", "0" };
			BuildPlayer(float.Parse(start[1], CultureInfo.InvariantCulture), float.Parse(start[2], CultureInfo.InvariantCulture) + GroundOffset);

			var objects = new Dictionary<string, GameObject>();
			var tests = new List<(PlayerIntegrationTest test, string target)>();
			float songLength = 0f, lastX = 0f;
			foreach (string raw in layout.Split('\n'))
			{
				string[] words = Words(raw);
				if (words.Length == 0)
				{
					continue;
				}
				var settings = words.Where(w => w.Contains('=')).Select(w => w.Split('=')).ToDictionary(kv => kv[0], kv => kv[1]);
				string[] args = words.Where(w => !w.Contains('=')).ToArray();
				float Num(int i, float orElse) => args.Length > i ? float.Parse(args[i], CultureInfo.InvariantCulture) : orElse;
				string kind = args[0];
				float x = Num(1, 0f), y = Num(2, 0f);
				lastX = Mathf.Max(lastX, x);
				GameObject go = null;
				switch (kind)
				{
					case "song":
						songLength = x;
						break;
					case "player":
						// Built first, above.
						break;
					case "ground":
					case "deathboundary":
						float width = Num(3, 10f);
						go = Box(kind == "ground" ? "Ground" : "DeathBoundary", x + width / 2f, y - 0.5f, width, 1f, kind == "ground" ? "Ground" : "DeathBoundary");
						if (kind == "ground")
						{
							go.layer = LayerMask.NameToLayer("Ground");
						}
						break;
					case "jump":
					case "attack":
					case "transparency":
						go = Pointer(Make(kind + "Pointer", x, y, char.ToUpper(kind[0]) + kind.Substring(1) + "Pointer"), settings);
						break;
					case "roll":
						go = Make("RollPointer", x, y, "RollPointer");
						Pointer(Make("Start", x, y, null, go), settings);
						Pointer(Make("End", Num(3, x + 5f), y, null, go), settings);
						break;
					case "coin":
						go = Make("Coin", x, y, "Coin");
						go.AddComponent<CircleCollider2D>().isTrigger = true;
						go.AddComponent<Coin>().value = (int)Num(3, 1f);
						break;
					case "spike":
						go = Box("Spike", x, y + 0.4f, 0.6f, 0.8f, "Obstacle");
						break;
					case "wall":
						go = Box("Wall", x, y + 1f, 0.6f, 2f, "Transparent");
						break;
					case "stone":
						go = Box("Stone", x, y + 0.5f, 1f, 1f, "DestroyableObstacle");
						go.AddComponent<DestroyableObstacle>();
						break;
					case "spider":
						go = Enemy<Enemy.Spider>(Box("Spider", x, y + 0.4f, 1f, 0.8f, "Untagged"), settings);
						break;
					case "dragonfly":
						go = Enemy<Enemy.Dragonfly>(Box("Dragonfly", x, y + 0.5f, 1f, 1f, "Untagged"), settings);
						break;
					case "hunter":
						// Shot as a stone is; it flies at the player from the start, and a path of one point
						// puts it back on a restart.
						go = Box("Hunter", x, y + 0.5f, 1f, 1f, "DestroyableObstacle");
						go.AddComponent<DestroyableObstacle>();
						settings.TryAdd("path", "0,0");
						var hunter = Enemy<Enemy.Hunter>(go, settings).GetComponent<Enemy.Hunter>();
						hunter.attackSpeed = Num(3, hunter.attackSpeed);
						break;
					case "caterpillar":
						go = Enemy<Enemy.Caterpillar>(Box("Caterpillar", x, y + 0.4f, 1.5f, 0.8f, "Enemy"), settings);
						break;
					case "bumper":
						go = Box("Bumper", x, y + 0.25f, 1f, 0.5f, "Bumper");
						var bumper = go.AddComponent<Bumper>();
						bumper.height = Num(3, bumper.height);
						bumper.distance = Num(4, bumper.distance);
						bumper.flyRotations = Num(5, bumper.flyRotations);
						break;
					case "swing":
						// The rope hangs from (x, y); it is caught below and before its top.
						go = Box("Swing", x, y, 3f, 3f, "Swing");
						go.GetComponent<BoxCollider2D>().offset = new Vector2(-2.5f, -3.5f);
						go.AddComponent<Swing>();
						break;
					case "checkpoint":
					case "finish":
						go = Box(kind == "finish" ? "Finish" : "Checkpoint", x, y + GroundOffset, 0.2f, 20f, kind == "finish" ? "Finish" : "Checkpoint");
						go.AddComponent<Checkpoint>();
						break;
					case "camera":
						var action = Box("CameraAction", x, y, 0.2f, 20f, "Untagged").AddComponent<CameraAction>();
						action.action = (CameraAction.Actions)Enum.Parse(typeof(CameraAction.Actions), args[3]);
						action.steps = Num(4, action.steps);
						action.deltaPerStep = Num(5, action.deltaPerStep);
						go = action.gameObject;
						break;
					case "animation":
						go = Box("AnimationTrigger", x, y, 0.2f, 20f, "Untagged");
						var trigger = go.AddComponent<AnimationTrigger>();
						trigger.animator = Make("Animated", x, y, null, go).AddComponent<Animator>();
						trigger.selectedTrigger = args[3];
						break;
					case "background":
						go = Make("Background", x, y, "Background");
						go.transform.position = new Vector3(x, y, Num(3, 10f));
						go.AddComponent<SpriteRenderer>();
						break;
					case "test":
						// The trigger is named after the test method, which the test class calls by that name.
						go = Box(args[4], x, y, 0.2f, 20f, "Untagged");
						var test = (PlayerIntegrationTest)go.AddComponent(typeof(PlayerIntegrationTest).Assembly.GetType(args[3]));
						tests.Add((test, args.Length > 5 ? args[5] : null));
						break;
					default:
						throw new FormatException("Unknown level object: " + raw);
				}
				if (go != null && settings.TryGetValue("name", out string name))
				{
					go.name = name;
					objects[name] = go;
				}
			}
			foreach (var (test, target) in tests.Where(t => t.target != null))
			{
				test.testObject = objects[target];
			}

			// The soundtrack: a silent clip of the song's length (by default the run to the last object and 2 s more).
			var gameManager = Make("GameManager", 0f, 0f);
			var soundtrack = gameManager.AddComponent<AudioSource>();
			float seconds = songLength > 0f ? songLength : lastX / 6f + 2f;
			soundtrack.clip = AudioClip.Create("soundtrack", (int)(seconds * 44100), 1, 44100, false);
			gameManager.AddComponent<GameManager>();
		}

		/// <summary>
		/// The pivot, carrying the object named and tagged "Player" and the weapon with its two colliders.
		/// </summary>
		static void BuildPlayer(float x, float y)
		{
			var pivot = Make("PlayerPivot", x, y);
			var body = Make("Player", x, y, "Player", pivot);
			body.AddComponent<Rigidbody2D>().isKinematic = true;
			// Its bottom 0.1 below the feet: the ground enters before the raycast reads it as stuck.
			var collider = body.AddComponent<BoxCollider2D>();
			collider.isTrigger = true;
			collider.size = new Vector2(0.8f, 1.8f);
			collider.offset = new Vector2(0f, -0.3f);
			body.AddComponent<Animator>();
			body.AddComponent<AudioSource>();
			body.AddComponent<Spine.Unity.SkeletonAnimator>();
			var player = body.AddComponent<Player.Player>();
			player.pivotPointObject = pivot;
			player.attackDuration = 0.3f;
			player.shadowObject = Make("Shadow", x, y - GroundOffset, null, pivot);
			player.deathParticle = Make("DeathParticle", x, y, null, pivot);
			foreach (string effect in new[] { "dust", "landing", "jumping", "highJumping", "transparency", "transparencyLow" })
			{
				var particles = Make(effect + "Particles", x, y, null, pivot);
				particles.AddComponent<ParticleSystem>();
				typeof(Player.Player).GetField(effect + "Particles").SetValue(player, particles);
			}
			player.rollTailParticles = Make("RollTail", x, y - GroundOffset).AddComponent<ParticleSystem>();
			player.deathSound = player.painSound = AudioClip.Create("effect", 4410, 1, 44100, false);

			var weapon = Make("Weapon", x, y, null, pivot);
			weapon.AddComponent<Rigidbody2D>().isKinematic = true;
			foreach (string size in new[] { "Normal", "Small" })
			{
				var reach = Box(size, x + 1.5f, size == "Small" ? y - 0.5f : y, 2f, 1f, "Untagged", weapon);
				reach.AddComponent<Weapon>();
			}
		}

		/// <summary>
		/// The words of a layout line, without its comment.
		/// </summary>
		static string[] Words(string line) => line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

		static GameObject Make(string name, float x, float y, string tag = null, GameObject parent = null)
		{
			var go = new GameObject(name);
			if (parent != null)
			{
				go.transform.SetParent(parent.transform);
			}
			if (tag != null)
			{
				go.tag = tag;
			}
			go.transform.position = new Vector3(x, y, 0f);
			return go;
		}

		static GameObject Box(string name, float x, float y, float width, float height, string tag, GameObject parent = null)
		{
			var go = Make(name, x, y, tag, parent);
			var box = go.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = new Vector2(width, height);
			return go;
		}

		/// <summary>
		/// A marker's windows: tol=leftLow,leftHigh,rightHigh,rightLow (default 1,0.3,0.3,1); case= the auto player's Threshold.
		/// </summary>
		static GameObject Pointer(GameObject go, Dictionary<string, string> settings)
		{
			var pointer = go.AddComponent<Pointer>();
			// Blank placeholder art, shown or hidden by the options' Indicators toggle.
			go.AddComponent<SpriteRenderer>();
			float[] tolerance = (settings.TryGetValue("tol", out string tol) ? tol : "1,0.3,0.3,1").Split(',')
				.Select(t => float.Parse(t, CultureInfo.InvariantCulture)).ToArray();
			pointer.tolerance = new InputEventTolerance { leftLow = tolerance[0], leftHigh = tolerance[1], rightHigh = tolerance[2], rightLow = tolerance[3] };
			if (settings.TryGetValue("case", out string threshold))
			{
				pointer.testCase = (Threshold)Enum.Parse(typeof(Threshold), threshold);
			}
			return go;
		}

		/// <summary>
		/// An enemy with its animator; path=dx,dy;dx,dy... moves it as the player runs from from=x on
		/// (MovementPath), or all the time around a loop with cyclic=speed (CyclicMovementPath);
		/// actions=vertex:Action;... runs an enemy action when it reaches a vertex (from 0) of that path.
		/// </summary>
		static GameObject Enemy<T>(GameObject go, Dictionary<string, string> settings) where T : Enemy.Enemy
		{
			go.AddComponent<Animator>();
			go.AddComponent<SpriteRenderer>();
			if (settings.TryGetValue("path", out string path))
			{
				Vector2[] points = path.Split(';').Select(p => p.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray())
					.Select(p => new Vector2(p[0], p[1])).ToArray();
				if (settings.TryGetValue("cyclic", out string speed))
				{
					var cyclic = go.AddComponent<Enemy.CyclicMovementPath>();
					cyclic.points = points;
					cyclic.speed = float.Parse(speed, CultureInfo.InvariantCulture);
				}
				else
				{
					var linear = go.AddComponent<Enemy.MovementPath>();
					linear.points = points;
					if (settings.TryGetValue("actions", out string actions))
					{
						linear.vertexActions = actions.Split(';').Select(a => a.Split(':')).Select(a => new Enemy.MovementPath.VertexActionSetting
							{ vertex = int.Parse(a[0], CultureInfo.InvariantCulture), action = (Enemy.Action)Enum.Parse(typeof(Enemy.Action), a[1]) }).ToArray();
					}
					if (settings.TryGetValue("from", out string from))
					{
						linear.trigger = Make("PathTrigger", float.Parse(from, CultureInfo.InvariantCulture), 0f);
					}
				}
			}
			go.AddComponent<T>();
			return go;
		}
	}
}
