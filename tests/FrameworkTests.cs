// The framework jobs the game's code builds on: sprite pool and animations, strings and fonts, tweens
// and easing, containers and buttons, the stacks and queues, IndexedCount, geometry, Audio2D.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class FrameworkTests
{
	/// <summary>
	/// Passes when the two points lie less than 0.01 apart, so positions that come out of float
	/// math in tweens and container scaling can still be checked.
	/// </summary>
	static void Near(Vector2 expected, Vector2 actual)
	{
		Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);
	}

	/// <summary>
	/// Reads the sprite's private meshUVs array and copies it, so a snapshot taken before Play
	/// keeps its values however the sprite's own array changes afterwards.
	/// </summary>
	static Vector2[] Uvs(SpriteData sprite)
	{
		return (Vector2[])((Vector2[])Play.Field(sprite, "meshUVs")).Clone();
	}

	/// <summary>
	/// Counts the sprites left in the manager's private freeSprites list, which shows sprites being
	/// taken from and given back to the pool.
	/// </summary>
	static int FreeSprites(SpriteManager manager)
	{
		return ((SortedSpriteList)typeof(SpriteManager).GetField("freeSprites", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager)).Count;
	}

	/// <summary>A touch that begins and ends at layout points (y down).</summary>
	static void Tap(Vector2 down, Vector2 up)
	{
		// Flips y against 768, so a layout point with y down becomes a touch position with y up:
		// layout (850, 125) touches at (850, 643). Each phase gets its own frame, so the press and
		// the release are seen separately.
		EngineHost.Touch(0, TouchPhase.Began, new Vector2(down.x, 768f - down.y));
		EngineHost.Frame();
		EngineHost.Touch(0, TouchPhase.Ended, new Vector2(up.x, 768f - up.y));
		EngineHost.Frame();
	}

	static object Audio(string method, params object[] args)
	{
		// Finds Audio2D by name and picks the public static overload whose parameter types match
		// the arguments' runtime types exactly, so callers must pass float and bool values, not
		// values that would merely convert.
		return typeof(Game).Assembly.GetType("Audio2D").GetMethod(method, BindingFlags.Public | BindingFlags.Static,
			args.Select(a => a.GetType()).ToArray()).Invoke(null, args);
	}

	[Fact]
	public void TheSpritePoolGrowsTakesSpritesBackAndAnimationsRestoreTheBaseFrame()
	{
		SpriteManager sprites = Play.Start().InterfaceSprites;
		int poolSize = (int)Play.Field(sprites, "spriteCount"), free = FreeSprites(sprites);
		// Taking one more sprite than are free forces the pool to grow by 5; one of the new
		// sprites is handed out, which leaves 4 free.
		SpriteData[] taken = Enumerable.Range(0, free + 1).Select(i => sprites.GetSprite(new Rect(0, 0, 32, 16))).ToArray();
		Assert.Equal(free + 1, taken.Distinct().Count());
		Assert.Equal(poolSize + 5, (int)Play.Field(sprites, "spriteCount"));
		Assert.Equal(4, FreeSprites(sprites));

		SpriteData released = null;
		// Dispose hands the sprite to OnSpriteReleased, hides it and puts it back on the free
		// list, so the free count goes from 4 to 5.
		taken[0].OnSpriteReleased += s => released = s;
		taken[0].Dispose();
		Assert.Same(taken[0], released);
		Assert.False(taken[0].Visible);
		Assert.Equal(5, FreeSprites(sprites));

		// 64x64 cells of a 4x2 sheet; frames 2 to 4 run on into the second row.
		SpriteAnimation anim = sprites.CreateAnimation(new Rect(0, 0, 256, 128), 4, 2, 2, 3, new Vector2(8, 8));
		// Four UVs are stored per frame. Frame 0 is cell 2, at x = 128 in a 1024-wide texture, so
		// its first UV is (0.125, 1). Index 8 starts frame 2, which is cell 4, the first cell of
		// the second row at y = 64, so v = 1 - 64/1024; index 10 is that frame's opposite corner.
		Near(new Vector2(128 / 1024f, 1f), anim.Animation[0]);
		Near(new Vector2(0f, 1 - 64 / 1024f), anim.Animation[8]);
		Near(new Vector2(64 / 1024f, 1 - 128 / 1024f), anim.Animation[10]);

		SpriteData sprite = taken[1];
		Vector2[] baseFrame = Uvs(sprite);
		Vector2 origin = sprite.Origin;
		int ends = 0;
		// Playing takes the 64x64 cell as BaseSize and the animation's (8, 8) as Origin, and shows
		// frame 0. The old size, origin and UVs come back when the animation ends.
		sprite.Play(anim, AnimationModifier.Forward, false, 30f, () => ends++);
		Assert.True(sprite.IsAnimating);
		Assert.Equal(new Vector2(64, 64), sprite.BaseSize);
		Assert.Equal(new Vector2(8, 8), sprite.Origin);
		Assert.Equal(anim.Animation.Take(4), Uvs(sprite));
		// Each PumpAnimation call moves on one frame here, even with no elapsed time: two calls
		// reach frame 2, and the third runs past the last frame, fires the end callback once and
		// restores the sprite.
		sprite.PumpAnimation(0f);
		sprite.PumpAnimation(0f);
		Assert.Equal(anim.Animation.Skip(8).Take(4), Uvs(sprite));
		sprite.PumpAnimation(0f);
		Assert.Equal(1, ends);
		Assert.False(sprite.IsAnimating);
		Assert.Equal(new Vector2(32, 16), sprite.BaseSize);
		Assert.Equal(origin, sprite.Origin);
		Assert.Equal(baseFrame, Uvs(sprite));

		// Reverse runs from the last frame to the first; an end callback can play the next animation.
		sprite.Play(anim, AnimationModifier.Reverse, false, 30f, () => { ends++; sprite.Play(anim); });
		Assert.Equal(anim.Animation.Skip(8).Take(4), Uvs(sprite));
		// Reverse shows frame 2 first and then frame 1. The third pump passes frame 0 and fires
		// the callback, whose Play(anim) restarts the animation forwards at frame 0, so the sprite
		// is still animating.
		sprite.PumpAnimation(0f);
		Assert.Equal(anim.Animation.Skip(4).Take(4), Uvs(sprite));
		sprite.PumpAnimation(0f);
		sprite.PumpAnimation(0f);
		Assert.Equal(2, ends);
		Assert.True(sprite.IsAnimating);
		Assert.Equal(anim.Animation.Take(4), Uvs(sprite));

		sprite.Play(anim);
		sprite.Stop();
		Assert.Equal(baseFrame, Uvs(sprite));
	}

	[Fact]
	public void StringsLayTheirGlyphsOutInLinesWrapAnchorAndHide()
	{
		FontManager fonts = Play.Start().InterfaceFonts;
		// 'A' is the 33rd cell of font 0 (24x32 cells, 42 to a row); font 1 has 40x52 cells.
		SpriteData a = fonts.CreateCharacter(0, 'A');
		Assert.Equal(new Vector2(24, 32), a.BaseSize);
		// Cell 32 in a row of 42 is row 0, column 32, so its left edge is 32 * 24 = 768 pixels
		// into the 1024-wide texture, at the top, where v = 1.
		Assert.Equal(new Vector2(768 / 1024f, 1f), Uvs(a)[0]);
		Assert.Equal(new Vector2(40, 52), fonts.CreateCharacter(1, '~').BaseSize);

		StringInfo text = fonts.CreateString("AB CD\nE", 0, TextAnchor.UpperLeft);
		text.Position = new Vector2(300, 200);
		Func<SpriteData[][]> lines = () => (SpriteData[][])Play.Field(text, "m_lines");
		// Each line keeps one slot per character, spaces included: "AB CD" gives 5 slots and "E"
		// gives 1, and the slot for the space holds no sprite.
		Assert.Equal(new[] { 5, 1 }, lines().Select(l => l.Length));
		Assert.Null(lines()[0][2]);
		Assert.Equal(new Vector2(300, 200), lines()[1][0].Position);
		// Glyphs advance 24 + 2, a space 5; lines are 32 high.
		Assert.Equal(new Vector2(-57, 0), lines()[0][3].Origin);
		Assert.Equal(new Vector2(0, -32), lines()[1][0].Origin);

		text.Anchor = TextAnchor.LowerRight;
		// Offsets are now taken from the bottom-right corner. Line one is 4 * 26 + 5 = 109 wide
		// and the block is 2 * 32 = 64 high, so 'A' gets (109, 64); 'E' is 26 wide and on the
		// bottom line, so it gets (26, 32).
		Assert.Equal(new Vector2(109, 64), lines()[0][0].Origin);
		Assert.Equal(new Vector2(26, 32), lines()[1][0].Origin);
		// A wider space and wider and taller spacing move the anchored glyphs by the new sizes.
		text.SpaceSize = 10;
		Assert.Equal(new Vector2(114, 64), lines()[0][0].Origin);
		text.Spacing = new Vector2(4, 8);
		Assert.Equal(new Vector2(122, 80), lines()[0][0].Origin);

		// "AB" takes 2 * 28 = 56, and adding the space and 'C' would pass 60, so the text wraps
		// into AB, CD and E while Text keeps the string as given.
		text.MaxLineWidth = 60;
		Assert.Equal("AB CD\nE", text.Text);
		Assert.Equal(new[] { 2, 2, 1 }, lines().Select(l => l.Length));

		int free = FreeSprites(fonts);
		// Hiding gives all five glyph sprites back to the pool and drops the line arrays. Showing
		// lays the text out again from the pool, with the wrap width still in force.
		text.Visible = false;
		Assert.Null(lines());
		Assert.Equal(free + 5, FreeSprites(fonts));
		text.Visible = true;
		Assert.Equal(3, lines().Length);
		Assert.Equal(free, FreeSprites(fonts));
		// A width of 0 turns wrapping off, which brings back the two lines the string itself
		// contains.
		text.MaxLineWidth = 0;
		Assert.Equal(new[] { 5, 1 }, lines().Select(l => l.Length));
	}

	[Fact]
	public void TweensRunAfterTheirDelayFinishOnceAndStopThroughTheirReference()
	{
		Game game = Play.Start();
		SpriteTweener tweener = game.GameTweener;
		SpriteData sprite = game.InterfaceSprites.GetSprite(new Rect(0, 0, 32, 32));
		SpriteTweenReference moving = new SpriteTweenReference();
		int finished = 0;
		float lastLerp = -1f;
		// Translate waits 0.1 and then runs for 0.2, linearly with Mode.None; the other three
		// tweens start at once and run for 0.2.
		tweener.Translate(sprite, new Vector2(0, 0), new Vector2(100, 50), 0.1f, 0.2f, Easing.Mode.None, () => finished++, moving);
		tweener.Color(sprite, Color.red, 0.2f, Easing.Mode.EaseInQuad, null);
		tweener.Scale(sprite, 1f, 2f, 0.2f, Easing.Mode.EaseOutQuad, null);
		tweener.Custom(0f, 0.2f, null, null, lerp => lastLerp = lerp);
		// Custom reports its start value as soon as it is created, before any Pump.
		Assert.Equal(0f, lastLerp);
		Assert.True(moving.IsActive);

		tweener.Pump(0.1f);
		// After 0.1 the translate is still in its delay, so the sprite has not moved, while the
		// custom tween is halfway through.
		Near(Vector2.zero, sprite.Position);
		Assert.Equal(0.5f, lastLerp, 3);
		tweener.Pump(0.1f);
		// 0.1 into its 0.2 run, the translate is halfway at (50, 25); the tweens with no delay
		// have reached their ends.
		Near(new Vector2(50, 25), sprite.Position);
		Assert.Equal(Color.red, sprite.Color);
		Near(new Vector2(2, 2), sprite.Scale);
		Assert.Equal(1f, lastLerp);
		tweener.Pump(0.1f);
		Near(new Vector2(100, 50), sprite.Position);
		// The translate reaches its end on this pump, but its callback fires only on the next one,
		// which also makes the reference inactive and frees the slot.
		Assert.Equal(0, finished);
		tweener.Pump(0.1f);
		Assert.Equal(1, finished);
		Assert.False(moving.IsActive);
		Assert.Equal(0, tweener.ActiveTweenCount);

		// This overload starts from the sprite's current position, (100, 50). Halfway through it
		// stands at (150, 25) when Stop removes it and returns true; later pumps don't move it,
		// and its callback never fires.
		tweener.Translate(sprite, new Vector2(200, 0), 0.2f, Easing.Mode.None, () => finished++, moving);
		tweener.Pump(0.1f);
		Assert.True(moving.Stop());
		Assert.False(moving.IsActive);
		Assert.Equal(0, tweener.ActiveTweenCount);
		tweener.Pump(0.2f);
		tweener.Pump(0.2f);
		Near(new Vector2(150, 25), sprite.Position);
		Assert.Equal(1, finished);

		// A finish callback that starts a tween in the slot just freed: the new tween's callback fires too.
		SpriteTweener single = new SpriteTweener(1);
		single.Custom(0f, 0.1f, () => single.Custom(0f, 0.1f, () => finished++, null, lerp => { }), null, lerp => { });
		for (int i = 0; i < 4; i++)
			single.Pump(0.2f);
		// The outer callback adds nothing, so finished goes from 1 to 2 only through the inner
		// tween's callback: the tween started inside the callback ran in the single slot.
		Assert.Equal(2, finished);

		foreach (Easing.Mode mode in Enum.GetValues(typeof(Easing.Mode)))
		{
			// For every mode, t = 0 must give the start (2), and t = 1 the start plus the change
			// (2 + 8 = 10).
			Assert.True(Math.Abs(Easing.Ease(mode, 2f, 8f, 0f) - 2f) < 0.01f, mode + " does not start at the start");
			Assert.True(Math.Abs(Easing.Ease(mode, 2f, 8f, 1f) - 10f) < 0.01f, mode + " does not end at start + change");
		}
	}

	[Fact]
	public void ContainersMoveTheirSpritesAndButtonsFireOnlyWhenReleasedInside()
	{
		Game game = Play.Start();
		SpriteManager sprites = game.InterfaceSprites;
		SpriteData left = sprites.GetSprite(new Rect(0, 0, 10, 10)), right = sprites.GetSprite(new Rect(0, 0, 10, 10));
		left.Position = new Vector2(100, 100);
		right.Position = new Vector2(120, 100);
		SpriteContainer group = new SpriteContainer();
		group.Add(left);
		group.Add(right);
		group.Position = new Vector2(200, 200);
		// Moving the container adds its position to each sprite's: (120, 100) + (200, 200) = (320,
		// 300).
		Near(new Vector2(320, 300), right.Position);
		group.Scale = new Vector2(2, 2);
		// Scaling by 2 scales the sprites' offsets as well as the sprites: (120, 100) * 2 + (200,
		// 200) = (440, 400).
		Near(new Vector2(440, 400), right.Position);
		Near(new Vector2(2, 2), right.Scale);
		group.Color = new Color(1, 1, 1, 0.5f);
		group.Visible = false;
		Assert.Equal(0.5f, left.Color.a);
		Assert.False(left.Visible || right.Visible);

		// A plain button inside a container that moves it, a scaling button and a toggle.
		InterfaceButton plain = new InterfaceButton(sprites.GetSprite(new Rect(0, 0, 100, 50)), null, null);
		plain.Position = new Vector2(600, 100);
		InterfaceContainer panel = new InterfaceContainer();
		panel.AddComponent((InterfaceComponent)plain);
		// The panel's (200, 0) moves the plain button from (600, 100) to (800, 100), where the
		// taps at (850, 125) hit it.
		panel.Position = new Vector2(200, 0);
		InterfaceButtonScale scaling = new InterfaceButtonScale(sprites.GetSprite(new Rect(0, 0, 100, 50)), null, 0.5f);
		scaling.Position = new Vector2(800, 200);
		SpriteAnimation states = sprites.CreateAnimation(new Rect(0, 0, 200, 50), 2, 1, 0, 2, Vector2.zero);
		SpriteData toggleSprite = sprites.GetSprite(new Rect(0, 0, 100, 50));
		InterfaceButtonScaleToggle toggle = new InterfaceButtonScaleToggle(toggleSprite, states, null, 0f);
		toggle.Position = new Vector2(800, 300);
		int plainFired = 0, scalingFired = 0;
		bool? toggled = null;
		plain.OnReleasedInside += () => plainFired++;
		scaling.OnReleasedInside += () => scalingFired++;
		toggle.OnToggled += on => toggled = on;
		game.Components.AddComponent(panel);
		game.Components.AddComponent(scaling);
		game.Components.AddComponent(toggle);
		EngineHost.Frame();

		Tap(new Vector2(850, 125), new Vector2(850, 125));
		// This press is released outside the button, so it does not fire and the count stays at 1.
		Tap(new Vector2(850, 125), new Vector2(1000, 20));
		Assert.Equal(1, plainFired);
		// A sixth finger has no slot and is ignored while the first one presses the button.
		int errors = EngineHost.Errors.Count;
		// Touch id 5 is the sixth finger. It is held through a full tap by finger 0, yet the
		// button still fires once more and no error is logged.
		EngineHost.Touch(5, TouchPhase.Began, new Vector2(20, 20));
		Tap(new Vector2(850, 125), new Vector2(850, 125));
		EngineHost.Touch(5, TouchPhase.Ended, new Vector2(20, 20));
		EngineHost.Frame();
		Assert.Equal(2, plainFired);
		Assert.Equal(errors, EngineHost.Errors.Count);

		EngineHost.Touch(0, TouchPhase.Began, new Vector2(850, 768 - 225));
		EngineHost.Frame();
		// While it is held, the scaling button grows by its 0.5 to 1.5; on release it goes back to
		// 1 and fires.
		Near(new Vector2(1.5f, 1.5f), scaling.Scale);
		EngineHost.Touch(0, TouchPhase.Ended, new Vector2(850, 768 - 225));
		EngineHost.Frame();
		Near(new Vector2(1, 1), scaling.Scale);
		Assert.Equal(1, scalingFired);

		Tap(new Vector2(850, 325), new Vector2(1000, 20));
		// Released outside, the toggle does not change. Released inside, it turns on, reports true
		// and shows the second cell of the two-cell states animation.
		Assert.Null(toggled);
		Tap(new Vector2(850, 325), new Vector2(850, 325));
		Assert.True(toggle.IsToggled);
		Assert.Equal(true, toggled);
		Assert.Equal(states.Animation.Skip(4).Take(4), Uvs(toggleSprite));

		// A sword placed before its label is set: the label ends 10 left of the blade.
		VSKatanaButton sword = new VSKatanaButton(sprites, game.GameTweener);
		sword.Position = new Vector2(355, 0);
		sword.ChangeTextSprite(new Rect(521, 181, 131, 20));
		SpriteData label = (SpriteData)Play.Field(sword, "textSprite");
		// The label is set after the sword has been moved, and its right edge (x plus width) must
		// still land 10 left of the blade's x.
		Assert.Equal(((SpriteData)Play.Field(sword, "bladeSprite")).Position.x - 10, label.Position.x + label.Size.x, 3);
	}

	[Fact]
	public void TheStacksQueuesAndListsKeepTheirItemsInOrderAsTheyGrow()
	{
		Game game = Play.Start();
		// The four growable stacks: eleven pushes pass the first ten slots.
		void Stack<T>(Action<T> push, Func<T> pop, Func<int, T> at, Func<int> count, Action clear, Func<int, T> item)
		{
			for (int i = 0; i < 11; i++)
				push(item(i));
			// The eleventh push needs a slot beyond the first ten, and the earlier items must
			// survive the growth: the bottom is still item 0, and after 10 is popped the top is 9.
			Assert.Equal(11, count());
			Assert.Equal(item(0), at(0));
			Assert.Equal(item(10), pop());
			Assert.Equal(item(9), at(count() - 1));
			clear();
			Assert.Equal(0, count());
		}
		SimpleStack simple = new SimpleStack();
		// SimpleStack holds objects, so the ints are boxed and compared by value.
		Stack<object>(simple.Push, simple.Pop, i => simple[i], () => simple.Count, simple.Clear, i => i);
		Splatter[] splatters = Enumerable.Range(0, 11).Select(i => new Splatter()).ToArray();
		SplatterStack splatter = new SplatterStack();
		Stack(splatter.Push, splatter.Pop, i => splatter[i], () => splatter.Count, splatter.Clear, i => splatters[i]);
		SliceableObjectStack objects = new SliceableObjectStack();
		Stack(objects.Push, objects.Pop, i => objects[i], () => objects.Count, objects.Clear, i => Play.Pool[i]);
		InterfaceComponent[] components = Enumerable.Range(0, 11).Select(i => new InterfaceCollection()).ToArray();
		InterfaceComponentList list = new InterfaceComponentList();
		Stack(list.Push, list.Pop, i => list[i], () => list.Count, list.Clear, i => components[i]);

		SpriteData[] sprites = Enumerable.Range(0, 7).Select(i => game.InterfaceSprites.GetSprite(new Rect(0, 0, 8, 8))).ToArray();
		SpriteQueue queue = new SpriteQueue();
		for (int i = 0; i < 3; i++)
			queue.Enqueue(sprites[i]);
		Assert.Same(sprites[0], queue.Dequeue());
		// These wrap round the end of the first five slots, then the queue grows.
		for (int i = 3; i < 7; i++)
			queue.Enqueue(sprites[i]);
		// The one item left after the first dequeue plus four more makes 6, and they come out in
		// the order they went in. After that the queue is empty, and one more Dequeue throws.
		Assert.Equal(6, queue.Count);
		Assert.Equal(sprites.Skip(1), Enumerable.Range(0, 6).Select(i => queue.Dequeue()));
		Assert.Throws<InvalidOperationException>(() => queue.Dequeue());

		SortedSpriteList sorted = new SortedSpriteList();
		int[] orders = { 500, 200, 800, 100, 300 };
		for (int i = 0; i < 5; i++)
		{
			sprites[i].Order = orders[i];
			sorted.Push(sprites[i]);
		}
		Assert.Same(sprites[0], sorted.Get());
		// GetLast takes the highest Order (800, sprites[2]), and each GetFirst takes the lowest
		// one left: 100, 200, then 300. Every call removes its sprite, so five calls leave the
		// list empty.
		Assert.Same(sprites[2], sorted.GetLast());
		Assert.Equal(new float[] { 100, 200, 300 }, Enumerable.Range(0, 3).Select(i => sorted.GetFirst().Order));
		Assert.Equal(0, sorted.Count);
		Assert.False(sorted.HasSprites);

		ObjectEventQueue events = new ObjectEventQueue(3);
		for (int id = 1; id <= 4; id++)
			events.RecordEvent(id);
		// With room for 3, recording 4 ids drops the oldest, 1, and FromFront(0) is the newest.
		Assert.Equal(new[] { 4, 3, 2 }, Enumerable.Range(0, 3).Select(events.FromFront));
		events.Clear();
		events.RecordEvent(7);
		Assert.Equal(7, events.FromFront(0));
	}

	[Fact]
	public void IndexedCountAddsUpPerKeyClearsAndRoundTripsThroughAString()
	{
		IndexedCount counts = new IndexedCount();
		for (int key = 0; key < 12; key++)
			counts.Add(key * 10, key);
		// Key 30 already holds 3, so adding 5 makes 8 without a new key. Key 0 is counted even
		// though its value is 0, which gives 12 keys.
		counts.Add(30, 5);
		Assert.Equal(12, counts.Count);
		Assert.Equal(8, counts[30]);
		Assert.Equal(0, counts[35]);

		// The round trip keeps keys and values in the same order; only the first 12 entries of
		// each are compared.
		IndexedCount copy = IndexedCount.FromString(counts.Serialize());
		Assert.Equal(12, copy.Count);
		Assert.Equal(counts.Indexes.Take(12), copy.Indexes.Take(12));
		Assert.Equal(counts.Values.Take(12), copy.Values.Take(12));
		// This five-byte payload gives an empty count rather than an exception.
		Assert.Equal(0, IndexedCount.FromString(Convert.ToBase64String(new byte[] { 9, 0, 0, 0, 1 })).Count);

		counts.Clear(30);
		Assert.Equal(0, counts[30]);
		// Clear(key) sets that value to 0 but keeps the key, so Count stays 12; Clear() removes
		// every key.
		Assert.Equal(12, counts.Count);
		counts.Clear();
		Assert.Equal(0, counts.Count);
		Assert.Equal(0, counts[110]);
	}

	[Fact]
	public void BoxesSpheresAndAnglesAnswerTheirGeometryQuestions()
	{
		AABB box = new AABB(new Vector2(5, 5), 2f);
		// Taking 2 as the half-size, the box spans 3 to 7 on each axis. A box with the same centre
		// and size fits inside it; one shifted by 1 does not.
		Assert.True(box.Contains(new AABB(new Vector2(5, 5), new Vector2(2, 2))));
		Assert.False(box.Contains(new AABB(new Vector2(6, 5), 2f)));
		// The box at x = 9 spans 7 to 11 and touches at 7, which counts as intersecting. At 9.1
		// there is a 0.1 gap, and the box at y = -0.1 ends at 1.9, short of 3.
		Assert.True(box.Intersects(new AABB(new Vector2(9, 5), 2f)));
		Assert.False(box.Intersects(new AABB(new Vector2(9.1f, 5), 2f)));
		Assert.False(box.Intersects(new AABB(new Vector2(5, -0.1f), 2f)));

		CollisionSphere a = new CollisionSphere { Radius = 10, WorldPosition = Vector3.zero };
		CollisionSphere b = new CollisionSphere { Radius = 5, WorldPosition = new Vector3(12, 5, 100) };
		Vector2 direction;
		// Only x and y are used: the centres are sqrt(144 + 25) = 13 apart, less than 10 + 5, and
		// the direction is the unit vector from b towards a.
		Assert.True(a.Collide(b, out direction));
		Near(new Vector2(-12, -5) / 13f, direction);
		Assert.True(a.Collide(b));
		// Centres exactly 20 apart with radii of 10 and 10 only touch, and that is not a
		// collision.
		Assert.False(a.Collide(new CollisionSphere { Radius = 10, WorldPosition = new Vector3(20, 0, 0) }));

		Vector2 from = Vector2.zero, to = new Vector2(10, 0);
		// Beyond the segment's ends the distance is to the nearer end: (-3, 4) is 5 from (0, 0),
		// and (13, 4) is 5 from (10, 0), not the 4 to the line.
		Assert.Equal(3f, MathHelper.DistanceBetweenPointAndLineSegment(new Vector2(5, 3), from, to), 4);
		Assert.Equal(5f, MathHelper.DistanceBetweenPointAndLineSegment(new Vector2(-3, 4), from, to), 4);
		Assert.Equal(5f, MathHelper.DistanceBetweenPointAndLineSegment(new Vector2(13, 4), from, to), 4);

		// Angles wrap around zero: 3π/2 becomes -π/2, and -3π/2 becomes π/2.
		Assert.Equal(-MathHelper.HalfPi, MathHelper.WrapAnglePi(3 * MathHelper.HalfPi), 4);
		Assert.Equal(MathHelper.HalfPi, MathHelper.WrapAnglePi(-3 * MathHelper.HalfPi), 4);
		// Facing (0, 1) from the origin needs π/2 from angle 0. A turn limit of 0.5 stops at 0.5,
		// and a limit of 3 reaches π/2 without overshooting.
		Assert.Equal(0.5f, MathHelper.TurnToFace(Vector2.zero, new Vector2(0, 1), 0f, 0.5f), 4);
		Assert.Equal(MathHelper.HalfPi, MathHelper.TurnToFace(Vector2.zero, new Vector2(0, 1), 0f, 3f), 4);
		// The short way round from 3 to -3 crosses pi.
		Assert.Equal(-3f, MathHelper.TurnToFace(3f, -3f, 1f), 4);
	}

	[Fact]
	public void Audio2DPlaysOnFreeChannelsFadesAndFollowsTheUserSettings()
	{
		Play.Start();
		// 22050 samples at 22050 Hz make a clip one second long.
		AudioClip clip = AudioClip.Create("blip", 22050, 1, 22050, false, false);
		Audio("StopSounds");
		UserSettings.EnableSound = true;
		UserSettings.EnableMusic = true;
		object[] blip = { clip, 1f, 1f, false };
		// blip is passed as the params array itself. Four sounds take four distinct playing
		// channels, and a fifth gets null because no channel is free.
		AudioSource[] channels = Enumerable.Range(0, 4).Select(i => (AudioSource)Audio("PlaySound", blip)).ToArray();
		Assert.Equal(4, channels.Distinct().Count(c => c != null && c.isPlaying));
		Assert.Null(Audio("PlaySound", blip));
		// After 1.1 seconds the one-second sounds have ended, which frees a channel for the
		// looping sound.
		EngineHost.RunSeconds(1.1f);
		AudioSource looping = (AudioSource)Audio("PlaySound", clip, 1f, 1f, true);
		Assert.NotNull(looping);

		Audio("FadeStop", looping, 0.2f);
		EngineHost.Frame();
		// One frame into a 0.2-second fade the sound still plays at a volume between 0 and 1; 0.3
		// seconds later it has stopped.
		Assert.True(looping.isPlaying && looping.volume > 0f && looping.volume < 1f);
		EngineHost.RunSeconds(0.3f);
		Assert.False(looping.isPlaying);

		UserSettings.EnableSound = false;
		// Turning sound off stores 0 under enableSound in PlayerPrefs and makes PlaySound return
		// null.
		Assert.Equal(0, PlayerPrefs.GetInt("enableSound", 1));
		Assert.Null(Audio("PlaySound", blip));
		UserSettings.EnableSound = true;

		// The music plays on its own source, which is found by its GameObject's name.
		AudioSource music = EngineHost.FindAll<AudioSource>().First(s => s.gameObject.name == "Audio2D Music");
		Assert.True(music.isPlaying);
		Audio("PauseMusic");
		Assert.False(music.isPlaying);
		Audio("ResumeMusic");
		Assert.True(music.isPlaying);
		Audio("PlayMusic", clip, 0.5f, 1f);
		Assert.Same(clip, music.clip);
		Assert.Equal(0.5f, music.volume);
		UserSettings.EnableMusic = false;
		// Turning music off sets its volume to 0; turning it back on sets it to 1, not to the 0.5
		// given to PlayMusic.
		Assert.Equal(0f, music.volume);
		UserSettings.EnableMusic = true;
		Assert.Equal(1f, music.volume);
	}
}
