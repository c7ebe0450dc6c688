/*
 * Runs the game scene. Start fills a fixed pool of sliceable objects from the prefabs, subscribes
 * to sign-in, starts the music and adds the interface and swipe input. Each LateUpdate pumps the
 * interface tweens. Only while a mode runs unpaused does it also advance the active GameLogic, the
 * object physics, the combos and the game tweener. Events from pooled objects go to whichever
 * GameLogic is active when they fire, and that logic calls back into AwardPoints, Launch,
 * AnnounceScreenMessage and GameOver.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The "game" scene's central object: it owns the interface, the tweeners, the object pools and the
/// running game, and speaks to the leaderboard service for the whole program.
/// </summary>
public class Game : InterfaceBehaviour
{
	public delegate void CommitChangesDelegate(bool all);

	/// <summary>
	/// Raised by CommitModifiedInformation, and only while someone is signed in.
	/// </summary>
	public static event CommitChangesDelegate OnSubmitGameCenterInformation;

	/// <summary>
	/// The field is static, so one service object and its sign-in state outlive any Game instance.
	/// </summary>
	public static LeaderboardService openFeint = new LeaderboardService();

	public enum GameMode
	{
		Samurai,
		Harmony,
		Match,
		Chaos,
		Training,
		Sort,
		Hardcore
	}

	/// <summary>
	/// One finger's touch as the interface reads it: Position has y growing downward like the
	/// layout, PositionRaw keeps the engine's screen point.
	/// </summary>
	public class VSTouch
	{
		public TouchPhase Phase;
		public Vector2 PositionRaw;
		public Vector2 Position;
		public Vector2 MovementDelta;
		public Vector2 MovementTotal;

		public void Update(ref Touch touch)
		{
			Phase = touch.phase;
			PositionRaw = touch.position;
			// Flips y against the screen height: with Screen.height 768, an engine y of 700
			// becomes 68. The delta is negated for the same reason.
			Position = new Vector2(touch.position.x, Screen.height - touch.position.y);
			MovementDelta = new Vector2(touch.deltaPosition.x, -touch.deltaPosition.y);
			// MovementTotal restarts at each Began and sums the flipped deltas until the next
			// Began.
			if (Phase == TouchPhase.Began)
				MovementTotal = Vector2.zero;
			else
				MovementTotal += MovementDelta;
		}
	}

	/// <summary>
	/// Turns each moving touch into a cut through the veggie camera while a game runs; a touch from
	/// began to ended is one stroke.
	/// </summary>
	private class SwipeInput : InterfaceComponent
	{
		private Vector3 previous;

		private Vector3 ToWorld(VSTouch t)
		{
			// Uses the raw y-up point, because the camera works in engine screen space, not in the
			// flipped layout space.
			return Instance.VeggieCamera.ScreenToWorldPoint(t.PositionRaw);
		}

		internal override void OnTouchBegan(VSTouch t)
		{
			previous = ToWorld(t);
		}

		internal override void OnTouchMoved(VSTouch t)
		{
			Vector3 current = ToWorld(t);
			// Each pair of consecutive points is one segment tested for cuts. The previous point
			// updates even when the game is not playing, so the next segment starts from the
			// latest point.
			if (Instance.IsPlaying)
				SliceableObject.CheckSwipe(previous, current);
			previous = current;
		}

		internal override void OnTouchEnded(VSTouch t)
		{
			if (Instance.IsPlaying)
				Instance.ActiveLogic.EndStroke();
		}

		internal override void Dispose()
		{
		}
	}

	private static Game instance;

	public static Game Instance { get { return instance; } }

	/// <summary>
	/// The signed-in player's id, empty while nobody is signed in; saved data is kept under it.
	/// </summary>
	public static string GameCenterID { get { return openFeint.isUserLoggedIn() ? openFeint.playerId : string.Empty; } }

	public SpriteManager InterfaceSprites;
	public FontManager GameFonts;
	public FontManager InterfaceFonts;
	public FontManager smallInterfaceFonts;
	public Camera VeggieCamera;
	public GameSettings Settings;
	public SliceableObject[] ObjectPrefabs;
	public SequenceCombo[] Combos;
	public AudioClip Music;
	public AudioClip SoundButtonPressGeneric;
	public AudioClip SoundSwordsOpen;
	public AudioClip SoundSwordsClose;

	public VSInterface Interface;
	public SpriteTweener GameTweener;
	public GameMode CurrentMode;
	public GameLogic ActiveLogic;
	public int Score;

	/// <summary>
	/// Holds one slot for each GameMode value. GetLogicFromMode fills the slots lazily, so each
	/// mode's GameLogic is built once and then reused.
	/// </summary>
	private GameLogic[] logics = new GameLogic[System.Enum.GetValues(typeof(GameMode)).Length];
	private SliceableObject[] pool;
	/// <summary>
	/// A scratch buffer as large as the pool, which Launch and PickVeggie refill on each call and
	/// pick from.
	/// </summary>
	private SliceableObject[] candidates;
	private StringInfo announcement;
	private SpriteTweenReference announcementTween = new SpriteTweenReference();
	private bool isPaused;

	public SpriteTweener InterfaceTweener { get { return Animate; } }

	public bool IsPlaying { get { return ActiveLogic != null && ActiveLogic.IsRunning && !isPaused; } }

	static Game()
	{
		// Registered in the static constructor, so the billing flag is hooked once, before any
		// instance exists.
		IABAndroidManager.billingSupportedEvent += delegate { Constants.BillingSupported = true; };
	}

	private static void OnSignedIn(string playerId)
	{
		// Reloads saved data under the newly signed-in ID, because keys such as the high score's
		// carry GameCenterID in front.
		PersistantStats.LoadPlayerData();
		Achievement.LoadPlayerData();
		if (PersistantStats.IsFirstRun && PersistantStats.HasLegacyData)
		{
			PersistantStats.LoadLegacyData();
			Achievement.SendLegacyDataToGameCenter();
			CommitModifiedInformation(true);
		}
	}

	private void Start()
	{
		instance = this;
		// Removing the handler before adding it keeps a single subscription on the static service
		// when Start runs again.
		openFeint.userLoggedInEvent -= OnSignedIn;
		openFeint.userLoggedInEvent += OnSignedIn;
		PersistantStats.LoadPlayerData();
		Achievement.LoadPlayerData();
		GameTweener = new SpriteTweener(100);

		// The pool size is the sum of each prefab's InstanceCount; for example, three prefabs with
		// 4 each give 12 pooled objects.
		int count = 0;
		for (int i = 0; i < ObjectPrefabs.Length; i++)
			count += ObjectPrefabs[i].InstanceCount;
		pool = new SliceableObject[count];
		candidates = new SliceableObject[count];
		count = 0;
		for (int i = 0; i < ObjectPrefabs.Length; i++)
		{
			for (int j = 0; j < ObjectPrefabs[i].InstanceCount; j++)
			{
				SliceableObject obj = (Instantiate(ObjectPrefabs[i].gameObject) as GameObject).GetComponent(typeof(SliceableObject)) as SliceableObject;
				obj.Initialize();
				// Each handler reads ActiveLogic at the moment the event fires, so it reaches the
				// current mode.
				obj.OnSliced += delegate(SliceableObject o) { ActiveLogic.OnSliced(o); };
				obj.OnSlicedAndChildren += delegate(SliceableObject o, SliceableObject origin) { ActiveLogic.OnSlicedAndChildren(o, origin); };
				obj.OnDiced += delegate(SliceableObject o, int slices) { ActiveLogic.OnDiced(o, slices); };
				// Only this handler checks for a missing logic; StartNewGame calls Reset, which
				// retires every object, before ActiveLogic is first set.
				obj.OnFullyRetired += delegate(SliceableObject o) { if (ActiveLogic != null) ActiveLogic.OnFullyRetired(o); };
				pool[count++] = obj;
			}
		}

		IABAndroid.init(string.Empty);
		Audio2D.PlayMusic(Music, 1f, 1f);

		announcement = InterfaceFonts.CreateString(string.Empty, 1, TextAnchor.MiddleCenter);
		announcement.Position = new Vector2(512f, 300f);
		announcement.Visible = false;

		Interface = new VSInterface();
		Components.AddComponent(Interface);
		Components.AddComponent(new SwipeInput());
		Debug.Log("Game: main menu");
	}

	private void LateUpdate()
	{
		// Interface tweens and notifications run every frame. Logic, physics, combos and the game
		// tweener run only while IsPlaying, so a pause freezes them, including the announcements.
		float dt = Time.deltaTime;
		Animate.Pump(dt);
		Interface.HandlePendingNotifications();

		if (IsPlaying)
		{
			ActiveLogic.Update(dt);
			SliceableObject.UpdatePhysics(pool, dt, Settings.Gravity);
			for (int i = 0; i < Combos.Length; i++)
				Combos[i].Update(dt);
			GameTweener.Pump(dt);
			if (ActiveLogic.EnableTimer)
				Interface.UpdateTime(ActiveLogic.TimeLeft);
		}

		if (Input.GetKeyDown(KeyCode.Escape))
			Interface.HandleBack();
	}

	private void OnGUI()
	{
		Interface.OnGUI();
	}

	private void OnApplicationPause(bool paused)
	{
		// Only going into the background is passed on; a return to the foreground does nothing
		// here.
		if (paused)
			Interface.OnGamePaused();
	}

	public GameLogic GetLogicFromMode(GameMode mode)
	{
		if (logics[(int)mode] == null)
			logics[(int)mode] = new GameLogic(mode);
		return logics[(int)mode];
	}

	public void StartNewGame(GameMode mode)
	{
		// Reset runs first, so the pool is empty and the score is zero before the new logic's
		// Begin can announce anything.
		Reset();
		CurrentMode = mode;
		ActiveLogic = GetLogicFromMode(mode);
		ActiveLogic.Begin();
		isPaused = false;
		Interface.UpdateScore(Score);
		Interface.UpdateDiceCount(0);
		// Reads the stored best for this mode under the current player ID.
		Interface.UpdateBestScore(ActiveLogic.HighScore);
		if (ActiveLogic.ShowLives)
			Interface.UpdateLifeIndicators(ActiveLogic.LivesRemaining);
		Debug.Log("Game: new " + mode + " game");
	}

	public void PauseGame()
	{
		isPaused = true;
		for (int i = 0; i < pool.Length; i++)
			pool[i].OnGamePaused();
		Debug.Log("Game: paused");
	}

	public void ResumeGame()
	{
		isPaused = false;
		for (int i = 0; i < pool.Length; i++)
			pool[i].OnGameResumed();
		Debug.Log("Game: resumed");
	}

	/// <summary>
	/// Retires every object and clears the score, the chains and the combos.
	/// </summary>
	public void Reset()
	{
		RetireAll();
		Score = 0;
		for (int i = 0; i < Combos.Length; i++)
			Combos[i].Reset();
	}

	private void RetireAll()
	{
		for (int i = 0; i < pool.Length; i++)
		{
			pool[i].ForceRetire();
			pool[i].OnGameEnded();
		}
	}

	/// <summary>
	/// Ends play when the lives or the time run out: the mode keeps its records and the game-over
	/// screen commits and shows them.
	/// </summary>
	public void GameOver()
	{
		// End runs first, so the logic has stopped before RetireAll runs; its handlers then return
		// early, and retiring uncut objects costs no life.
		ActiveLogic.End();
		RetireAll();
		Debug.Log("Game: game over, score " + Score);
		Interface.ShowGameOverMenu();
	}

	public void AwardPoints(int points)
	{
		// Each score change goes to the interface and then to the logic, which checks the
		// score-based achievements.
		Score += points;
		Interface.UpdateScore(Score);
		Interface.BounceScoreText();
		ActiveLogic.OnScoreChanged(Score);
	}

	public void AnnounceScreenMessage(string text, Color color, TweenFinishedEventDelegate onFinished)
	{
		announcement.Text = text;
		announcement.Color = color;
		announcement.Visible = true;
		Debug.Log("Game: announced \"" + text + "\"");
		// Stopping the previous tween through the shared reference lets a new message replace one
		// that is still showing.
		announcementTween.Stop();
		GameTweener.Scale(announcement, 1.25f, 1f, 1.5f, Easing.Mode.EaseOutQuad, delegate
		{
			announcement.Text = string.Empty;
			announcement.Visible = false;
			if (onFinished != null)
				onFinished();
		}, announcementTween);
	}

	/// <summary>
	/// Launches a free pooled object of the class from below the screen; false when none is free.
	/// </summary>
	internal bool Launch(SliceableObjectClass objectClass)
	{
		// Gathers every inactive pooled object of the class into candidates and picks one of them;
		// the integer Random.Range excludes its upper bound, so the index runs from 0 to count-1.
		int count = 0;
		for (int i = 0; i < pool.Length; i++)
		{
			if (!pool[i].IsActive && pool[i].Class == objectClass)
				candidates[count++] = pool[i];
		}
		if (count == 0)
			return false;

		SliceableObject obj = candidates[Random.Range(0, count)];
		// With the default settings, x falls between -300 and 300 at y -450, below the -400 retire
		// line. The upward speed is 650 to 800 and the side speed up to 100 either way. Spin is
		// drawn on each axis from the object's own limits.
		Vector3 position = new Vector3(Random.Range(-Settings.SpawnRangeX, Settings.SpawnRangeX), Settings.LaunchPositionY, 0);
		Vector3 velocity = new Vector3(Random.Range(-Settings.MaxSideSpeed, Settings.MaxSideSpeed), Random.Range(Settings.MinLaunchSpeed, Settings.MaxLaunchSpeed), 0);
		Vector3 spin = new Vector3(Random.Range(obj.MinAngularVelocity.x, obj.MaxAngularVelocity.x), Random.Range(obj.MinAngularVelocity.y, obj.MaxAngularVelocity.y), Random.Range(obj.MinAngularVelocity.z, obj.MaxAngularVelocity.z));
		obj.Spawn(position, Quaternion.identity, velocity, spin);
		return true;
	}

	/// <summary>
	/// A veggie prefab picked at random, for the mode that names one type.
	/// </summary>
	internal SliceableObject PickVeggie()
	{
		// Collects Normal prefabs rather than pooled objects; Sort takes the TypeID of the one
		// picked as the type to let pass.
		int count = 0;
		for (int i = 0; i < ObjectPrefabs.Length; i++)
		{
			if (ObjectPrefabs[i].Class == SliceableObjectClass.Normal)
				candidates[count++] = ObjectPrefabs[i];
		}
		return candidates[Random.Range(0, count)];
	}

	#region Leaderboard service
	public static void Init()
	{
		if (!openFeint.isUserLoggedIn())
			openFeint.login();
	}

	public static void UnlockAchievement(int id)
	{
		// While nobody is signed in, unlocks and scores are skipped; the dashboard calls below are
		// made either way.
		if (openFeint.isUserLoggedIn())
			openFeint.unlockAchievement(id);
	}

	public static void ReportScore(int score, string leaderboardId)
	{
		if (openFeint.isUserLoggedIn())
			openFeint.submitScore(leaderboardId, score);
	}

	public static void ViewDashboard()
	{
		openFeint.launchDashboard();
	}

	public static void LaunchAchievements()
	{
		openFeint.launchAchievements();
	}

	public static void LaunchDashboardWithLeaderboardID(string leaderboardId)
	{
		openFeint.launchLeaderboard(leaderboardId);
	}

	/// <summary>
	/// Saves the player's stats and achievements, then submits them when somebody is signed in;
	/// all resends everything rather than only what changed.
	/// </summary>
	public static void CommitModifiedInformation(bool all)
	{
		// The local saves and the PlayerPrefs flush happen whether or not anyone is signed in;
		// only the submit event needs a sign-in and a subscriber.
		PersistantStats.SavePlayerData();
		Achievement.SavePlayerData();
		PlayerPrefs.Save();
		if (openFeint.isUserLoggedIn() && OnSubmitGameCenterInformation != null)
			OnSubmitGameCenterInformation(all);
	}

	public static IEnumerator NotConnected()
	{
		// A coroutine that pushes the notification on its first step and then ends.
		Instance.Interface.PushNotification(InterfaceLine.Deliminator.Notification, "No Connection\nCheck your network");
		yield break;
	}
	#endregion
}
