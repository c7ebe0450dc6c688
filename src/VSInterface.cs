/*
 * Builds and runs the game's sprite interface: main menu, mode-select racks, in-game HUD, pause
 * and game-over screens, notification banners and the help overlay. The constructor creates every
 * sprite and digit glyph once and ends in the main menu. After that, screens come and go by
 * toggling visibility and tweening positions. A private MenuState field decides what each button
 * and the back key do. Each transition method chains tweens whose finish delegates start the next
 * screen. Most animations share one tween reference, and touch input waits while it runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public sealed class VSInterface : InterfaceCollection
{
	/// <summary>
	/// Used as the delay on the slide-out tween in HandlePendingNotifications and
	/// HideMidscreenNotification, so a banner stays put for three seconds before it leaves.
	/// </summary>
	private const float C_NOTIFICATION_SHOW_DURATION = 3.0f;
	/// <summary>
	/// Heart slot i (counted from the right) sits at x = 980 - (i + 1) * 80, so three lives land at
	/// x 900, 820 and 740. Each heart slides between y 818 and y 668.
	/// </summary>
	private const int C_LIFE_POSITION_RIGHT = 980;
	private const int C_LIFE_SPACING = 80;
	private const int C_LIFE_POSITION_TOP_OFF = 818;
	private const int C_LIFE_POSITION_TOP = 668;
	/// <summary>
	/// Delay before the sword rack drops away in HideSwordRack. The overlay, title, HUD and score
	/// panel hide tweens take the same delay, so they all leave together once the blades have
	/// closed.
	/// </summary>
	private const float C_SWORD_CLOSE_DELAY = 0.22f;
	/// <summary>
	/// Purchase success and refund callbacks compare against this id and ignore events for any
	/// other product.
	/// </summary>
	private const string C_REMOVE_ADS_PRODUCT_ID = "com.dravotia.veggiesamurai.removeads";

	/// <summary>
	/// Score panel spot during play. The _OFF variant keeps x and moves it to y -75, where the
	/// panel is parked while hidden.
	/// </summary>
	private static Vector2 C_SCORE_PANEL_CORNER_POSITION = new Vector2(140.0f, 85.0f);
	private static Vector2 C_SCORE_PANEL_CORNER_POSITION_OFF = new Vector2(C_SCORE_PANEL_CORNER_POSITION.x, -75.0f);

	/// <summary>
	/// The pause button slides in horizontally from x -50 to x 25 and back out the same way.
	/// </summary>
	private static Vector2 C_PAUSE_BUTTON_POSITION = new Vector2(25.0f, 663.0f);
	private static Vector2 C_PAUSE_BUTTON_POSITION_OFF = new Vector2(-50.0f, C_PAUSE_BUTTON_POSITION.y);

	private static Vector2 C_MOREGAMES_BUTTON_POSITION = new Vector2(25.0f, 565.0f);
	private static Vector2 C_MOREGAMES_BUTTON_POSITION_OFF = new Vector2(-125.0f, C_MOREGAMES_BUTTON_POSITION.y);

	/// <summary>
	/// Anchor of the countdown. UpdateTime puts the colon at this point plus (31.3, -49.1), that is
	/// (801.3, 658.9), and places the digits relative to the colon.
	/// </summary>
	private static Vector2 C_TIMER_POSITION = new Vector2(770.0f, 708.0f);

	/// <summary>
	/// Game-over stats text slides in from x 1024 to x 650 and back out along the same row.
	/// </summary>
	private static Vector2 C_GAMEOVER_STATS = new Vector2(650.0f, 220.0f);
	private static Vector2 C_GAMEOVER_STATS_OFF = new Vector2(1024.0f, C_GAMEOVER_STATS.y);

	/// <summary>
	/// Queued banners rest at y 733 and mid-screen or permanent banners at y 349. Both enter from,
	/// and leave to, the shared off position at y 822.
	/// </summary>
	private static Vector2 C_NOTIFICATION_CONTAINER = new Vector2(512.0f, 733.0f);
	private static Vector2 C_PNOTIFICATION_CONTAINER = new Vector2(512.0f, 349.0f);
	private static Vector2 C_NOTIFICATION_CONTAINER_OFF = new Vector2(C_NOTIFICATION_CONTAINER.x, 822.0f);

	/// <summary>
	/// Banner rest points: y 150 on the main menu, y -74 while parked, and y 100 as the start point
	/// of the tween in ModeSelectToMainMenu.
	/// </summary>
	private static Vector2 C_BANNER_MAINMENU_OFF = new Vector2(512.0f, -74.0f);
	private static Vector2 C_BANNER_MAINMENU = new Vector2(512.0f, 150.0f);
	private static Vector2 C_BANNER_GAMESELECT = new Vector2(512.0f, 100.0f);

	/// <summary>
	/// The share panel slides from x -244 to x 100 on the game-over screen and back out when that
	/// screen closes.
	/// </summary>
	private static Vector2 C_SHARE_BUTTON_POSITION_OFF = new Vector2(-244.0f, 210.0f);
	private static Vector2 C_SHARE_BUTTON_POSITION = new Vector2(100.0f, 210.0f);

	/// <summary>
	/// Public static switch. While it is true, all three touch overrides drop every touch before
	/// any other check.
	/// </summary>
	public static bool BlockInput = false;
	
	/// <summary>
	/// Registered with AddComponent in the constructor. buttonRackContainer holds the mode list,
	/// infoPanelContainer holds the description, play and leaderboard buttons, and
	/// shareButtonContainer holds the share button.
	/// </summary>
	private InterfaceContainer buttonRackContainer = new InterfaceContainer();
	private InterfaceContainer infoPanelContainer = new InterfaceContainer();
	private InterfaceContainer shareButtonContainer = new InterfaceContainer();

	/// <summary>
	/// Exposes the shared tween reference that most of this class's animations run on.
	/// </summary>
	public SpriteTweenReference Tween { get { return tween; } }
	// every time I want to show the game mode panel, I'll check fullscreenAdLoaded
	// I'll also try to restart the ad if it fails to load.
	public bool fullscreenAdLoaded = !Constants.displayAds;

	// we store ids rather than real reference so they are invalidated upon each new scene load
	private Hashtable buttonLookup = new Hashtable();
	/// <summary>
	/// Atlas rectangles for the katana button captions. The main menu uses 0 and 1, the pause
	/// screen uses 2 and 3, and the game-over screen uses 6 and 3.
	/// </summary>
	private static Rect[] textRectangles = new Rect[7]
	{
		new Rect(521, 181, 131, 20),
		new Rect(521, 203, 182, 23),
		new Rect(521, 229, 126, 20),
		new Rect(521, 253, 141, 20),
		new Rect(521, 277, 111, 20),
		new Rect(521, 301, 120, 20),
		new Rect(523, 325, 82, 20),
	};

	/// <summary>
	/// Set true when ShowModeSelect shows a full-screen ad. delayedTransition_routine polls it
	/// every frame, and the ad's dismissed event clears it, letting the mode select appear.
	/// </summary>
	public static bool waitingToDismissAd = false;
	
	/// <summary>
	/// Creates every interface element up front from the Game singleton's sprite and font managers,
	/// so Game.Instance must exist before this runs. It ends by showing the main menu, subscribing
	/// to ad events when ads are on, and always subscribing to purchase events.
	/// </summary>
	public VSInterface()
	{
		pendingNotifications = new Queue();
		notificationTween = new SpriteTweenReference();
		
		// An aspect ratio within 0.05 of 4:3 (1024x768 gives 1.3333) keeps buttons unscaled. Any
		// other ratio, such as 800x480 at 1.667, stretches buttons 1.25 times vertically.
		// Constants.buttonScaleY feeds most later sizes and spacings, so it must be set before any
		// button is built.
		if(Mathf.Abs(((float)Screen.width / (float)Screen.height) - 1.3333334f) < 0.05)
		{
			Constants.buttonScaleX = 1.0f; Constants.buttonScaleY = 1.0f;
		}
		else
		{
			Constants.buttonScaleX = 1.0f; Constants.buttonScaleY = 1.25f;
		}
		

		// Cached once here. Every later sprite, string and tween in this class goes through these
		// references.
		tweener = Game.Instance.InterfaceTweener;
		sprites = Game.Instance.InterfaceSprites;
		fontGame = Game.Instance.GameFonts;
		fontInterface = Game.Instance.InterfaceFonts;
		smallFontInterface = Game.Instance.smallInterfaceFonts;

		AddComponent(buttonRackContainer);
		AddComponent(infoPanelContainer);
		AddComponent(shareButtonContainer);
		
		tween = new SpriteTweenReference();

		#region Game HUD Init
		// top sprite holds two frames
		// - green hearts and grey hearts
		lifeIndicatorAnim = sprites.CreateAnimation(new Rect(148, 427, 184, 84), 2, 1, 0, 2, new Vector2(46, 42));

		// fill up the array with the 8 grey hearts and simply update the proper uvs while life indicators are updated.
		lifeIndicators = new SpriteData[8];
		// Eight heart slots exist, but only the last LifeCount of them are used. baseIndex in
		// ShowGameHud and UpdateLifeIndicators aligns them from the end of the array.
		for(int i = 0; i < lifeIndicators.Length; ++i)
		{
			// Takes the first 92-pixel half of the two-frame heart strip. UpdateLifeIndicators
			// later swaps the UVs to pick a frame.
			lifeIndicators[i] = sprites.GetSprite(new Rect(148, 427, 92, 84));
			lifeIndicators[i].Scale = new Vector2(lifeIndicators[i].Scale.x * Constants.buttonScaleX, lifeIndicators[i].Scale.y * Constants.buttonScaleY);
			lifeIndicators[i].Visible = false;
		}
		
		
		// create the two associated characters and position them off screen, set them to render 
		// on camera 2
		colon = fontGame.CreateCharacter(1, '"');
		// The colon stays parked off screen until UpdateTime positions it.
		colon.Position = Constants.offscreenPos;
		
		// Indexed [place][digit]: place 0 is the last seconds digit, 1 the tens of seconds and 2
		// the minute. Each place holds glyphs 0 to 9, created from c.ToString()[0]. A digit is
		// shown by moving its glyph into place and giving it its parent's layer back; every other
		// glyph stays on the culling layer.
		timerCharacters = new SpriteData[3][];
		for(int i = 0; i < timerCharacters.Length; ++i)
		{
			timerCharacters[i] = new SpriteData[10];
			for(int c = 0; c < timerCharacters[i].Length; ++c)
			{
				timerCharacters[i][c] = fontGame.CreateCharacter(1, c.ToString()[0]);
				timerCharacters[i][c].Position = Constants.offscreenPos;
				timerCharacters[i][c].gObject.layer = Constants.CullingLayer;

				// Only glyph 1 gets a horizontal origin of -15; every other digit uses a zero
				// origin, which shifts the 1 within its slot relative to the rest.
				if(c != 1) {
					timerCharacters[i][c].Origin = Vector2.zero;
				} else {
					timerCharacters[i][c].Origin = Vector2.right * -15.0f;
				}
			}
		}
		
		// hint/title is placed right in the middle of the screen
		titleString = fontInterface.CreateString(string.Empty, 1, TextAnchor.MiddleCenter);
		// Text set later by ShowTitleString ("Paused", "Game Over"). It stays hidden until then.
		titleString.SpaceSize = 35.0f;
		titleString.Visible = false;
	
		// declare game over specific text object
		gameOverStatsString = fontInterface.CreateString(string.Empty, 0, TextAnchor.UpperLeft);
		gameOverStatsString.SetScale(0.85f);
		gameOverStatsString.Visible = false;
		
		#region Buttons
		// The pause button gets 1.5 times its size on both axes, on top of the vertical
		// buttonScaleY stretch.
		buttonPause = new InterfaceButton(sprites.GetSprite(new Rect(291, 343, 70, 65)), null, null);
		buttonPause.Scale = new Vector2(buttonPause.Scale.x, buttonPause.Scale.y * Constants.buttonScaleY) * 1.5f;
		buttonPause.OnReleasedInside += pauseButton_OnReleasedInside;
		buttonPause.Visible = false;
		AddComponent(buttonPause);
		#endregion

		// A single atlas texel stretched to 1024x768 covers the whole virtual screen. ShowOverlay
		// and HideOverlay fade its color between transparent and opaque white.
		gameOverlay = sprites.GetSprite(new Rect(392, 358, 1, 1));
		gameOverlay.Scale = new Vector2(1024, 768.0f);
		gameOverlay.Visible = false;
		
		// Both racks read buttonScaleY and the cached fonts and sprites, so these calls must come
		// after the caching and the aspect check above.
		CreateGameModeRack();
		CreateInformationRack();
		#endregion

		// Hidden at start. ShowConditionalControls slides it in only after image maps have been
		// downloaded.
		buttonMoreGames = new InterfaceButton(sprites.GetSprite(new Rect(514, 520, 125, 117)), null, null);
		buttonMoreGames.Scale = new Vector2(buttonMoreGames.Scale.x, buttonMoreGames.Scale.y * Constants.buttonScaleY);
		buttonMoreGames.OnReleasedInside += buttonMoreGames_OnReleasedInside;
        buttonMoreGames.Visible = false;
        AddComponent(buttonMoreGames);

		// The origin at (386, 74), half of the 773x148 rectangle, makes banner positions refer to
		// its center.
		bannerSprite = sprites.GetSprite(new Rect(0, 0, 773, 148));
		bannerSprite.Origin = new Vector2(386, 74);
		bannerSprite.Visible = false;

		// The background is squeezed to 70% width. Its origin near the center makes
		// scorePanel.Position the panel's middle.
		scoreBackground = sprites.GetSprite(new Rect(779, 1, 191, 103));
		scoreBackground.Origin = new Vector2(95, 52);
		scoreBackground.Scale = new Vector2(0.7f, 1.0f);
		
		// Best string
		bestScoreString = fontInterface.CreateString("Best -                        ", 0, TextAnchor.MiddleLeft);
		// The label holds only the word and padding. The best score digits are separate glyphs in
		// bestCharacters.
		bestScoreString.SetScale(0.6f);
		bestScoreString.Color = Color.black;
		bestScoreString.Position = new Vector2(5,1);

		// Six places of glyphs 0 to 9 cover best scores up to 999999. They are black, scaled 0.6
		// and drawn at order 350 so they read on the panel.
		bestCharacters = new SpriteData[6][];
		for(int i = 0; i < bestCharacters.Length; ++i)
		{
			bestCharacters[i] = new SpriteData[10];
			for(int c = 0; c < bestCharacters[i].Length; ++c)
			{
				bestCharacters[i][c] = fontInterface.CreateCharacter(0, c.ToString()[0]);
				bestCharacters[i][c].Position = Constants.offscreenPos;
				bestCharacters[i][c].gObject.layer = Constants.CullingLayer;
				bestCharacters[i][c].Color = Color.black;
				bestCharacters[i][c].Scale = Vector2.one * 0.6f;
				bestCharacters[i][c].Order = 350;
				bestCharacters[i][c].gObject.name = "bestChar" + c;

				if(c != 1) {
					bestCharacters[i][c].Origin = Vector2.zero;
				} else {
					bestCharacters[i][c].Origin = Vector2.right * -4.5f;
				}
			}
		}

		// Chain number string
		chainCountString = fontInterface.CreateString(string.Empty, 0, TextAnchor.MiddleLeft);
		chainCountString.SetScale(0.6f);
		chainCountString.Color = Color.white;
		chainCountString.Position = new Vector2(5, 45);
		
		// A separate tween reference for the score bounce, so a running bounce does not hold up
		// input, which only checks the shared tween.
		scoreBounceTween = new SpriteTweenReference();
		// Converting a method group to a delegate allocates a new delegate each time. Storing it
		// once lets BounceScoreText pass the same instance on every call.
		scoreBounceDelegate = ScoreBounceRoutine;
		
		// Six places of glyphs 0 to 9 cover scores up to 999999. PreOptimizedScoreText indexes
		// scoreCharacters[place][digit].
		scoreCharacters = new SpriteData[6][];
		for(int i = 0; i < scoreCharacters.Length; ++i)
		{
			scoreCharacters[i] = new SpriteData[10];
			for(int c = 0; c < scoreCharacters[i].Length; ++c)
			{
				scoreCharacters[i][c] = fontInterface.CreateCharacter(1, c.ToString()[0]);
				scoreCharacters[i][c].Position = Constants.offscreenPos;
				scoreCharacters[i][c].gObject.layer = Constants.CullingLayer;
				scoreCharacters[i][c].Scale = Vector2.one * 0.65f;
				
				if(c != 1) {
					scoreCharacters[i][c].Origin = Vector2.zero;
				} else {
					scoreCharacters[i][c].Origin = Vector2.right * -15.0f;
				}
			}
		}
		
		// Three places cover chain counts up to 999. Dice and combo counts share these glyphs.
		chainCharacters = new SpriteData[3][];
		for(int i = 0; i < chainCharacters.Length; ++i)
		{
			chainCharacters[i] = new SpriteData[10];
			for(int c = 0; c < chainCharacters[i].Length; ++c)
			{
				chainCharacters[i][c] = fontInterface.CreateCharacter(0, c.ToString()[0]);
				chainCharacters[i][c].Position = Constants.offscreenPos;
				chainCharacters[i][c].gObject.layer = Constants.CullingLayer;
				chainCharacters[i][c].Scale = Vector2.one * 0.6f;
				
				if(c != 1) {
					chainCharacters[i][c].Origin = Vector2.zero;
				} else {
					chainCharacters[i][c].Origin = Vector2.right * -4.5f;
				}
			}
		}

		// The panel holds only the background and the two labels, not the digit glyphs. Every move
		// of the panel must be repeated on the glyphs by hand, as in ShowGameHud, ShowGameOverMenu
		// and GameOverToNewGame.
		scorePanel = new SpriteContainer();
		scorePanel.Add(scoreBackground);
		scorePanel.Add(bestScoreString);
		scorePanel.Add(chainCountString);
		scorePanel.Position = C_SCORE_PANEL_CORNER_POSITION_OFF;
		scorePanel.Visible = false;
		
		// This button is reachable only through shareButtonContainer. Releasing it starts the
		// login-then-post flow.
		InterfaceButton facebookButton = new InterfaceButton(sprites.GetSprite(new Rect(347, 788, 85, 82)), null, null);
		facebookButton.Position = new Vector2(85, 30);
		facebookButton.Scale = new Vector2(facebookButton.Scale.x, facebookButton.Scale.y * Constants.buttonScaleY);
		facebookButton.OnReleasedInside += () => { LoginAndPostScoreUpdateToFacebook(); };
		shareButtonContainer.AddComponent(sprites.GetSprite(new Rect(265, 757, 244, 30)));
		shareButtonContainer.AddComponent(facebookButton);
		shareButtonContainer.Visible = false;
		
		// The left rack pieces reuse the right-hand atlas rectangles flipped horizontally, giving
		// a mirrored frame from one set of art.
		SpriteData rackLeftTop = sprites.GetSprite(new Rect(804, 427, 217, 75));
		rackLeftTop.Effects = SpriteEffects.FlipHorizontal;
		rackLeftTop.Position = new Vector2(0, 308);
		
		SpriteData rackLeftBar = sprites.GetSprite(new Rect(962, 119, 17, 308));
		rackLeftBar.Effects = SpriteEffects.FlipHorizontal;
		rackLeftBar.Position = new Vector2(42, 0);
		
		SpriteData rackRightTop = sprites.GetSprite(new Rect(804, 427, 217, 75));
		rackRightTop.Position = new Vector2(217, 308);

		SpriteData rackRightBar = sprites.GetSprite(new Rect(962, 119, 17, 308));
		rackRightBar.Position = new Vector2(375, 0);
		
		// Each katana button is registered with AddComponent and also added to swordRack, whose
		// tweens carry it. (355, 0) and (355, 120) are its spots inside the rack.
		buttonTop = new VSKatanaButton(sprites, tweener);
		buttonTop.Position = new Vector2(355, 0);
		buttonTop.OnReleasedInside += buttonTop_OnReleasedInside;
		AddComponent(buttonTop);
		
		buttonBottom = new VSKatanaButton(sprites, tweener);
		buttonBottom.Position = new Vector2(355, 120);
		buttonBottom.OnReleasedInside += buttonBottom_OnReleasedInside;
		AddComponent(buttonBottom);
		
		SpriteData chainLeft = sprites.GetSprite(new Rect(362, 362, 17, 31));
		chainLeft.Position = new Vector2(40, 5);
		
		SpriteData chainRight = sprites.GetSprite(new Rect(362, 362, 17, 31));
		chainRight.Position = new Vector2(40, 125);

		// back button
		buttonBack = new InterfaceButton(sprites.GetSprite(new Rect(160, 350, 63, 74)), null, null);
		// The origin at (31.5, 37), half of the 63x74 sprite, centers the button on its position.
		buttonBack.Origin = new Vector2(31.5f, 37);
		buttonBack.Position = new Vector2(50, 311);
		buttonBack.Scale = new Vector2(buttonBack.Scale.x, buttonBack.Scale.y * Constants.buttonScaleY);
		buttonBack.OnReleasedInside += buttonBack_OnReleasedInside;
		AddComponent(buttonBack);		
        
		// help button
		buttonHelp = new InterfaceButton(sprites.GetSprite(new Rect(447, 350, 63, 74)), null, null);
		buttonHelp.Origin = new Vector2(31.5f, 37);
		buttonHelp.Position = new Vector2(50, 227);
		buttonHelp.Scale = new Vector2(buttonHelp.Scale.x, buttonHelp.Scale.y * Constants.buttonScaleY);
		buttonHelp.OnReleasedInside += buttonHelp_OnReleasedInside;
        AddComponent(buttonHelp);
        
		// button music
		buttonMusic = new InterfaceButtonScaleToggle(sprites.GetSprite(new Rect(5, 433, 68, 75)), sprites.CreateAnimation(new Rect(5, 433, 136, 75), 2, 1, 0, 2, new Vector2(34, 0)), null, 0.0f);
		// The two-frame animation holds the on and off looks. IsToggled starts from the stored
		// user setting, so the button matches it when the menu first opens.
		buttonMusic.Origin = new Vector2(34, 0);
		buttonMusic.Position = new Vector2(385, 275);
		buttonMusic.Scale = new Vector2(buttonMusic.Scale.x, buttonMusic.Scale.y * Constants.buttonScaleY);
		buttonMusic.IsToggled = UserSettings.EnableMusic;
		buttonMusic.OnToggled += buttonMusic_OnToggled;
		AddComponent(buttonMusic);
		
		// button sound
		buttonSound = new InterfaceButtonScaleToggle(sprites.GetSprite(new Rect(5, 351, 68, 75)), sprites.CreateAnimation(new Rect(5, 351, 136, 75), 2, 1, 0, 2, new Vector2(34, 0)), null, 0.0f);
		buttonSound.Origin = new Vector2(34, 0);
		buttonSound.Position = new Vector2(385, 190);
		buttonSound.Scale = new Vector2(buttonSound.Scale.x, buttonSound.Scale.y * Constants.buttonScaleY);
		buttonSound.IsToggled = UserSettings.EnableSound;
		buttonSound.OnToggled += buttonSound_OnToggled;
		AddComponent(buttonSound);
		
		// remove ads button
		removeAdsButton = new InterfaceButton( sprites.GetSprite( new Rect(260.0f, 897.0f, 248.0f, 115.0f) ), null, null );
		// The scale is set to 0.85 first, then its y is multiplied by buttonScaleY. The button is
		// visible and added to swordRack only if ads were on at construction time.
		removeAdsButton.Position = new Vector2(110, 176);
		removeAdsButton.Scale = new Vector2(0.85f, 0.85f);
		removeAdsButton.Scale = new Vector2(removeAdsButton.Scale.x, removeAdsButton.Scale.y * Constants.buttonScaleY);
		removeAdsButton.OnReleasedInside += () => { removeAdsPurchase(); };
		removeAdsButton.Visible = Constants.displayAds;
		AddComponent(removeAdsButton); 
				
		// Everything on the main, pause and game-over menus moves as one container. ShowSwordRack
		// and HideSwordRack slide it vertically.
		swordRack = new SpriteContainer();
		swordRack.Add(rackLeftTop);
		swordRack.Add(rackLeftBar);
		swordRack.Add(chainLeft);
		swordRack.Add(chainRight);
		swordRack.Add(rackRightTop);
		swordRack.Add(rackRightBar);
		swordRack.Add(buttonTop);
		swordRack.Add(buttonBottom);
		swordRack.Add(buttonBack);
		swordRack.Add(buttonMusic);
		swordRack.Add(buttonSound);
        swordRack.Add(buttonHelp);
		if(Constants.displayAds) {
			swordRack.Add(removeAdsButton);
		}
		swordRack.Visible = false;
		
		// Rotating by -1.57 radians (about -90 degrees) lays the tall 95x497 strip horizontally
		// behind the text.
		notificationBackground = sprites.GetSprite(new Rect(929, 527, 95, 497));
		notificationBackground.OriginCenter();
		notificationBackground.Rotate(-1.57f);
		
		notificationIcon = sprites.GetSprite(new Rect(650, 513, 70, 70));
		notificationIcon.Position = new Vector2(-225, -40);
		
		// Three 70-pixel frames. Notification.Icon selects frame 0, 1 or 2, so valid icon values
		// are 0 to 2.
		notificationFrames = sprites.CreateAnimation(new Rect(650, 513, 210, 70), 3, 1, 0, 3, new Vector2(0, 0));
		
		notificationString = fontInterface.CreateString(string.Empty, 0, TextAnchor.UpperLeft);
		notificationString.Position = new Vector2(-140, -6);
		notificationString.Color = Color.black;
		notificationString.SetScale(0.65f);
		notificationString.Spacing = new Vector2(0.0f, 0.0f);
		notificationString.SpaceSize = 6.0f;
		notificationString.MaxLineWidth = 300;
		
		notificationPanel = new SpriteContainer();
		notificationPanel.Add(notificationBackground);
		notificationPanel.Add(notificationString);
		notificationPanel.Add(notificationIcon);
		notificationPanel.Visible = false;



		// A second banner for mid-screen and permanent messages. Orders of 350 and above and the
		// font manager's layer draw it over the game. A second background rotated the opposite way
		// sits 20 units below the first.
		pNotificationBackground = sprites.GetSprite(new Rect(929, 527, 95, 497));
		pNotificationBackground.OriginCenter();
		pNotificationBackground.Rotate(-1.57f);
		pNotificationBackground.Order = 350;
		pNotificationBackground.gObject.layer = fontInterface.gameObject.layer;

		pNotificationBackground2 = sprites.GetSprite(new Rect(929, 527, 95, 497));
		pNotificationBackground2.OriginCenter();
		pNotificationBackground2.Rotate(Mathf.PI*0.5f);
		pNotificationBackground2.Position = Vector2.up * -20.0f;
		pNotificationBackground2.Order = 350;
		pNotificationBackground2.gObject.layer = fontInterface.gameObject.layer;
		
		pNotificationIcon = sprites.GetSprite(new Rect(650, 513, 70, 70));
		pNotificationIcon.Position = new Vector2(-225, -40);
		pNotificationIcon.Order = 355;
		pNotificationIcon.gObject.layer = fontInterface.gameObject.layer;
		
		pNotificationFrames = sprites.CreateAnimation(new Rect(650, 513, 210, 70), 3, 1, 0, 3, new Vector2(0, 0));
		
		pNotificationString = fontInterface.CreateString(string.Empty, 0, TextAnchor.UpperLeft);
		pNotificationString.Position = new Vector2(-160, -6);
		pNotificationString.Color = Color.black;
		pNotificationString.SetScale(0.65f);
		pNotificationString.Spacing = new Vector2(0.0f, 0.0f);
		pNotificationString.SpaceSize = 6.0f;
		pNotificationString.MaxLineWidth = 350;
		pNotificationString.Order = 4505;
		
		pNotificationPanel = new SpriteContainer();
		pNotificationPanel.Add(pNotificationBackground);
		pNotificationPanel.Add(pNotificationBackground2);
		pNotificationPanel.Add(pNotificationString);
		pNotificationPanel.Add(pNotificationIcon);
		pNotificationPanel.Visible = false;
		
		
		// Runs whenever the image maps finish downloading. The handler acts only while the main
		// menu is showing.
		ImageMapManager.Instance.OnImageMapsDownloaded += Instance_OnImageMapsDownloaded;
		
		// Puts the first screen up with the overlay and sets the state to MainMenu.
		ShowMainMenu(true);

		if(Constants.displayAds)
		{
			// Ad load, fail and dismiss events keep fullscreenAdLoaded and waitingToDismissAd
			// current. They are subscribed only if ads are on when the interface is built.
			MobclixAndroidManager.fullScreenAdDidLoadEvent += fullscreenAdLoad;
			MobclixAndroidManager.fullScreenAdDidFailEvent += fullscreenAdFailed;
			MobclixAndroidManager.fullScreenAdDismissedEvent += () => { waitingToDismissAd = false; };
		}
		// Purchase events are subscribed whether or not ads are on, so a refund can switch ads
		// back on later.
		IABAndroidManager.purchaseFailedEvent += purchaseFail;
		IABAndroidManager.purchaseSucceededEvent += purchaseSuccess;
		IABAndroidManager.purchaseRefundedEvent += purchaseRefund;
		IABAndroidManager.purchaseCancelledEvent += purchaseCancel;
	}

	/// <summary>
	/// Pauses only from Playing; in any other state the call does nothing.
	/// </summary>
	public void OnGamePaused()
	{
		if(state == MenuState.Playing)
		{
			GameToPauseMenu();
		}
	}

	#region HUD update methods
	/// <summary>
	/// Every score glyph goes to the culling layer first, so the old number disappears.
	/// PreOptimizedScoreText then gives back their layer only to the glyphs of the new value.
	/// </summary>
	public void UpdateScore(int score)
	{
		// hide all and update new score
		for(int i = 0; i < scoreCharacters.Length; ++i) {
			for(int c = 0; c < scoreCharacters[i].Length; ++c) {
				scoreCharacters[i][c].gObject.layer = Constants.CullingLayer;
			}
		}
		
		PreOptimizedScoreText(score);
	}
	
	/// <summary>
	/// Stops any running bounce so bounces never stack, then runs a 0.15-second custom tween on the
	/// game tweener rather than the interface one.
	/// </summary>
	public void BounceScoreText() 
	{
		scoreBounceTween.Stop();
		Game.Instance.GameTweener.Custom(0.0f, 0.15f, null, scoreBounceTween, scoreBounceDelegate);
	}
	
	/// <summary>
	/// Lifts visible score glyphs up by as much as 10 units and back, keeping each glyph's x.
	/// </summary>
	private void ScoreBounceRoutine(float lerp) 
	{
		// The offset rises as lerp * 1.51, reaching about 1 at lerp 0.66; at 0.33 it is 0.5, a
		// 5-unit lift. From 0.66 on, 1 - 3 * lerp is at most -0.98 and clamps to 0, so the digits
		// sit back at rest for the last third.
		float offset = Mathf.Clamp((lerp < 0.66f) ? lerp * 1.51f : 1.0f - lerp * 3.0f, 0.0f, 1.0f);
		for(int i = 0; i < scoreCharacters.Length; ++i) 
		{
			for(int c = 0; c < scoreCharacters[i].Length; ++c) 
			{
				// Only glyphs not on the culling layer are part of the current score.
				if(scoreCharacters[i][c].gObject.layer != Constants.CullingLayer) {
					// The y is rebuilt from scorePanel.Position.y - 53, the same row
					// PreOptimizedScoreText uses, then lowered by 10 * offset.
					scoreCharacters[i][c].Position = Vector2.right * scoreCharacters[i][c].Position.x + (new Vector2(0.0f, -53.0f) + Vector2.up * scorePanel.Position.y - Vector2.up * 10 * offset);
				}
			}
		}
	}
	
	/// <summary>
	/// Same hide-then-reveal pattern as UpdateScore, using the best-score glyphs and
	/// PreOptimizedBestText.
	/// </summary>
	public void UpdateBestScore(int score) 
	{
		// hide all and update new score
		for(int i = 0; i < bestCharacters.Length; ++i) {
			for(int c = 0; c < bestCharacters[i].Length; ++c) {
				bestCharacters[i][c].gObject.layer = Constants.CullingLayer;
			}
		}
		
		PreOptimizedBestText(score);
	}

	public void UpdateTime(float timeLeft)
	{
		// For example, 75.4 seconds rounds up to 76, giving minute 1 and sec 16, and 119.5 gives
		// 2:00. The minute is shown as a single digit, so the time left must stay below 600
		// seconds or the index leaves the ten-entry row.
		int secondsLeft = Mathf.CeilToInt(timeLeft);
		// Integer division and remainder split the rounded total into the minute glyph index and
		// the two-digit seconds value.
		int minute = secondsLeft / 60;
		int sec = secondsLeft % 60;
		
		// The colon is placed on every call, so the timer reappears even after HideGameHud parked
		// the colon off screen.
		colon.Position = C_TIMER_POSITION + Vector2.right * 31.3f - Vector2.up * 49.1f;
		
		// hide all and update new score
		for(int i = 0; i < timerCharacters.Length; ++i) {
			for(int c = 0; c < timerCharacters[i].Length; ++c) {
				timerCharacters[i][c].Position = Constants.offscreenPos;
				timerCharacters[i][c].gObject.layer = Constants.CullingLayer;
			}
		}
		
		// The digits are laid out around the colon's position, so the colon must be placed first.
		PreOptimizedTimeText(minute, sec, colon.Position);
	}
	
	/// <summary>
	/// A count of 0 hides the chain digits and the label. Any other count redraws the digits with
	/// PreOptimizedDiceCountText and shows the label. Counts above 999 would index past the three
	/// places.
	/// </summary>
	public void UpdateDiceCount(int count) 
	{		
		// hide all and update new score
		if(count == 0) {
			for(int i = 0; i < chainCharacters.Length; ++i) {
				for(int c = 0; c < chainCharacters[i].Length; ++c) {
					chainCharacters[i][c].gObject.layer = Constants.CullingLayer;
				}
			}
		
			chainCountString.Visible = false;
		} else {
			// hide all and update new score
			for(int i = 0; i < chainCharacters.Length; ++i) {
				for(int c = 0; c < chainCharacters[i].Length; ++c) {
					chainCharacters[i][c].gObject.layer = Constants.CullingLayer;
				}
			}
		
		
			// Dice counts sit 65 units right of the label's position, against 75 for combo counts.
			PreOptimizedDiceCountText(count);
			
			chainCountString.Visible = true;
		}
	}

	/// <summary>
	/// Returns at once when the active logic has no scoreboard. Otherwise it behaves like
	/// UpdateDiceCount, but draws at the combo offset.
	/// </summary>
	public void UpdateComboChainCount(int count)
	{
		// do nothing if scoreboard is disabled
		if(!Game.Instance.ActiveLogic.EnableScoreboard)
			return;
		
		if(count == 0) {
			for(int i = 0; i < chainCharacters.Length; ++i) {
				for(int c = 0; c < chainCharacters[i].Length; ++c) {
					chainCharacters[i][c].gObject.layer = Constants.CullingLayer;
				}
			}
			chainCountString.Visible = false;
		} else {
			// hide all and update new score
			for(int i = 0; i < chainCharacters.Length; ++i) {
				for(int c = 0; c < chainCharacters[i].Length; ++c) {
					chainCharacters[i][c].gObject.layer = Constants.CullingLayer;
				}
			}
		
			// Draws the combo count 75 units right of the label's position.
			PreOptimizedComboCountText(count);
			
			chainCountString.Visible = true;
		}
	}
	
	/// <summary>
	/// Recolors the right-aligned hearts without moving them. Example: LifeCount 3 and 2 lives left
	/// give baseIndex 5 and shiftedLives 1. Slots 5 and 6 take frame 0, and slot 7, which
	/// ShowGameHud places leftmost at x 740, takes frame 1.
	/// </summary>
	public void UpdateLifeIndicators(int livesRemaining)
	{
		// fill check the associated life indicators visibility and update the
		// proper uvs based on the given lives remaining
		int baseIndex = lifeIndicators.Length - Game.Instance.ActiveLogic.LifeCount;
		int shiftedLives = livesRemaining - 1;
		for(int i = 0; i < Game.Instance.ActiveLogic.LifeCount; ++i) 
		{
			int index = baseIndex + i;
			// The shared animation is used as a frame picker: selecting a frame and copying its
			// UVs sets each heart in turn.
			lifeIndicatorAnim.SelectFrame((shiftedLives < i) ? 1 : 0);
			lifeIndicators[index].UpdateUV(lifeIndicatorAnim.Frame);
		}
	}
	
	/// <summary>
	/// Only queues the message. Nothing appears until HandlePendingNotifications is called and
	/// finds the notification tween idle.
	/// </summary>
	internal void PushNotification(int icon, string message)
	{
		pendingNotifications.Enqueue(new Notification(icon, message));
	}

	/// <summary>
	/// Overwrites the one shared permanentNotification, slides it to mid-screen, and passes
	/// HideMidscreenNotification as the finish delegate, so the panel leaves three seconds after it
	/// arrives.
	/// </summary>
	internal void PushMidscreenNotification(int icon, string message)
	{
		permanentNotification = new Notification(icon, message);
		ShowMidscreenNotification(HideMidscreenNotification);
	}

	/// <summary>
	/// Overwrites permanentNotification and shows it with no scheduled hide; it stays until
	/// HidePermanentNotification or a mid-screen push replaces it.
	/// </summary>
	internal void PermanentNotification(int icon, string message)
	{
		permanentNotification = new Notification(icon, message);
		ShowPermanentNotification();
	}

	/// <summary>
	/// Meant to be polled. It shows at most one queued notification at a time and dequeues only
	/// when notificationTween is idle. The mid-screen panel tweens share that reference, so the
	/// queue also waits on them.
	/// </summary>
	internal void HandlePendingNotifications()
	{
		if(pendingNotifications.Count > 0)
		{
			// While the reference is busy the message stays queued, so nothing is lost, only
			// delayed.
			if(notificationTween.IsActive == false)
			{
				Notification notification = (Notification)pendingNotifications.Dequeue();
				
				notificationFrames.SelectFrame(notification.Icon);
				notificationIcon.SetupBaseFrame(notificationFrames.Frame);
				notificationString.Text = notification.Message;
				notificationPanel.Visible = true;
				
				// Slides in over 0.35 seconds with EaseOutBack, which overshoots slightly before
				// settling at y 733.
				tweener.Translate(notificationPanel, C_NOTIFICATION_CONTAINER_OFF, C_NOTIFICATION_CONTAINER, 0.35f, Easing.Mode.EaseOutBack, null, notificationTween);
				// The second tween carries the three-second delay, then slides out over 0.2
				// seconds. It clears the text and hides the panel so the next message starts from
				// a blank panel.
				tweener.Translate(notificationPanel, C_NOTIFICATION_CONTAINER, C_NOTIFICATION_CONTAINER_OFF, C_NOTIFICATION_SHOW_DURATION, 0.20f, Easing.Mode.None, delegate
				{
					notificationString.Text = string.Empty;
					notificationPanel.Visible = false;
				}, notificationTween);
			}
		}
	}
	
	/// <summary>
	/// Uses the icon and text from permanentNotification, so that field must be set first, as
	/// PermanentNotification does.
	/// </summary>
	internal void ShowPermanentNotification()
	{
			pNotificationFrames.SelectFrame(permanentNotification.Icon);
			pNotificationIcon.SetupBaseFrame(pNotificationFrames.Frame);
			pNotificationString.Text = permanentNotification.Message;
			pNotificationPanel.Visible = true;
			
			tweener.Translate(pNotificationPanel, C_NOTIFICATION_CONTAINER_OFF, C_PNOTIFICATION_CONTAINER, 0.35f, Easing.Mode.EaseOutBack, null, notificationTween);
			pNotificationString.Order = 375;
	}
	
	/// <summary>
	/// Same as ShowPermanentNotification, except finishDelegate runs when the slide-in ends;
	/// PushMidscreenNotification uses it to schedule the hide.
	/// </summary>
	internal void ShowMidscreenNotification(TweenFinishedEventDelegate finishDelegate)
	{
			pNotificationFrames.SelectFrame(permanentNotification.Icon);
			pNotificationIcon.SetupBaseFrame(pNotificationFrames.Frame);
			pNotificationString.Text = permanentNotification.Message;
			pNotificationPanel.Visible = true;
			
			// Runs on notificationTween, so the queued-notification banner also holds back while
			// this panel moves.
			tweener.Translate(pNotificationPanel, C_NOTIFICATION_CONTAINER_OFF, C_PNOTIFICATION_CONTAINER, 0.35f, Easing.Mode.EaseOutBack, finishDelegate, notificationTween);
			pNotificationString.Order = 375;
	}
	
	/// <summary>
	/// Slides the mid-screen panel out at once over 0.2 seconds, then clears its text and hides it.
	/// </summary>
	public void HidePermanentNotification() {
		tweener.Translate(pNotificationPanel, C_PNOTIFICATION_CONTAINER, C_NOTIFICATION_CONTAINER_OFF, 0.0f, 0.20f, Easing.Mode.None, delegate {
				pNotificationString.Text = string.Empty;
				pNotificationPanel.Visible = false;
			}, notificationTween);
	}
	
	/// <summary>
	/// Like HidePermanentNotification, but waits three seconds before the 0.2-second slide-out.
	/// </summary>
	public void HideMidscreenNotification() {
		tweener.Translate(pNotificationPanel, C_PNOTIFICATION_CONTAINER, C_NOTIFICATION_CONTAINER_OFF, C_NOTIFICATION_SHOW_DURATION, 0.20f, Easing.Mode.None, delegate {
				pNotificationString.Text = string.Empty;
				pNotificationPanel.Visible = false;
			}, notificationTween);
	}


	#endregion

	#region In app purchase methods
	
	/// <summary>
	/// Shows "Connecting..." first, and that panel stays up until a purchase callback replaces or
	/// hides it. Without billing support, a mid-screen message replaces it at once and hides
	/// itself.
	/// </summary>
	public void removeAdsPurchase()
	{
		PermanentNotification(1, "Connecting...");
		if(Constants.BillingSupported)
			IABAndroid.purchaseProduct(C_REMOVE_ADS_PRODUCT_ID);
		else
			PushMidscreenNotification(1, "Billing not supported");
	}
	
	/// <summary>
	/// The error text is not shown; the player sees a fixed failure message that leaves after three
	/// seconds.
	/// </summary>
	public void purchaseFail(string error)
	{
		PushMidscreenNotification(1, "Purchase Failed");
	}
	
	/// <summary>
	/// A cancelled purchase just removes the "Connecting..." panel without any message.
	/// </summary>
	public void purchaseCancel(string error)
	{
		HidePermanentNotification();
	}
	
	/// <summary>
	/// Clears the global ad flag, which stops the ad requests and banners in this class. The button
	/// is shrunk to zero scale rather than removed, so it stays in swordRack.
	/// </summary>
	public void purchaseSuccess(string productId)
	{
		if(productId != C_REMOVE_ADS_PRODUCT_ID)
			return;
		PushMidscreenNotification(1, "Ads Disabled");
		Constants.displayAds = false;
		removeAdsButton.Scale = Vector2.zero;
	}
	
	/// <summary>
	/// Reverses purchaseSuccess: ads come back on and the button returns to scale one, not the 0.85
	/// it was built with.
	/// </summary>
	public void purchaseRefund(string productId)
	{
		if(productId != C_REMOVE_ADS_PRODUCT_ID)
			return;
		PushMidscreenNotification(1, "Ads Enabled");
		Constants.displayAds = true;
		removeAdsButton.Scale = Vector2.one;
	}
	
	/// <summary>
	/// While ads are on, a failed load clears the ready flag and requests another ad right away.
	/// </summary>
	public void fullscreenAdFailed(string error)
	{
		if(Constants.displayAds)
		{
			fullscreenAdLoaded = false;
			MobclixAndroid.requestFullScreenAd();
		}
	}
	
	/// <summary>
	/// ShowModeSelect reads this flag to decide whether to show the ad before the mode list.
	/// </summary>
	public void fullscreenAdLoad()
	{
		fullscreenAdLoaded = true;
	}
	#endregion
	
	// we begin by making sure the user have logged in our facebook application.
	private void LoginAndPostScoreUpdateToFacebook() {
		// Without a valid session, one-off handlers are attached before the login dialog opens.
		// With a session, the post dialog opens at once.
		if (FacebookAndroid.isSessionValid() == false) {
			FacebookAndroidManager.authDidSucceedEvent += OnLoginAndPostLoginSuccess;
			FacebookAndroidManager.authDidFailEvent += OnLoginAndPostLoginFailed;
			FacebookAndroid.showLoginDialog();
		} else {
			PostScoreUpdateToFacebook();
		}
	}

	/// <summary>
	/// Both handlers are detached before posting, so a later login attempt does not post twice.
	/// </summary>
	private void OnLoginAndPostLoginSuccess() {
		FacebookAndroidManager.authDidSucceedEvent -= OnLoginAndPostLoginSuccess;
		FacebookAndroidManager.authDidFailEvent -= OnLoginAndPostLoginFailed;
		PostScoreUpdateToFacebook();
	}
	
	/// <summary>
	/// A failed login only detaches the handlers; nothing is posted and no message is shown.
	/// </summary>
	private void OnLoginAndPostLoginFailed(string error) {
		FacebookAndroidManager.authDidSucceedEvent -= OnLoginAndPostLoginSuccess;
		FacebookAndroidManager.authDidFailEvent -= OnLoginAndPostLoginFailed;
	}

	private void PostScoreUpdateToFacebook() {
		// The message uses the current score and the enum name of selectedMode.
		FacebookAndroid.showPostMessageDialogWithOptions(string.Format("I just got a score of {0} in {1} Mode of Veggie Samurai HD!", Game.Instance.Score, selectedMode),
			     												 "http://www.slicing-game.example/", "Veggie Samurai", string.Empty, "Veggie Samurai");

	}
	
	/// <summary>
	/// Runs only while the main menu is up. The loop swaps the first D_MORE_GAMES entry into the
	/// last slot of imageMaps, trading places with the entry that was there. With no match the
	/// array is left unchanged.
	/// </summary>
	private void Instance_OnImageMapsDownloaded() {
		// only do this in the main screen
		if(state == MenuState.MainMenu) {
			// move motd to the bottom
			for(int i = 0; i < ImageMapManager.Instance.imageMaps.Length; ++i) {
				if(ImageMapManager.Instance.imageMaps[i].Name == "D_MORE_GAMES") {
					ImageMapData swap = ImageMapManager.Instance.imageMaps[ImageMapManager.Instance.imageMaps.Length - 1];
					ImageMapManager.Instance.imageMaps[ImageMapManager.Instance.imageMaps.Length - 1] = ImageMapManager.Instance.imageMaps[i];
					ImageMapManager.Instance.imageMaps[i] = swap;
					break;
				}
			}
		
			// display if necessary objects
			ShowConditionalControls();	
			
			// show message of the day
			ImageMapManager.Instance.Show("D_MOTD");
		}
	}
	
	/// <summary>
	/// Opens the D_MORE_GAMES image map; ImageMapManager handles its display and clicks.
	/// </summary>
	private void buttonMoreGames_OnReleasedInside() {
		ImageMapManager.Instance.Show("D_MORE_GAMES");
		Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric);
	}

	/// <summary>
	/// Loads the tutorial texture from Resources on each press and fades its alpha from 0 to 1 over
	/// 0.2 seconds on the shared tween; OnGUI draws it. While it is visible, touch began and moved
	/// are dropped, and a touch end fades it out.
	/// </summary>
	private void buttonHelp_OnReleasedInside() {
		instructionsTexture = Resources.Load("tutorial") as Texture2D;
        instructionsVisible = true;
		instructionsColor = ColorHelper.TransparentWhite;
		
		tweener.Custom(0.0f, 0.2f, null, tween, tutorialOverlayShowAnimation);
        Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric);
	}
    
	/// <summary>
	/// Runs the show animation backwards: alpha is 1 - lerp, so it falls from 1 to 0.
	/// </summary>
	private void tutorialOverlayHideAnimation(float lerp) {
        tutorialOverlayShowAnimation(1.0f-lerp);
	}
    
	/// <summary>
	/// Only alpha changes. instructionsColor starts as transparent white each time the help opens.
	/// </summary>
	private void tutorialOverlayShowAnimation(float lerp) {
    	instructionsColor.a = lerp;
	}

	/// <summary>
	/// Stores the new setting; the music playback itself is not controlled here.
	/// </summary>
	private void buttonMusic_OnToggled(bool isToggled) {
		UserSettings.EnableMusic = isToggled;
		Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric);
	}
	
	private void buttonSound_OnToggled(bool isToggled) {
		UserSettings.EnableSound = isToggled;
		Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric);
	}

	/// <summary>
	/// Acts only while playing. The click sound plays only when the menu actually changed.
	/// </summary>
	private void pauseButton_OnReleasedInside() {   
		bool playBlip = true;     
	    switch(state) {
	        case MenuState.Playing: {
	            GameToPauseMenu();
				break;
			}
	        default: {
				playBlip = false;
				break;
	        }
	    }
		
		if(playBlip) Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric);
	}

	/// <summary>
	/// Only mode select has a back transition, but the click sound plays in every state.
	/// </summary>
	private void buttonBack_OnReleasedInside() {
	    switch(state) {
    		case MenuState.ModeSelect: {
	            ModeSelectToMainMenu();
	            break;
	        }
	    }
			
		Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric);
	}

	/// <summary>
	/// The top katana does one of three things: opens mode select from the main menu, resumes from
	/// pause, or restarts from game over. In mode select or during play it does nothing.
	/// </summary>
	private void buttonTop_OnReleasedInside() {
		switch(state)
		{
		case MenuState.MainMenu: {
			MainMenuToModeSelect();
			break;
		}
		case MenuState.Paused: {
			PauseMenuToGame();
			break;
		}
		case MenuState.GameOver: {
            GameOverToNewGame();
			break;
		}
		}
	}

	/// <summary>
	/// On the main menu it opens achievements when Game.openFeint reports a logged-in user, and
	/// otherwise starts Game.Init and the dashboard. On pause and game over it returns to the main
	/// menu.
	/// </summary>
	private void buttonBottom_OnReleasedInside() {
		switch(state)
		{
		case MenuState.MainMenu: {
            if(Game.openFeint.isUserLoggedIn()) {
                Game.LaunchAchievements();
            } else {
                Game.Init();
                Game.ViewDashboard();
            }

			break;
		}
		case MenuState.Paused: {
            PauseToMainMenu();
			break;
		}
		case MenuState.GameOver: {
            GameOverToMainMenu();
			break;
		}
		}
	}
    
    // the rack is made out of 4 sprites, these calculations are pretty hard coded
	private SpriteContainer CreateRack(float barScale) {
		// The left end piece sits at y -75. Both ends are 75 tall, and the bars below them hang
		// downward from there.
		SpriteData leftEnd = sprites.GetSprite(new Rect(800, 427, 220, 75));
		leftEnd.Effects = SpriteEffects.FlipHorizontal;
		leftEnd.Position = new Vector2(0, -75);
		
		SpriteData leftMiddle = sprites.GetSprite(new Rect(963, 120, 15, 306));
		leftMiddle.Effects = SpriteEffects.FlipHorizontal;
		// The bar's y is -75 - 306 * barScale, so a bar 306 * barScale tall ends at -75. A
		// barScale of 1.5 gives y -534 and height 459; a barScale of 1.0 gives y -381.
		leftMiddle.Position = new Vector2(42, (-75) + (-306 * barScale));
		leftMiddle.Scale = new Vector2(1.0f, barScale);
		
		SpriteData rightEnd = sprites.GetSprite(new Rect(804, 427, 217, 75));
		rightEnd.Position = new Vector2(217, -75);

		SpriteData rightMiddle = sprites.GetSprite(new Rect(963, 120, 15, 306));
		rightMiddle.Position = new Vector2(376, (-75) + (-306 * barScale));
		rightMiddle.Scale = new Vector2(1.0f, barScale);
		
		SpriteContainer rack = new SpriteContainer();
		rack.Add(leftEnd);		
		rack.Add(leftMiddle);
		rack.Add(rightEnd);	
		rack.Add(rightMiddle);
		
		return rack;
	}
    
	/// <summary>
	/// Builds the left-hand mode list once: a back button, a stretched rack, one button per
	/// Game.GameMode value and two selector markers. The whole container stays hidden until
	/// ShowModeSelect.
	/// </summary>
	private void CreateGameModeRack() {
		SpriteData overWoodGrain = sprites.GetSprite(new Rect(789, 616, 135, 13));
		overWoodGrain.Position = new Vector2(55, 675);
		overWoodGrain.Scale = new Vector2(1.1f, 1.0f);
		buttonRackContainer.AddComponent(overWoodGrain);
		
		// Releasing this button leads to ModeButtonRackBack, which runs the same return as the
		// sword rack's back button.
		InterfaceButton backButton = new InterfaceButton(sprites.GetSprite(new Rect(815, 637, 107, 67)), null, null);
		backButton.OnReleasedInside += ModeButtonRackBack;
		backButton.Position = new Vector2(10, 625);
		backButton.Scale = new Vector2(backButton.Scale.x, backButton.Scale.y * Constants.buttonScaleY);
		buttonRackContainer.AddComponent(backButton);
		
		// A 1.5 bar scale makes this rack taller than the info rack. The 0.55 x scale narrows it
		// to the button column.
		SpriteContainer buttonRack = CreateRack(1.5f);
		buttonRack.Scale = new Vector2(0.55f, 1.0f);
        buttonRack.Position = new Vector2(190, 768);
		buttonRackContainer.AddComponent(buttonRack);
		
		
		int index = 0;
		// total is the number of enum values. The buttons are stacked so the last one sits 75 *
		// buttonScaleY below y 720.
		int total = System.Enum.GetValues(typeof(Game.GameMode)).Length;
		foreach(Game.GameMode m in System.Enum.GetValues(typeof(Game.GameMode)))
		{
			// A per-iteration copy for the lambda. Under older C# rules the foreach variable was
			// shared across iterations, so without it every button could report the last mode.
			Game.GameMode localMode = m;
			StringInfo text = fontInterface.CreateString(string.Empty, 0, TextAnchor.MiddleCenter);
			text.SpaceSize = 5.0f;
			text.Spacing = new Vector2(0.0f, 0.0f);
			text.Text = m.ToString();			
			InterfaceButton modeButton = new InterfaceButton(sprites.GetSprite(new Rect(520, 638, 252, 72)), null, text);
			modeButton.StringOffset = new Vector2(0.0f, -8.0f);
			// A click on the mode already selected does nothing and makes no sound.
			modeButton.OnReleasedInside += () => { if(selectedMode != localMode) { ChangeSelectedGameInfo(localMode); Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric); } };
			
			// y = 720 - 75 * s * total + 75 * s * index. With seven modes and s = 1 the buttons
			// sit at 195, 270 and so on up to 645. With s = 1.25 the step is 93.75 and the first
			// is at 63.75.
			modeButton.Position = new Vector2(182, 720 - 75.0f * Constants.buttonScaleY * total + 75.0f * Constants.buttonScaleY * index++);
			modeButton.Scale = new Vector2(modeButton.Scale.x, modeButton.Scale.y * Constants.buttonScaleY);
			// Maps each mode to the mount info from AddComponent; ChangeSelectedGameInfo reads it
			// to place the markers. Hashtable.Add throws on a duplicate key, so each enum value
			// may appear only once.
			buttonLookup.Add(localMode, buttonRackContainer.AddComponent(modeButton));
		}
		
		// Two copies of one marker sprite, the right one flipped. Their mount infos are kept so
		// ChangeSelectedGameInfo can move them beside the selected button.
		SpriteData selectorLeft = sprites.GetSprite( new Rect( 784, 635, 28, 66 ) );
		selectorLeft.Scale = new Vector2(selectorLeft.Scale.x, selectorLeft.Scale.y * Constants.buttonScaleY);
		markerLeftMount = buttonRackContainer.AddComponent(selectorLeft);
		SpriteData selectorRight = sprites.GetSprite( new Rect( 784, 635, 28, 66 ) );
		selectorRight.Scale = new Vector2(selectorRight.Scale.x, selectorRight.Scale.y * Constants.buttonScaleY);
		markerRightMount = buttonRackContainer.AddComponent(selectorRight);
		selectorRight.Effects = SpriteEffects.FlipHorizontal;
		buttonRackContainer.Visible = false;
	}

	/// <summary>
	/// Back from the mode list, with the click sound.
	/// </summary>
	private void ModeButtonRackBack() {
		ModeSelectToMainMenu();
		Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric);
	}
	
	/// <summary>
	/// Builds the right-hand panel: rack, backdrop, mode description, PLAY and LEADERBOARDS. It
	/// stays hidden until ShowModeSelect.
	/// </summary>
	private void CreateInformationRack() {
		SpriteContainer infoRack = CreateRack(1.0f);
		infoRack.Scale = new Vector2(0.73f, 1.0f);
        infoRack.Position = new Vector2(533, 768);
		infoPanelContainer.AddComponent(infoRack);
		
		SpriteData panelLocale = sprites.GetSprite(new Rect(518, 711, 381, 235));
		panelLocale.Position = new Vector2(498, 214);
		infoPanelContainer.AddComponent(panelLocale);
		
		// Screens more than 320 pixels tall get the normal font at 0.8 scale. Smaller screens get
		// the small font at 1.2 scale with tighter negative spacing, both wrapped at 330 units.
		if(Screen.height > 320) {
			gameModeDescString = fontInterface.CreateString(string.Empty, 0, TextAnchor.UpperLeft);
			gameModeDescString.SetScale(0.8f);
			gameModeDescString.Color = Color.black;
			gameModeDescString.SpaceSize = 15.0f;
			gameModeDescString.Spacing = new Vector2(0.0f, 0.0f);
			gameModeDescString.Position = new Vector2(520, 230);
			gameModeDescString.MaxLineWidth = 330;
		} else {
			gameModeDescString = smallFontInterface.CreateString(string.Empty, 0, TextAnchor.UpperLeft);
			gameModeDescString.SetScale(1.2f);
			gameModeDescString.Color = Color.black;
			gameModeDescString.SpaceSize = 5.0f;
			gameModeDescString.Spacing = new Vector2(-3.0f, -2.0f);
			gameModeDescString.Position = new Vector2(520, 230);
			gameModeDescString.MaxLineWidth = 330;
		}
		infoPanelContainer.AddComponent(gameModeDescString);
		
		StringInfo playText = fontInterface.CreateString(string.Empty, 0, TextAnchor.MiddleCenter);
		playText.SpaceSize = 5.0f;
		playText.Spacing = new Vector2(0.0f, 0.0f);
		playText.Color = Color.white;
		playText.Text = "PLAY";
		playText.SetScale(1.25f);
		
		// PLAY starts the mode held in selectedMode when pressed, not the mode at build time.
		InterfaceButton playButton = new InterfaceButton(sprites.GetSprite(new Rect(517, 950, 316, 74)), null, playText);
		playButton.Position = new Vector2(531, 474);
		playButton.Scale = new Vector2(playButton.Scale.x, playButton.Scale.y * Constants.buttonScaleY);
		playButton.StringOffset = new Vector2(0.0f, -8.0f);
		// ModeSelectToNewGame starts the game at once and slides the panels away.
		playButton.OnReleasedInside += () => { ModeSelectToNewGame(selectedMode); Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric); };
		infoPanelContainer.AddComponent(playButton);
		
		StringInfo lbText = fontInterface.CreateString(string.Empty, 0, TextAnchor.MiddleCenter);
		lbText.SpaceSize = 5.0f;
		lbText.Spacing = new Vector2(0.0f, 0.0f);
		lbText.Color = Color.white;
		lbText.Text = "LEADERBOARDS";
		
		// Built from the same sprite as PLAY. It is kept in a field so ChangeSelectedGameInfo can
		// hide it for modes without a leaderboard.
		leaderboardButton = new InterfaceButton(sprites.GetSprite(new Rect(517, 950, 316, 74)), null, lbText);
		// It sits 71 * buttonScaleY above PLAY: y 545 with no stretch, 563.75 with the 1.25
		// stretch.
		leaderboardButton.Position = new Vector2(531, 474) + Vector2.up * 71.0f * Constants.buttonScaleY;
		leaderboardButton.Scale = new Vector2(leaderboardButton.Scale.x, leaderboardButton.Scale.y * Constants.buttonScaleY);		
		leaderboardButton.StringOffset = new Vector2(0.0f, -8.0f);
		// A logged-in user gets the selected mode's leaderboard by id; anyone else gets Game.Init
		// and the dashboard.
		leaderboardButton.OnReleasedInside += () => { 
			Audio2D.PlaySound(Game.Instance.SoundButtonPressGeneric);
			if(Game.openFeint.isUserLoggedIn()) {
                Game.LaunchDashboardWithLeaderboardID(Game.Instance.GetLogicFromMode(selectedMode).LeaderboardID.ToString());
			} else {
                	Game.Init();
                	Game.ViewDashboard();
	        }
		};
		infoPanelContainer.AddComponent(leaderboardButton);
		
		infoPanelContainer.Visible = false;
	}

	/// <summary>
	/// Updates everything tied to the selection: selectedMode, leaderboard visibility, the
	/// description text and the two markers.
	/// </summary>
	private void ChangeSelectedGameInfo(Game.GameMode newMode) {
		selectedMode = newMode;
		
		// A LeaderboardID of 0 means the mode has no leaderboard, so the button is hidden.
		leaderboardButton.Visible = (Game.Instance.GetLogicFromMode(selectedMode).LeaderboardID != 0);
		
		// Modes not listed get an empty description.
		switch(selectedMode) {
			case Game.GameMode.Samurai: {
				gameModeDescString.Text = "Dispatch as many veggies as possible while avoiding the flying vials of poison. Dropping a veggie or breaking a poison vial removes a life.";
				break;
			}
			case Game.GameMode.Harmony: {
				gameModeDescString.Text = "Annihilate as many veggies as you can before time runs out! Combo timing is key to a high score.";
				break;
			}
			case Game.GameMode.Match: {
				gameModeDescString.Text = "Eradicate groups of 3 or more same color peppers. Use the wild peppers for matching magnificence. Build up combo chain for maximum points.";
				break;
			}
			case Game.GameMode.Chaos: {
				gameModeDescString.Text = "Hone your Samurai skills in this fast paced veggie smack down. Same as Samurai, only thrice the chaos!";
				break;
			}
			case Game.GameMode.Training: {
				gameModeDescString.Text = "Enjoy some leisurely veggie extermination as you hone your skills. Play for as long as you want; no lost lives.";
				break;
			}
			case Game.GameMode.Sort: {
				gameModeDescString.Text = "Prevent the rogue veggies from reaching the market cart. Only the same type of veggies should be allowed to pass.";
				break;
			}
			case Game.GameMode.Hardcore: {
				gameModeDescString.Text = "Same as Samurai except there are no second chances. Missing a veggie or hitting a poison vial leads to your instant demise!";
				break;
			}
			default: {
				gameModeDescString.Text = string.Empty;
				break;
			}
		}

		// The mount info saved in CreateGameModeRack gives the mode button's local position inside
		// buttonRackContainer.
		SpriteContainer.SpriteMountInfo mountedObject = (SpriteContainer.SpriteMountInfo)buttonLookup[newMode];
		// The left marker sits 2 units left of the button and the right one 226 units right, both
		// 4 units lower. UpdateMount is called after each change so the container repositions the
		// marker.
		markerLeftMount.LocalPosition = new Vector2(mountedObject.LocalPosition.x - 2.0f, mountedObject.LocalPosition.y - 4.0f);
		buttonRackContainer.Sprites.UpdateMount(markerLeftMount);
		markerRightMount.LocalPosition = new Vector2(mountedObject.LocalPosition.x + 226.0f,mountedObject.LocalPosition.y - 4.0f);
		buttonRackContainer.Sprites.UpdateMount(markerRightMount);
	}

    // toggles visibility of controls that are optional (eg. ads) or are applicable only to some
    // part of menu (eg. more games in main menu)
	private void ShowConditionalControls() {
        // Nothing happens until the image maps exist. After that the MOTD is shown and More Games
        // slides in once; the Visible check stops a second slide.
        if(ImageMapManager.Instance.DidDownloadImageMaps) {
            ImageMapManager.Instance.Show("D_MOTD");
            
            // Visible is set before the tween, so a second call during the slide does not start
            // another.
            if(buttonMoreGames.Visible == false) {
                buttonMoreGames.Visible = true;
                tweener.Translate(
                    buttonMoreGames,
                    C_MOREGAMES_BUTTON_POSITION_OFF, 
                    C_MOREGAMES_BUTTON_POSITION, 
                    0.25f, 
                    Easing.Mode.EaseOutQuad, 
                    null, 
                    tween
                );
            }
        }

	}
	
	/// <summary>
	/// Hides the MOTD at once. The More Games button stays visible until its slide-out finishes.
	/// </summary>
	private void HideConditionalControls() {
		ImageMapManager.Instance.Hide("D_MOTD");
		
		// The button counts as visible until its tween ends, so a second call during the slide
		// starts another slide-out.
		if(buttonMoreGames.Visible) {	
			tweener.Translate(
				buttonMoreGames,
				C_MOREGAMES_BUTTON_POSITION, 
				C_MOREGAMES_BUTTON_POSITION_OFF, 
				0.25f, 
				Easing.Mode.EaseOutQuad, 
				delegate {
					buttonMoreGames.Visible = false;
				},
				tween
			);
		}
	}
	
	#region State Transitions
	/// <summary>
	/// Sets up the main menu: requests an ad if none is ready, sets captions 0 and 1 with red
	/// scabbards, slides the banner in if needed, and opens the rack after 0.15 seconds with help
	/// showing but no back button.
	/// </summary>
	private void ShowMainMenu(bool showOverlay) {
		// Asks for a full-screen ad early so one may be ready when the player reaches mode select.
		if( Constants.displayAds && !MobclixAndroid.isFullScreenAdReady() )
			MobclixAndroid.requestFullScreenAd();
		
		// Only the first call from the constructor asks for the overlay. Returns from pause and
		// game over keep the overlay already up.
		if(showOverlay) {
			ShowOverlay();
		}
		
		buttonTop.ChangeTextSprite(textRectangles[0]);
		buttonBottom.ChangeTextSprite(textRectangles[1]);
		buttonTop.ScabbardColor = buttonBottom.ScabbardColor = VSKatanaButton.ScabbardColorType.Red;
		
		// The banner slides in only if hidden, which avoids replaying the slide when it is already
		// there.
		if(bannerSprite.Visible == false) {
			bannerSprite.Visible = true;
			tweener.Translate(bannerSprite, C_BANNER_MAINMENU_OFF, C_BANNER_MAINMENU, 0.25f, Easing.Mode.EaseOutQuad, null, tween);
		}
		
		ShowConditionalControls();
		ShowSwordRack(0.15f, false, true);
		
		state = MenuState.MainMenu;
    }
	
	/// <summary>
	/// The game is paused before any menu tween starts, so play stops under the overlay right away.
	/// </summary>
	private void GameToPauseMenu() {
		Game.Instance.PauseGame();
		
		ShowOverlay();
		ShowTitleString("Paused", Color.white);
		
		buttonTop.ChangeTextSprite(textRectangles[2]);
		buttonBottom.ChangeTextSprite(textRectangles[3]);
		buttonTop.ScabbardColor = buttonBottom.ScabbardColor = VSKatanaButton.ScabbardColorType.Green;
		
		ShowSwordRack(0.15f, false, false);
		
		state = MenuState.Paused;
	}
    
	/// <summary>
	/// The rack closes at once, and the overlay and title follow after C_SWORD_CLOSE_DELAY. The
	/// game resumes immediately rather than when the tweens end.
	/// </summary>
	private void PauseMenuToGame() {
		HideSwordRack(null);
		HideOverlay(C_SWORD_CLOSE_DELAY);
		HideTitleString(C_SWORD_CLOSE_DELAY);

		Game.Instance.ResumeGame();
		
		state = MenuState.Playing;
    }

	/// <summary>
	/// Commits information with false, unloads the active logic and resets the game. It then hides
	/// the HUD with its score panel, and shows the main menu only once the rack has closed.
	/// </summary>
	private void PauseToMainMenu() {
        Game.CommitModifiedInformation(false);
		
		Game.Instance.ActiveLogic.Unload();
		Game.Instance.Reset();
		
		HideTitleString(C_SWORD_CLOSE_DELAY);
		HideGameHud(C_SWORD_CLOSE_DELAY, true);
		
		// The state stays Paused until ShowMainMenu runs in this finish delegate and sets
		// MainMenu.
		HideSwordRack(delegate { ShowMainMenu(false); } );
    }

	/// <summary>
	/// Shows the text at once and slides it from y -50 up to y 150 over 0.25 seconds.
	/// </summary>
	private void ShowTitleString(string s, Color c) {
		titleString.Visible = true;
		titleString.Text = s;
		titleString.Color = c;
		
		tweener.Translate(titleString, new Vector2(512, -50), new Vector2(512, 150), 0.25f, Easing.Mode.EaseOutQuad, null, tween);
    }
	
	/// <summary>
	/// Slides back to y -50 after the given delay, then clears and hides the text so the next
	/// ShowTitleString starts clean.
	/// </summary>
	private void HideTitleString(float delay) {
        tweener.Translate(titleString, new Vector2(512, 150), new Vector2(512, -50), delay, 0.25f, Easing.Mode.EaseOutQuad, delegate {
			titleString.Text = string.Empty;
			titleString.Visible = false;
		}, tween);
    }

	/// <summary>
	/// Called when a game ends. It commits with true, warns if offline, and shows the overlay,
	/// title, stats and captions 6 and 3. The score panel and its glyphs grow and move to the
	/// center, and the rack opens after 0.10 seconds.
	/// </summary>
	public void ShowGameOverMenu() {
        Game.CommitModifiedInformation(true);    

        if(Application.internetReachability == NetworkReachability.NotReachable)
            Game.Instance.StartCoroutine(Game.NotConnected());

		ShowOverlay();
		ShowTitleString("Game Over", Color.red);
		
		gameOverStatsString.Visible = true;
		// The stats text comes from the active logic, so each mode supplies its own summary.
		gameOverStatsString.Text = Game.Instance.ActiveLogic.GetStatsText();
		tweener.Translate(gameOverStatsString, C_GAMEOVER_STATS_OFF, C_GAMEOVER_STATS, 0.25f, Easing.Mode.EaseOutQuad, null, tween);
	
		buttonTop.ChangeTextSprite(textRectangles[6]);
		buttonBottom.ChangeTextSprite(textRectangles[3]);
		
		// The share panel appears only for scores of 11 and up.
		if(Game.Instance.Score > 10) {
			shareButtonContainer.Visible = true;			
			tweener.Translate(
			    shareButtonContainer, 
			    C_SHARE_BUTTON_POSITION_OFF, 
			    C_SHARE_BUTTON_POSITION, 
			    0.25f, 
			    Easing.Mode.EaseOutElastic, 
			    null, 
			    tween
			);
		}
		

		// Visible score glyphs move by the panel's offset, (512, 275) - (140, 85) = (372, 190), so
		// they stay with the panel.
		for(int i = 0; i < scoreCharacters.Length; ++i) {
			for(int c = 0; c < scoreCharacters[i].Length; ++c) {
				if(scoreCharacters[i][c].gObject.layer != Constants.CullingLayer) {
					tweener.Translate(
						scoreCharacters[i][c], 
						scoreCharacters[i][c].Position, 
						scoreCharacters[i][c].Position + (new Vector2(512.0f, 275.0f) - C_SCORE_PANEL_CORNER_POSITION), 
						0.25f, 
						Easing.Mode.EaseOutQuad, 
						null, 
						tween
					);
				}
			}
		}
		
		for(int i = 0; i < bestCharacters.Length; ++i) {
			for(int c = 0; c < bestCharacters[i].Length; ++c) {
				if(bestCharacters[i][c].gObject.layer != Constants.CullingLayer) {
					tweener.Translate(bestCharacters[i][c], 
						bestCharacters[i][c].Position, 
						bestCharacters[i][c].Position + (new Vector2(512.0f, 275.0f) - C_SCORE_PANEL_CORNER_POSITION), 
						0.25f, 
						Easing.Mode.EaseOutQuad, 
						null, 
						tween
					);
				}
			}
		}
		
		// Only the panel container grows to 1.2; the separate digit glyphs keep their size.
		tweener.Scale(
			scorePanel, 
			1.0f, 
			1.2f, 
			0.25f, 
			Easing.Mode.EaseOutQuad, 
			null,
			tween
		);
		
		// The chain label is emptied and hidden here; GameOverToNewGame and ShowGameHud set its
		// text again.
		chainCountString.Text = string.Empty;
		chainCountString.Visible = false;
				
		// The panel moves from its corner spot to (512, 275), matching the glyph offset above.
		tweener.Translate(
			scorePanel, 
			C_SCORE_PANEL_CORNER_POSITION, 
			new Vector2(512.0f, 275.0f), 
			0.25f, 
			Easing.Mode.EaseOutQuad, 
			null, 
			tween
		);

		buttonTop.ScabbardColor = buttonBottom.ScabbardColor = VSKatanaButton.ScabbardColorType.Green;

		// The 0.10-second delay opens the rack slightly sooner than the main and pause menus do.
		ShowSwordRack(0.10f, false, false);
		
		state = MenuState.GameOver;
	}

	/// <summary>
	/// Undoes the game-over layout: the overlay, rack and title close, and the score panel and best
	/// glyphs return to the corner after C_SWORD_CLOSE_DELAY. It then restarts
	/// Game.Instance.CurrentMode and sets the state to Playing at once.
	/// </summary>
	private void GameOverToNewGame() {
		HideOverlay(C_SWORD_CLOSE_DELAY);
		HideSwordRack(null);
		HideTitleString(C_SWORD_CLOSE_DELAY); 
		
		 // Match mode counts combos; every other mode counts dice.
		 if(selectedMode != Game.GameMode.Match) {
			chainCountString.Text = "Dice Chain -";
		} else {
			chainCountString.Text = "Combo Chain -";
		}
		
		chainCountString.Visible = false;
		
		tweener.Scale(
			scorePanel, 
			1.2f, 
			1.0f, 
			C_SWORD_CLOSE_DELAY, 
			0.25f, 
			Easing.Mode.EaseOutQuad, 
			null,
			tween
		);
		
		tweener.Translate(
			scorePanel, 
			new Vector2(512.0f, 275.0f), 
			C_SCORE_PANEL_CORNER_POSITION, 
			C_SWORD_CLOSE_DELAY, 
			0.25f, 
			Easing.Mode.EaseOutQuad, 
			null, 
			tween
		);
		
		// Score 0 puts the ones-place 0 glyph at the panel position minus (17, 53). This glyph is
		// moved from (495, 222) to (123, 32), where a new game's zero score is drawn.
		tweener.Translate(
			scoreCharacters[0][0], 
			new Vector2(512.0f, 275.0f) - Vector2.right * 17.0f - Vector2.up * 53.0f, 
			C_SCORE_PANEL_CORNER_POSITION - Vector2.right * 17.0f - Vector2.up * 53.0f, 
			C_SWORD_CLOSE_DELAY, 
			0.25f, 
			Easing.Mode.EaseOutQuad, 
			null, 
			tween
		);
		
		// Best glyphs move back by the reverse of the game-over offset. Each tween's finish
		// redraws the best score from HighScore, so a new record shows on return.
		for(int i = 0; i < bestCharacters.Length; ++i) {
			for(int c = 0; c < bestCharacters[i].Length; ++c) {
				if(bestCharacters[i][c].gObject.layer != Constants.CullingLayer) {
					tweener.Translate(
						bestCharacters[i][c], 
						bestCharacters[i][c].Position, 
						C_SCORE_PANEL_CORNER_POSITION - new Vector2(512.0f, 275.0f) + bestCharacters[i][c].Position, 
						C_SWORD_CLOSE_DELAY, 
						0.25f, 
						Easing.Mode.EaseOutQuad, 
						delegate { UpdateBestScore(Game.Instance.ActiveLogic.HighScore); }, 
						tween
					);
				}
			}
		}

		tweener.Translate(
			gameOverStatsString, 
			C_GAMEOVER_STATS, 
			C_GAMEOVER_STATS_OFF, 
			0.25f, 
			Easing.Mode.EaseOutQuad, 
			null, 
			tween
		);
		
		tweener.Translate(
			shareButtonContainer, 
			C_SHARE_BUTTON_POSITION, 
			C_SHARE_BUTTON_POSITION_OFF, 
			0.25f, 
			Easing.Mode.EaseInQuad, 
			delegate
			{
				shareButtonContainer.Visible = false;
			}, 
			tween
		);
		
		// Restarts the mode that just ended, taken from Game.Instance rather than from
		// selectedMode.
		Game.Instance.StartNewGame(Game.Instance.CurrentMode);
		
		state = MenuState.Playing;
	}	
	
	/// <summary>
	/// Unloads and resets the game, shrinks the score panel and sends it to y -80, clears the stats
	/// and share panel, and shows the main menu once the rack has closed.
	/// </summary>
	private void GameOverToMainMenu() {
		Game.Instance.ActiveLogic.Unload();
		Game.Instance.Reset();
		
		tweener.Scale(
			scorePanel, 
			1.2f, 
			1.0f, 
			C_SWORD_CLOSE_DELAY, 
			0.25f, 
			Easing.Mode.EaseOutQuad, 
			null,
			tween
		);
		
		// The panel leaves downward here instead of returning to the corner.
		tweener.Translate(
			scorePanel, 
			new Vector2(512.0f, 275.0f), 
			new Vector2(512.0f, -80.0f), 
			C_SWORD_CLOSE_DELAY, 
			0.25f, 
			Easing.Mode.EaseOutQuad, 
			null, 
			tween
		);

		tweener.Translate(
			gameOverStatsString, 
			C_GAMEOVER_STATS, 
			C_GAMEOVER_STATS_OFF, 
			0.25f, 
			Easing.Mode.EaseOutQuad, 
			null, 
			tween
		);
		
		tweener.Translate(
			shareButtonContainer, 
			C_SHARE_BUTTON_POSITION, 
			C_SHARE_BUTTON_POSITION_OFF, 
			0.25f, 
			Easing.Mode.EaseInQuad, 
			delegate
			{
				shareButtonContainer.Visible = false;
			}, 
			tween
		);
		
		HideTitleString(C_SWORD_CLOSE_DELAY);
		// false: this method already moves the score panel, so HideGameHud must not tween it a
		// second time.
		HideGameHud(C_SWORD_CLOSE_DELAY, false);
		
		HideSwordRack( delegate { ShowMainMenu(false); } );
	}	

	
	/// <summary>
	/// The banner moves toward its main-menu spot while the panels slide out; once they are hidden,
	/// ShowMainMenu runs and the state returns to MainMenu.
	/// </summary>
	private void ModeSelectToMainMenu() {
		tweener.Translate(bannerSprite, C_BANNER_GAMESELECT, C_BANNER_MAINMENU, 0.25f, Easing.Mode.EaseOutQuad, null, tween);
		
		HideModeSelect(delegate {
			ShowMainMenu(false);
			state = MenuState.MainMenu;
		});
	}
	
	/// <summary>
	/// Hides the banner and conditional controls, then opens mode select after the rack closes. The
	/// state becomes ModeSelect at once, before the panels appear.
	/// </summary>
	private void MainMenuToModeSelect() {
		if(bannerSprite.Visible == true) {	
			bannerSprite.Visible = false;		
			tweener.Translate(bannerSprite, C_BANNER_MAINMENU, C_BANNER_MAINMENU_OFF, 0.25f, Easing.Mode.EaseOutQuad, null, tween);
		}
		HideConditionalControls();
		// ShowModeSelect waits for the rack's close tween to finish, so the two do not overlap on
		// the shared tween.
		HideSwordRack(delegate { ShowModeSelect(null); });
		state = MenuState.ModeSelect;
	}
	
	/// <summary>
	/// Resets the selection to Samurai, then decides whether a full-screen ad comes first. Offline,
	/// with ads off, or with no ad loaded, the panels slide in at once. With an ad ready, the ad is
	/// shown and the panels wait for its dismissal.
	/// </summary>
	private void ShowModeSelect(TweenFinishedEventDelegate onFinished) {
		bool startNewGame = true;
		// Each visit starts on Samurai, so the description and markers are always set before the
		// panels slide in.
		ChangeSelectedGameInfo(Game.GameMode.Samurai);
	
		// ask for ad and see what happens next
		if(Application.internetReachability == NetworkReachability.NotReachable)
			Game.Instance.StartCoroutine(Game.NotConnected());
		else if( Constants.displayAds ) {
			// The flag says an earlier load event delivered an ad. Without one, a new request is
			// made and the player is not kept waiting.
			if(fullscreenAdLoaded) {
				MobclixAndroid.displayFullScreenAd();
				// The shown ad is used up; the flag is set again when the next one loads.
				fullscreenAdLoaded = false;
				startNewGame = false;
			} else {
				MobclixAndroid.requestFullScreenAd();
				startNewGame = true;
			}
		} else {
			startNewGame = true;
		}

		// startNewGame as used here means the panels can appear now, not that a game starts.
		if(startNewGame) {
			buttonRackContainer.Visible = true;
			infoPanelContainer.Visible = true;
			
			tweener.Custom(0.0f, 0.25f, onFinished, tween, ShowModeSelectTween);
		} else {
			// Set before the coroutine starts, so its first check already waits.
			waitingToDismissAd = true;
			Game.Instance.StartCoroutine(delayedTransition_routine(onFinished));
		}
	}
	
	/// <summary>
	/// Waits one frame per loop until the ad's dismissed event clears waitingToDismissAd, then
	/// shows the panels the same way as ShowModeSelect.
	/// </summary>
	private System.Collections.IEnumerator delayedTransition_routine(TweenFinishedEventDelegate onFinished) {
		while(waitingToDismissAd) { yield return null; }
		
		buttonRackContainer.Visible = true;
		infoPanelContainer.Visible = true;
		tweener.Custom(0.0f, 0.25f, onFinished, tween, ShowModeSelectTween);
	}
	
	/// <summary>
	/// Slides both panels out over 0.25 seconds, then clears the description, hides both containers
	/// and runs onFinished if given.
	/// </summary>
	private void HideModeSelect(TweenFinishedEventDelegate onFinished) {
	    tweener.Custom(0.0f, 0.25f, delegate { 
			gameModeDescString.Text = string.Empty;
			
			buttonRackContainer.Visible = false;
			infoPanelContainer.Visible = false;
			
			if(onFinished != null)  {
				onFinished();
			}
        }, tween, HideModeSelectTween);
	}
	
	/// <summary>
	/// With eased lerp, the rack moves from x 0 to -600 and the info panel from 0 to 600, splitting
	/// the screen outward.
	/// </summary>
	private void HideModeSelectTween(float lerp) {
		lerp = Easing.EaseOutQuad(0.0f, 1.0f, lerp);
		buttonRackContainer.Position = new Vector2(-600.0f * lerp, 0);
		infoPanelContainer.Position = new Vector2(600.0f * lerp, 0);
	}

	/// <summary>
	/// Inverting the eased lerp starts the panels at plus and minus 600 and brings both to 0.
	/// </summary>
	private void ShowModeSelectTween(float lerp) {
		lerp = Easing.EaseOutQuad(0.0f, 1.0f, lerp);
		lerp = 1.0f - lerp;

		buttonRackContainer.Position = new Vector2(-600.0f * lerp, 0);
		infoPanelContainer.Position = new Vector2(600.0f * lerp, 0);
	}
	
	/// <summary>
	/// The game starts before the panels leave. The HUD appears and the state becomes Playing only
	/// after the slide-out, and the overlay fades after C_SWORD_CLOSE_DELAY.
	/// </summary>
	private void ModeSelectToNewGame(Game.GameMode mode) {
        Game.Instance.StartNewGame(mode);
        HideModeSelect(delegate { 
            ShowGameHud(true);
            state = MenuState.Playing;
        });

		HideOverlay(C_SWORD_CLOSE_DELAY);
	}

    /// <summary>
    /// A 0.1-second fade from transparent to opaque white over the whole screen.
    /// </summary>
    private void ShowOverlay() {
		gameOverlay.Visible = true;
        tweener.Color(gameOverlay, ColorHelper.TransparentWhite, Color.white, 0.1f, Easing.Mode.EaseOutQuad, null, tween);
	}
    
    /// <summary>
    /// Fades out after the delay and hides the sprite at the end, so it stops drawing.
    /// </summary>
    private void HideOverlay(float delay) {
		tweener.Color(gameOverlay, Color.white, ColorHelper.TransparentWhite, delay, 0.1f, Easing.Mode.EaseOutQuad, delegate { gameOverlay.Visible = false; }, tween);
    }

	/// <summary>
	/// Shows the rack at once, sets which side buttons appear, then slides it from y 768 to 385
	/// after the delay. The blades open and the sound plays only when it arrives.
	/// </summary>
	private void ShowSwordRack(float delay, bool showBack, bool showHelp) {
        swordRack.Visible = true;
		buttonBack.Visible = showBack;
		buttonHelp.Visible = showHelp;
		
        tweener.Translate(swordRack, new Vector2(370, 768), new Vector2(370, 385), delay, 0.25f, Easing.Mode.EaseOutQuad, delegate { buttonTop.Open(0.0f); buttonBottom.Open(0.0f); Audio2D.PlaySound(Game.Instance.SoundSwordsOpen); }, tween);
    }
    
    /// <summary>
    /// The blades close and the sound plays at once. After C_SWORD_CLOSE_DELAY the rack drops to y
    /// 848 in 0.1 seconds, then is hidden and finishEvent runs.
    /// </summary>
    private void HideSwordRack(TweenFinishedEventDelegate finishEvent) {
        buttonTop.Close();
        buttonBottom.Close();
        
        Audio2D.PlaySound(Game.Instance.SoundSwordsClose);
        tweener.Translate(swordRack, new Vector2(370, 385), new Vector2(370, 848), C_SWORD_CLOSE_DELAY, 0.1f, Easing.Mode.None, delegate { swordRack.Visible = false; if(finishEvent != null) finishEvent(); }, tween);
    }

	/// <summary>
	/// Brings in the play HUD: pause button, chain label text, ad banner, score panel and hearts,
	/// then sets the state to Playing.
	/// </summary>
	private void ShowGameHud(bool animateScorePanel) {
		buttonPause.Visible = true;
        
        if(selectedMode != Game.GameMode.Match) {
			chainCountString.Text = "Dice Chain -";
		} else {
			chainCountString.Text = "Combo Chain -";
		}
		
		chainCountString.Visible = false;
        
        // The banner is centered by subtracting half its 320-unit width scaled by screen density.
        // For example, width 800 at density 1.5 gives x = 400 - 240 = 160.
        if( Constants.displayAds ) {
			if( !MobclixAndroid.isFullScreenAdReady() )
				MobclixAndroid.requestFullScreenAd();
			
        	MobclixAndroid.createBanner( MobclixAndroidAd.Ad320x53, Screen.width / 2.0f - 160.0f * MobclixAndroid.getScreenDensity(), 0 );
		}

		// The score panel slides in only when asked and when the mode has a scoreboard. On arrival
		// it resets the score to 0 and the chain to 0, since digits are laid out from the panel's
		// current position.
		if(animateScorePanel && Game.Instance.ActiveLogic.EnableScoreboard) {
	        scorePanel.Visible = true;
			
			chainCountString.Visible = false;
	        
			tweener.Translate(scorePanel, C_SCORE_PANEL_CORNER_POSITION_OFF, C_SCORE_PANEL_CORNER_POSITION, 0.25f, Easing.Mode.EaseOutQuad, delegate { 
				UpdateScore(0);
					
				if(selectedMode != Game.GameMode.Match) {
					UpdateDiceCount(0);
				} else {
					UpdateComboChainCount(0);
				}
			}, tween);
			
			for(int i = 0; i < bestCharacters.Length; ++i) {
				for(int c = 0; c < bestCharacters[i].Length; ++c) {
					if(bestCharacters[i][c].gObject.layer != Constants.CullingLayer) {
						// Best glyphs start offset by C_SCORE_PANEL_CORNER_POSITION_OFF -
						// C_SCORE_PANEL_CORNER_POSITION, that is (0, -160), and slide up with the
						// panel.
						tweener.Translate(bestCharacters[i][c], bestCharacters[i][c].Position - C_SCORE_PANEL_CORNER_POSITION + C_SCORE_PANEL_CORNER_POSITION_OFF, bestCharacters[i][c].Position, 0.25f, Easing.Mode.EaseOutQuad, null, tween);
					}
				}
			}
		}
        
        tweener.Translate(buttonPause, C_PAUSE_BUTTON_POSITION_OFF, C_PAUSE_BUTTON_POSITION, 0.25f, Easing.Mode.EaseOutQuad, null, tween);
        
        // Hearts are laid out only for modes that show lives, using the same right-aligned slots
        // as UpdateLifeIndicators.
        if(Game.Instance.ActiveLogic.ShowLives) {
            int baseIndex = lifeIndicators.Length - Game.Instance.ActiveLogic.LifeCount;
            
            for(int i = 0; i < Game.Instance.ActiveLogic.LifeCount; ++i) {
                int index = baseIndex + i;
                // For i = 0, 1, 2 this gives x 900, 820, 740, so the first used slot is rightmost.
                float newPosX = C_LIFE_POSITION_RIGHT - (i + 1) * C_LIFE_SPACING;
                lifeIndicators[index].Visible = true;
                tweener.Translate(lifeIndicators[index], new Vector2(newPosX, C_LIFE_POSITION_TOP_OFF), new Vector2(newPosX, C_LIFE_POSITION_TOP), 0.25f, Easing.Mode.EaseOutQuad, null, tween);
            }
        } else if(Game.Instance.ActiveLogic.EnableTimer) {
        }
        
        state = MenuState.Playing;
	}

	/// <summary>
	/// Removes the ad banner and parks every digit glyph off screen at once. The score panel (if
	/// asked), pause button and visible hearts slide out after the delay.
	/// </summary>
	private void HideGameHud(float delay, bool hideScorePanel) {
		// remove ad banner
		if(Constants.displayAds) { MobclixAndroid.destroyBanner(); }
		
		// hide the score panel
		for(int i = 0; i < scoreCharacters.Length; ++i) {
			// Digits vanish without animation: they are moved off screen and put back on the
			// culling layer.
			for(int c = 0; c < scoreCharacters[i].Length; ++c) {
				scoreCharacters[i][c].Position = Constants.offscreenPos;
				scoreCharacters[i][c].gObject.layer = Constants.CullingLayer;
			}
		}
		
		for(int i = 0; i < chainCharacters.Length; ++i) {
			for(int c = 0; c < chainCharacters[i].Length; ++c) {
				chainCharacters[i][c].Position = Constants.offscreenPos;
				chainCharacters[i][c].gObject.layer = Constants.CullingLayer;
			}
		}
		
		// The colon is parked too, so the timer fully disappears until the next UpdateTime.
		colon.Position = Constants.offscreenPos;
		for(int i = 0; i < timerCharacters.Length; ++i) {
			for(int c = 0; c < timerCharacters[i].Length; ++c) {
				timerCharacters[i][c].Position = Constants.offscreenPos;
				timerCharacters[i][c].gObject.layer = Constants.CullingLayer;
			}
		}
		
		for(int i = 0; i < bestCharacters.Length; ++i) {
			for(int c = 0; c < bestCharacters[i].Length; ++c) {
				bestCharacters[i][c].Position = Constants.offscreenPos;
				bestCharacters[i][c].gObject.layer = Constants.CullingLayer;
			}
		}
		
		// hideScorePanel is false when the caller moves the panel itself, as GameOverToMainMenu
		// does.
		if(hideScorePanel && Game.Instance.ActiveLogic.EnableScoreboard) {
			tweener.Translate(
	            scorePanel, 
	            C_SCORE_PANEL_CORNER_POSITION, 
	            C_SCORE_PANEL_CORNER_POSITION_OFF, 
	            delay, 
	            0.25f, 
	            Easing.Mode.EaseOutQuad, 
	            delegate { scorePanel.Visible = false; },
	            tween
			);
		}
		
		tweener.Translate(
            buttonPause, 
            C_PAUSE_BUTTON_POSITION, 
            C_PAUSE_BUTTON_POSITION_OFF, 
            delay, 
            0.25f, 
            Easing.Mode.EaseOutQuad, 
            delegate { buttonPause.Visible = false; },
			tween
		);
        
        if(Game.Instance.ActiveLogic.ShowLives) {
			for(int i = 0; i < lifeIndicators.Length; ++i) {
				if(lifeIndicators[i].Visible) {
					// A per-iteration copy for the finish delegate, since a for loop variable is
					// shared across iterations and would be out of range by the time the delegate
					// runs.
					int index = i;
					tweener.Translate(lifeIndicators[index], new Vector2(lifeIndicators[index].Position.x, C_LIFE_POSITION_TOP), new Vector2(lifeIndicators[index].Position.x, C_LIFE_POSITION_TOP_OFF), delay, 0.25f, Easing.Mode.EaseOutQuad, delegate { lifeIndicators[index].Visible = false; }, tween); 
				}
			}
	    } else if(Game.Instance.ActiveLogic.EnableTimer) {
	    }
	}
	#endregion
		
	#region Input Handling	
	/// <summary>
	/// Forwards a touch start only when the shared tween is idle, the help overlay is closed and
	/// BlockInput is off.
	/// </summary>
	internal override void OnTouchBegan(Game.VSTouch t) {
        if(tween.IsActive == false && instructionsVisible == false  && BlockInput == false) {
        	base.OnTouchBegan(t);
        }
	}

	/// <summary>
	/// Touch end gives image maps the first chance. If help is open it fades out over 0.1 seconds
	/// and drops the texture; otherwise the base class handles the touch.
	/// </summary>
	internal override void OnTouchEnded(Game.VSTouch t) {
        if(tween.IsActive == false && BlockInput == false) {
			// An empty branch: a click taken by an image map is consumed here and goes no further.
			if(ImageMapManager.Instance.HandleClick(t.Position)) {
			} else if(instructionsVisible == true) {
				const float C_TIME = 0.1f;
				tweener.Custom(
			    	0.0f, 
					C_TIME,
			    	delegate { instructionsVisible = false; instructionsTexture = null; }, 
			    	tween, 
			    	tutorialOverlayHideAnimation
				);   	
			} else {
	        	// Only here does a touch end reach the buttons, so no button fires while help is
	        	// open or an image map takes the click.
	        	base.OnTouchEnded(t);
			}
		}
	}
	
	/// <summary>
	/// Same gating as OnTouchBegan.
	/// </summary>
	internal override void OnTouchMoved(Game.VSTouch t) {
        if(tween.IsActive == false && instructionsVisible == false && BlockInput == false) {
			base.OnTouchMoved(t);
        }
	}
	#endregion

	#region OnGUI
	/// <summary>
	/// GUI.DrawTexture works only during a GUI event, so the caller must invoke this from an OnGUI
	/// pass. The texture is centered and sized by its pixel size times the screen and button
	/// scales.
	/// </summary>
	public void OnGUI() {
		if(instructionsVisible) {
			Vector2 screenPositionCenter = new Vector2(ScreenHelper.ScreenDimensions.x * 0.5f, ScreenHelper.ScreenDimensions.y * 0.5f);
			GUI.color = instructionsColor;
			// The rectangle starts half the scaled size left and up of screen center, so the
			// texture is centered whatever its size.
			GUI.DrawTexture(
				new Rect(
					screenPositionCenter.x - instructionsTexture.width * 0.5f * Constants.ScreenXScale * Constants.buttonScaleX, 
					screenPositionCenter.y - instructionsTexture.height * 0.5f * Constants.ScreenYScale * Constants.buttonScaleY,  
					instructionsTexture.width * Constants.ScreenXScale * Constants.buttonScaleX, 
					instructionsTexture.height * Constants.ScreenYScale * Constants.buttonScaleY), instructionsTexture, ScaleMode.ScaleToFit, true);
		}
	}
	#endregion
	
	#region Painfully Optimized Drawing Routines
	/// <summary>
	/// Shows a score from 0 to 999999 using one glyph per place, spaced 34 units and centered on
	/// the panel x - 17. Example: 4071 at the corner panel (140, 85) puts 4, 0, 7, 1 at x 72, 106,
	/// 140, 174, y 32. Negative scores draw nothing.
	/// </summary>
	private void PreOptimizedScoreText(int score) {
		int digitCount = 0;
		int leftOver = score;
		
		float spacing = 34.0f;
		float maxOffset = 2.5f;
		// The row is 53 units below the panel's current position, so this must run after the panel
		// has been placed.
		Vector2 baseOffset = new Vector2(0.0f, -53.0f) + scorePanel.Position;
		
		// digitCount is set by the first branch that applies and kept below; each place's offset
		// is (place + 1) - digitCount / 2 times the spacing.
		if(score >= 100000) {
			scoreCharacters[5][Mathf.FloorToInt(leftOver / 100000)].Position = baseOffset - Vector2.right * spacing * 3.0f;
			scoreCharacters[5][Mathf.FloorToInt(leftOver / 100000)].gObject.layer = scoreCharacters[5][Mathf.FloorToInt(leftOver / 100000)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 100000) * 100000;
			digitCount = 6;
		}
		
		if(score >= 10000) {
			digitCount = Mathf.Max(digitCount, 5);
			scoreCharacters[4][Mathf.FloorToInt(leftOver / 10000)].Position = baseOffset - Vector2.right * spacing * (maxOffset - (digitCount - 5) * 0.5f);
			scoreCharacters[4][Mathf.FloorToInt(leftOver / 10000)].gObject.layer = scoreCharacters[4][Mathf.FloorToInt(leftOver / 10000)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 10000) * 10000;
		}
		
		if(score >= 1000) {
			digitCount = Mathf.Max(digitCount, 4);
			scoreCharacters[3][Mathf.FloorToInt(leftOver / 1000)].Position = baseOffset - Vector2.right * spacing * (2.0f - (digitCount - 4) * 0.5f);
			scoreCharacters[3][Mathf.FloorToInt(leftOver / 1000)].gObject.layer = scoreCharacters[3][Mathf.FloorToInt(leftOver / 1000)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 1000) * 1000;
		}
		
		if(score >= 100) {
			digitCount = Mathf.Max(digitCount, 3);
			scoreCharacters[2][Mathf.FloorToInt(leftOver / 100)].Position = baseOffset - Vector2.right * spacing * (1.5f - (digitCount - 3) * 0.5f);
			scoreCharacters[2][Mathf.FloorToInt(leftOver / 100)].gObject.layer = scoreCharacters[2][Mathf.FloorToInt(leftOver / 100)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 100) * 100;
		}
		
		if(score >= 10) {
			digitCount = Mathf.Max(digitCount, 2);
			scoreCharacters[1][Mathf.FloorToInt(leftOver / 10)].Position = baseOffset - Vector2.right * spacing * (1.0f - (digitCount - 2) * 0.5f);
			scoreCharacters[1][Mathf.FloorToInt(leftOver / 10)].gObject.layer = scoreCharacters[1][Mathf.FloorToInt(leftOver / 10)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 10) * 10;
		}
	
		// Always true for valid scores, so at least the ones digit shows and a score of 0 draws
		// one glyph at x - 17.
		if(score >= 0) {
			digitCount = Mathf.Max(digitCount, 1);			
			// Giving the glyph its parent's layer takes it off the culling layer, which makes it
			// visible again.
			scoreCharacters[0][leftOver].Position = baseOffset - Vector2.right * spacing * (0.5f - (digitCount - 1) * 0.5f);
			scoreCharacters[0][leftOver].gObject.layer = scoreCharacters[0][leftOver].gObject.transform.parent.gameObject.layer;
		}
	}

	/// <summary>
	/// Draws a one-digit minute and two-digit seconds around the colon. With the colon at (801.3,
	/// 658.9) the digits land at x 750.3, 828.5 and 886.3.
	/// </summary>
	private void PreOptimizedTimeText(int minute, int sec, Vector2 basePos) {
		int maxChars = 1;		
		float spacing = 34.0f;
		
		// includes the first digit
		maxChars = Mathf.Max(maxChars, 3);
		// The minute glyph sits 51 units left of the colon.
		timerCharacters[2][minute].Position = basePos - Vector2.right * spacing * 1.5f;
		timerCharacters[2][minute].gObject.layer = timerCharacters[2][minute].gObject.transform.parent.gameObject.layer;
		
		// get the 2nd to the last digit
		maxChars = Mathf.Max(maxChars, 2);
		// The tens of seconds sit 27.2 units right of the colon and the ones 85 units right.
		timerCharacters[1][Mathf.FloorToInt(sec / 10)].Position = basePos + Vector2.right * spacing * 0.8f;
		timerCharacters[1][Mathf.FloorToInt(sec / 10)].gObject.layer = timerCharacters[1][Mathf.FloorToInt(sec / 10)].gObject.transform.parent.gameObject.layer;
		sec -= Mathf.FloorToInt(sec / 10) * 10;
		
		// get the last digit
		maxChars = Mathf.Max(maxChars, 1);			
		// Mathf.Max keeps the ones index from going below 0.
		timerCharacters[0][Mathf.Max(sec, 0)].Position = basePos + Vector2.right * spacing * 2.5f;
		timerCharacters[0][Mathf.Max(sec, 0)].gObject.layer = timerCharacters[0][Mathf.Max(sec, 0)].gObject.transform.parent.gameObject.layer;
	}

	/// <summary>
	/// Same layout as PreOptimizedScoreText with 10-unit spacing, but anchored at the fixed corner
	/// spot (157, 85), not the panel's current position. Example: best 250 puts 2, 5, 0 at x 142,
	/// 152, 162.
	/// </summary>
	private void PreOptimizedBestText(int score) {
		int digitCount = 0;
		int leftOver = score;
		
		float spacing = 10.0f;
		float maxOffset = 2.5f;
		// Because this anchor is fixed, ShowGameHud, ShowGameOverMenu and GameOverToNewGame move
		// the best glyphs by hand when the panel moves.
		Vector2 baseOffset = new Vector2(17.0f, 0.0f) + C_SCORE_PANEL_CORNER_POSITION;
		
		if(score >= 100000) {
			bestCharacters[5][Mathf.FloorToInt(leftOver / 100000)].Position = baseOffset - Vector2.right * spacing * 3.0f;
			bestCharacters[5][Mathf.FloorToInt(leftOver / 100000)].gObject.layer = bestCharacters[5][Mathf.FloorToInt(leftOver / 100000)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 100000) * 100000;
			digitCount = 6;
		}
		
		if(score >= 10000) {
			digitCount = Mathf.Max(digitCount, 5);
			bestCharacters[4][Mathf.FloorToInt(leftOver / 10000)].Position = baseOffset - Vector2.right * spacing * (maxOffset - (digitCount - 5) * 0.5f);
			bestCharacters[4][Mathf.FloorToInt(leftOver / 10000)].gObject.layer = bestCharacters[4][Mathf.FloorToInt(leftOver / 10000)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 10000) * 10000;
		}
		
		if(score >= 1000) {
			digitCount = Mathf.Max(digitCount, 4);
			bestCharacters[3][Mathf.FloorToInt(leftOver / 1000)].Position = baseOffset - Vector2.right * spacing * (2.0f - (digitCount - 4) * 0.5f);
			bestCharacters[3][Mathf.FloorToInt(leftOver / 1000)].gObject.layer = bestCharacters[3][Mathf.FloorToInt(leftOver / 1000)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 1000) * 1000;
		}
		
		if(score >= 100) {
			digitCount = Mathf.Max(digitCount, 3);
			bestCharacters[2][Mathf.FloorToInt(leftOver / 100)].Position = baseOffset - Vector2.right * spacing * (1.5f - (digitCount - 3) * 0.5f);
			bestCharacters[2][Mathf.FloorToInt(leftOver / 100)].gObject.layer = bestCharacters[2][Mathf.FloorToInt(leftOver / 100)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 100) * 100;
		}
		
		if(score >= 10) {
			digitCount = Mathf.Max(digitCount, 2);
			bestCharacters[1][Mathf.FloorToInt(leftOver / 10)].Position = baseOffset - Vector2.right * spacing * (1.0f - (digitCount - 2) * 0.5f);
			bestCharacters[1][Mathf.FloorToInt(leftOver / 10)].gObject.layer = bestCharacters[1][Mathf.FloorToInt(leftOver / 10)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 10) * 10;
		}
	
		if(score >= 0) {
			digitCount = Mathf.Max(digitCount, 1);			
			bestCharacters[0][leftOver].Position = baseOffset - Vector2.right * spacing * (0.5f - (digitCount - 1) * 0.5f);
			bestCharacters[0][leftOver].gObject.layer = bestCharacters[0][leftOver].gObject.transform.parent.gameObject.layer;
		}
	}

	/// <summary>
	/// Three places at 9-unit spacing, anchored 65 units right of the chain label. Example: 12 puts
	/// 1 at anchor x - 9 and 2 at the anchor.
	/// </summary>
	private void PreOptimizedDiceCountText(int count) 
	{
		int digitCount = 0;
		int leftOver = count;
		
		float spacing = 9.0f;
		Vector2 baseOffset = new Vector2(65.0f, 0.0f) + chainCountString.Position;
			
		if(count >= 100) {
			digitCount = Mathf.Max(digitCount, 3);
			chainCharacters[2][Mathf.FloorToInt(leftOver / 100)].Position = baseOffset - Vector2.right * spacing * (1.5f - (digitCount - 3) * 0.5f);
			chainCharacters[2][Mathf.FloorToInt(leftOver / 100)].gObject.layer = chainCharacters[2][Mathf.FloorToInt(leftOver / 100)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 100) * 100;
		}
		
		if(count >= 10) {
			digitCount = Mathf.Max(digitCount, 2);
			chainCharacters[1][Mathf.FloorToInt(leftOver / 10)].Position = baseOffset - Vector2.right * spacing * (1.0f - (digitCount - 2) * 0.5f);
			chainCharacters[1][Mathf.FloorToInt(leftOver / 10)].gObject.layer = chainCharacters[1][Mathf.FloorToInt(leftOver / 10)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 10) * 10;
		}
	
		if(count >= 0) {
			digitCount = Mathf.Max(digitCount, 1);			
			chainCharacters[0][leftOver].Position = baseOffset - Vector2.right * spacing * (0.5f - (digitCount - 1) * 0.5f);
			chainCharacters[0][leftOver].gObject.layer = chainCharacters[0][leftOver].gObject.transform.parent.gameObject.layer;
		}
	}

	/// <summary>
	/// Same as PreOptimizedDiceCountText, anchored 75 units right of the chain label.
	/// </summary>
	private void PreOptimizedComboCountText(int count) 
	{
		int digitCount = 0;
		int leftOver = count;
		
		float spacing = 9.0f;
		Vector2 baseOffset = new Vector2(75.0f, 0.0f) + chainCountString.Position;
			
		if(count >= 100) {
			digitCount = Mathf.Max(digitCount, 3);
			chainCharacters[2][Mathf.FloorToInt(leftOver / 100)].Position = baseOffset - Vector2.right * spacing * (1.5f - (digitCount - 3) * 0.5f);
			chainCharacters[2][Mathf.FloorToInt(leftOver / 100)].gObject.layer = chainCharacters[2][Mathf.FloorToInt(leftOver / 100)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 100) * 100;
		}
		
		if(count >= 10) {
			digitCount = Mathf.Max(digitCount, 2);
			chainCharacters[1][Mathf.FloorToInt(leftOver / 10)].Position = baseOffset - Vector2.right * spacing * (1.0f - (digitCount - 2) * 0.5f);
			chainCharacters[1][Mathf.FloorToInt(leftOver / 10)].gObject.layer = chainCharacters[1][Mathf.FloorToInt(leftOver / 10)].gObject.transform.parent.gameObject.layer;
			leftOver -= Mathf.FloorToInt(leftOver / 10) * 10;
		}
	
		if(count >= 0) {
			digitCount = Mathf.Max(digitCount, 1);			
			chainCharacters[0][leftOver].Position = baseOffset - Vector2.right * spacing * (0.5f - (digitCount - 1) * 0.5f);
			chainCharacters[0][leftOver].gObject.layer = chainCharacters[0][leftOver].gObject.transform.parent.gameObject.layer;
		}
	}
	#endregion
	
	#region Back Button
	/// <summary>
	/// Handles the device back key by state. During play and pause it acts only when the shared
	/// tween is idle. In mode select it acts as the back button, and on game over it returns to the
	/// main menu. On the main menu it closes More Games or help, or else quits.
	/// </summary>
	public void HandleBack()
	{
		switch(state)
		{
		case MenuState.Playing: {
			// Goes through the pause button handler so the click sound plays as on a tap.
			if(!tween.IsActive) {
				pauseButton_OnReleasedInside();
			}
			break;
		}
		case MenuState.ModeSelect: {
			buttonBack_OnReleasedInside();
			break;
		}
		case MenuState.Paused: {
			if(!tween.IsActive) {
				PauseMenuToGame();
			}
			break;
		}
		case MenuState.MainMenu: {
			// The flag records whether anything was dismissed. Help also sets it, so one back
			// press closes open windows before a later one can quit.
			bool moreGamesWasVisible = false;
			
			// backpress should dismiss more games window.
			for(int i = 0; i < ImageMapManager.Instance.imageMaps.Length; ++i) {
				// Only a visible D_MORE_GAMES map counts; the loop stops at the first match.
				if(ImageMapManager.Instance.imageMaps[i].Name == "D_MORE_GAMES" &&
				   ImageMapManager.Instance.imageMaps[i].State == ImageMapData.ImageMapState.Visible) {
					ImageMapManager.Instance.Hide("D_MORE_GAMES");
					moreGamesWasVisible = true;
					break;
				}
			}
			
			if(instructionsVisible) {
				float C_TIME = 0.1f;
				tweener.Custom(
			    	0.0f, 
					C_TIME,
			    	delegate { instructionsVisible = false; instructionsTexture = null; }, 
			    	tween, 
			    	tutorialOverlayHideAnimation
				); 
				moreGamesWasVisible = true;
			}
			
			// Quits only when the press closed nothing.
			if(!moreGamesWasVisible) { Application.Quit(); } // actually quit the game
			break;
		}
		case MenuState.GameOver: {
			GameOverToMainMenu();
			break;
		}
		}
	}
	#endregion
	
	/// <summary>
	/// The shared tween reference. Most menu animations run on it, and touch and back input wait
	/// while it is active.
	/// </summary>
	private SpriteTweenReference tween;
	private SpriteTweener tweener;
	private SpriteManager sprites;
	private FontManager fontGame;
	private FontManager fontInterface;
	private FontManager smallFontInterface;
	
	private InterfaceButton buttonPause;
	private InterfaceButton buttonMoreGames;
	
	/// <summary>
	/// A separate reference so a score bounce never counts as the shared tween being busy.
	/// </summary>
	private SpriteTweenReference scoreBounceTween;
	private CustomTweenHandlerDelegate scoreBounceDelegate;
	private SpriteData scoreBackground;
	private StringInfo bestScoreString;
	private StringInfo chainCountString;
	private SpriteContainer scorePanel;
	/// <summary>
	/// All glyph tables are indexed [place][digit]. A glyph is visible only while its layer differs
	/// from Constants.CullingLayer.
	/// </summary>
	private SpriteData[][] bestCharacters;
	private SpriteData[][] scoreCharacters;
	private SpriteData[][] chainCharacters;
	
	private StringInfo titleString;
	private StringInfo gameOverStatsString;
	private SpriteData[][] timerCharacters;
	private SpriteData colon;
	private SpriteAnimation lifeIndicatorAnim;
	/// <summary>
	/// Eight slots, of which only the last LifeCount are used in a game.
	/// </summary>
	private SpriteData[] lifeIndicators;
	private SpriteData gameOverlay;
	private SpriteData bannerSprite;
	
	private SpriteContainer swordRack;
	private VSKatanaButton buttonTop;
	private VSKatanaButton buttonBottom;
	private InterfaceButton buttonBack;
	private InterfaceButton buttonHelp;
	private InterfaceButtonScaleToggle buttonMusic;
	private InterfaceButtonScaleToggle buttonSound;
	
	/// <summary>
	/// Loaded when help opens and set to null when it closes. OnGUI reads it only while
	/// instructionsVisible is true.
	/// </summary>
	private Texture2D instructionsTexture;
	private Color instructionsColor;
	private bool instructionsVisible;
	
	/// <summary>
	/// Starts at the enum's first value, MainMenu; ShowMainMenu in the constructor also sets it.
	/// </summary>
	private MenuState state;
	
	/// <summary>
	/// A non-generic queue holding boxed Notification values; HandlePendingNotifications casts each
	/// one back on dequeue.
	/// </summary>
	private Queue pendingNotifications;
	private SpriteTweenReference notificationTween;
	private SpriteData notificationBackground;
	private SpriteData notificationIcon;
	private SpriteAnimation notificationFrames;
	private StringInfo notificationString;
	private SpriteContainer notificationPanel;
	
	/// <summary>
	/// The one message shown by the mid-screen panel; each mid-screen or permanent push overwrites
	/// it.
	/// </summary>
	private Notification permanentNotification;
	private SpriteData pNotificationBackground;
	private SpriteData pNotificationBackground2;
	private SpriteData pNotificationIcon;
	private SpriteAnimation pNotificationFrames;
	private StringInfo pNotificationString;
	private SpriteContainer pNotificationPanel;
	
	/// <summary>
	/// Icon selects frame 0 to 2 of the notification icon strip; Message is the banner text.
	/// </summary>
	private struct Notification
	{
		public int Icon;
		public string Message;
		
		public Notification(int ico, string msg)
		{
			Icon = ico;
			Message = msg;
		}
	}
	
	private InterfaceButton removeAdsButton;

	/// <summary>
	/// Buttons, the back key and transitions all switch on this value to decide what happens.
	/// </summary>
	private enum MenuState
	{
		MainMenu,
		ModeSelect,
		Playing,
		Paused,
		GameOver
	}

	// mode select
	private SpriteContainer.SpriteMountInfo markerLeftMount;
	/// <summary>
	/// The right marker's mount. ChangeSelectedGameInfo moves it, along with the left one, next to
	/// the selected mode button.
	/// </summary>
	private SpriteContainer.SpriteMountInfo markerRightMount;
	private StringInfo gameModeDescString;
    private InterfaceButton leaderboardButton;
    /// <summary>
    /// The mode shown in mode select and started by PLAY. ShowGameHud and GameOverToNewGame also
    /// read it to choose between the dice and combo labels.
    /// </summary>
    private Game.GameMode selectedMode;
}
