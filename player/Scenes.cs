// The start's scenes: builds "loader" and "game" in code, as the engine would load them from the
// project, with blank placeholder art and silent placeholder sounds.
using System;
using System.IO;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// Each sprite and font manager gets its own layer. Fonts also uses the layer number as the
	/// draw order, so the font managers draw in the order 9, 10, 11, all after the interface
	/// sprites at draw order 0.
	/// </summary>
	private const int C_INTERFACE_LAYER = 8;
	private const int C_GAME_FONT_LAYER = 9;
	private const int C_INTERFACE_FONT_LAYER = 10;
	private const int C_SMALL_FONT_LAYER = 11;

	/// <summary>
	/// The type IDs stored on each prefab and on every piece cut from it; the game logic compares
	/// these values, not the names.
	/// </summary>
	public const int Carrot = 1, Tomato = 2, Eggplant = 3, PoisonVial = 4;
	public const int RedPepper = 10, GreenPepper = 11, YellowPepper = 12, WildPepper = 13;

	public static void Register(string contentUrl)
	{
		EngineHost.RegisterScene("loader", BuildLoader);
		// The game builder closes over contentUrl, so the URL given at registration is the one the
		// image maps use every time the scene is built.
		EngineHost.RegisterScene("game", delegate { BuildGame(contentUrl); });
	}

	private static void BuildLoader()
	{
		Loader loader = new GameObject("Loader").AddComponent<Loader>();
		loader.SplashTexture = new Texture2D(512, 256);
	}

	private static void BuildGame(string contentUrl)
	{
		GameObject veggieCamera = new GameObject("Veggie Camera");
		veggieCamera.layer = Constants.VeggieLayer;
		// The camera sits far back on z, so the orthographic view takes in objects at z 0. An
		// orthographic size of 384 is half the view height, which gives 768 world units from top
		// to bottom.
		veggieCamera.transform.position = new Vector3(0, 0, -5000);
		Camera camera = veggieCamera.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 384;
		camera.nearClipPlane = 0.1f;
		camera.farClipPlane = 50000;
		veggieCamera.AddComponent<LayerCamera>();

		Game game = new GameObject("Game").AddComponent<Game>();
		game.VeggieCamera = camera;
		game.InterfaceSprites = Sprites<SpriteManager>("Interface Sprites", C_INTERFACE_LAYER, 0);
		game.GameFonts = Fonts("Game Fonts", C_GAME_FONT_LAYER);
		game.InterfaceFonts = Fonts("Interface Fonts", C_INTERFACE_FONT_LAYER);
		game.smallInterfaceFonts = Fonts("Small Interface Fonts", C_SMALL_FONT_LAYER);
		game.Settings = new GameSettings();
		// The wild pepper's ID is copied into the settings because the match rule reads it from
		// there to treat that pepper as any colour.
		game.Settings.WildPepperTypeID = WildPepper;
		game.ObjectPrefabs = new SliceableObject[]
		{
			Prefab("Carrot", Carrot, SliceableObjectClass.Normal),
			Prefab("Tomato", Tomato, SliceableObjectClass.Normal),
			Prefab("Eggplant", Eggplant, SliceableObjectClass.Normal),
			Prefab("Poison Vial", PoisonVial, SliceableObjectClass.Hazard),
			Prefab("Red Pepper", RedPepper, SliceableObjectClass.ModeSpecific),
			Prefab("Green Pepper", GreenPepper, SliceableObjectClass.ModeSpecific),
			Prefab("Yellow Pepper", YellowPepper, SliceableObjectClass.ModeSpecific),
			Prefab("Wild Pepper", WildPepper, SliceableObjectClass.ModeSpecific),
		};
		// One sequence combo over carrot, tomato and eggplant, with 5 seconds under the
		// RequireTimeTotal mode; GameLogic.OnSliced hands the type of each sliced object to it.
		SequenceCombo medley = new SequenceCombo();
		medley.Types = new int[] { Carrot, Tomato, Eggplant };
		medley.TimeMode = SequenceComboTimeMode.RequireTimeTotal;
		medley.TimeRequired = 5f;
		medley.AchievementID = (int)Achievement.FryCook.ID;
		medley.BonusPoints = 15;
		medley.AnnouncementMessage = "Veggie Medley +{0}";
		medley.AnnouncementColor = Color.green;
		game.Combos = new SequenceCombo[] { medley };
		game.Music = Sound("music", 120f);
		game.SoundButtonPressGeneric = Sound("button", 0.1f);
		game.SoundSwordsOpen = Sound("swords open", 0.3f);
		game.SoundSwordsClose = Sound("swords close", 0.3f);

		ImageMapManager maps = new GameObject("Image Maps").AddComponent<ImageMapManager>();
		maps.DataServerURL = contentUrl;
		maps.DataFileName = "maps";
		maps.OnImageMapsDownloaded += delegate { Debug.Log("[image maps] arrived: " + string.Join(", ", Array.ConvertAll(maps.imageMaps, m => m.Name))); };

		new GameObject("FPS").AddComponent<FPSCounter>();
	}

	/// <summary>
	/// Generic so that Fonts can build a FontManager through the same steps; each manager gets a
	/// blank 1024x1024 main texture and initializes on Awake.
	/// </summary>
	private static T Sprites<T>(string name, int layer, int drawOrder) where T : SpriteManager
	{
		GameObject go = new GameObject(name);
		go.layer = layer;
		T manager = go.AddComponent<T>();
		manager.SpriteMaterial = new Material();
		manager.SpriteMaterial.SetTexture("_MainTex", new Texture2D(1024, 1024));
		manager.CameraDrawOrder = drawOrder;
		manager.InitializeOnAwake = true;
		return manager;
	}

	private static FontManager Fonts(string name, int layer)
	{
		FontManager fonts = Sprites<FontManager>(name, layer, layer);
		// The character map is read from the Resources folder beside the running program; if that
		// file is missing, File.ReadAllBytes throws and the scene build stops.
		fonts.CharacterMap = new TextAsset(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "charactermap.bytes")));
		return fonts;
	}

	private static AudioClip Sound(string name, float seconds)
	{
		// A mono clip at 22050 samples a second, so the length is seconds times 22050, truncated:
		// 0.1 seconds gives 2205 samples.
		return AudioClip.Create(name, (int)(seconds * 22050), 1, 22050, false, false);
	}

	/// <summary>
	/// A whole object with two halves, each with two quarters, so it dices in three cuts; every
	/// piece carries the whole object's type.
	/// </summary>
	private static SliceableObject Prefab(string name, int typeId, SliceableObjectClass objectClass)
	{
		SliceableObject[] halves = new SliceableObject[2];
		for (int i = 0; i < 2; i++)
		{
			float side = i == 0 ? -1 : 1;
			// The halves sit 20 units either side with radius 28 and eject outward. Each half
			// holds two quarters at ±10 with radius 0, which Piece turns into no collision sphere
			// and no chunks.
			halves[i] = Piece(name + " half", typeId, objectClass, 28, new Vector3(20 * side, 0, 0), side, new SliceableObject[]
			{
				Piece(name + " quarter", typeId, objectClass, 0, new Vector3(-10, 0, 0), -1, new SliceableObject[0]),
				Piece(name + " quarter", typeId, objectClass, 0, new Vector3(10, 0, 0), 1, new SliceableObject[0]),
			});
		}
		return Piece(name, typeId, objectClass, 45, Vector3.zero, -1, halves);
	}

	private static SliceableObject Piece(string name, int typeId, SliceableObjectClass objectClass, float radius, Vector3 offset, float ejectSide, SliceableObject[] chunks)
	{
		GameObject go = new GameObject(name);
		go.layer = Constants.CullingLayer;
		go.transform.position = offset;
		go.AddComponent<MeshRenderer>();
		SliceableObject piece = go.AddComponent<SliceableObject>();
		piece.TypeID = typeId;
		piece.Class = objectClass;
		piece.SliceEjectDirection = new Vector3(ejectSide, 0, 0);
		piece.ChunkPrefabs = chunks;
		// A radius of 0 gives an empty sphere array rather than a sphere of size zero; any other
		// radius gives exactly one sphere.
		piece.CollisionSpheres = radius > 0 ? new CollisionSphere[] { new CollisionSphere() } : new CollisionSphere[0];
		if (radius > 0)
			piece.CollisionSpheres[0].Radius = radius;
		return piece;
	}
}
