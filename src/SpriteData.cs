/*
 * Each instance drives one quad sprite drawn through its own GameObject and Mesh, handed out and
 * reclaimed by a SpriteManager. Property setters store size, origin, scale, color, order and
 * effects and raise NeedsUpdate, usually with the manager's needsUpdate. The manager's LateUpdate
 * then calls CalculateVertices, which rebuilds the four corners, pushes them into the mesh and
 * places the object through the manager's child camera. Position and Scale are kept multiplied by
 * Constants.ScreenXScale/ScreenYScale and divided back on read. Play, PumpAnimation and Stop swap
 * UVs frame by frame, saving the base size and origin on Play and restoring them, with the root
 * frame, on Stop.
 */
using UnityEngine;

public class SpriteData : ISprite {
	
	//**********************************************************************
	#region Events

	public event SpriteReleasedDelegate OnSpriteReleased;

	//**********************************************************************
	public void Release()
	{
		// Raised by the manager's ReleaseSprite after the sprite is back in the free list, stopped
		// and hidden.
		if(OnSpriteReleased != null) OnSpriteReleased(this);	
	}

	#endregion
		
	//**********************************************************************
	#region Public Variables

	public GameObject gObject;
	
    public SpriteEffects Effects { 
        get { return spriteEffects; } 
        set
        {
            spriteEffects = value;
			// Hidden sprites are not flagged; the flip is applied whenever CalculateVertices next
			// runs.
			if (m_visible) NeedsUpdate = true;
        }
    }	
	
	/// <summary>
	/// The stored value is in scaled screen units: with a ScreenXScale of 2, setting x to 10 stores
	/// 20, and reading returns 10 again.
	/// </summary>
	public Vector2 Position {
		get { return Vector2.right * (position.x / Constants.ScreenXScale) + Vector2.up * (position.y / Constants.ScreenYScale); }
		set { 
			position = Vector2.right * value.x * Constants.ScreenXScale + Vector2.up * value.y * Constants.ScreenYScale; 
			// Needs the manager's child named "Camera"; without it only the stored value changes,
			// and CalculateVertices, which uses the same lookup, places the object later.
			if(parent.transform.FindChild("Camera") != null)
			{
				// Y is flipped against the camera's pixel height so positions count down from the
				// top edge: with a pixelHeight of 480, a stored (100, 50) becomes screen point
				// (100, 430). Only x and y of the world point are used, so z stays 0.
				Vector3 cameraPoint = parent.transform.FindChild("Camera").camera.ScreenToWorldPoint(Vector2.up * parent.transform.FindChild("Camera").camera.pixelHeight + (Vector2.right * position.x + Vector2.up * (position.y * -1)));			
				gObject.transform.position = Vector3.right * cameraPoint.x + Vector3.up * cameraPoint.y;
			}
		}
	}

    /// <summary>
    /// The origin is in unscaled base-size pixels; the scaled copy used for the corners is
    /// recomputed here and whenever the scale changes.
    /// </summary>
    public Vector2 Origin {
		get { return m_base_origin; }
		set {
            m_base_origin = value;
            m_scaled_origin.x = m_scale.x * m_base_origin.x;
            m_scaled_origin.y = m_scale.y * m_base_origin.y;
            if (m_visible) 
            {
                NeedsUpdate = true;
                parent.needsUpdate = true;
            }
        }
    }

    /// <summary>
    /// For a base size of 64 x 32 this puts the pivot at (32, 16); going through Origin keeps the
    /// scaled origin and the update flags in step.
    /// </summary>
    public void OriginCenter() {
        m_base_origin.x = m_base_size.x * 0.5f;
        m_base_origin.y = m_base_size.y * 0.5f;
        Origin = m_base_origin;
    }
	
	/// <summary>
	/// Puts the pivot at the middle of the right edge, e.g. (64, 16) for a 64 x 32 base size.
	/// </summary>
	public void OriginRight()
	{
		m_base_origin.x = m_base_size.x;
		m_base_origin.y = m_base_size.y * 0.5f;
        Origin = m_base_origin;
	}

    public bool Visible {
        get { return m_visible; }
        set {
            // Flags only on a real change, so repeated assignments of the same value cost nothing;
            // CalculateVertices moves a hidden sprite off-screen rather than removing it.
            if (value != m_visible)
            {
                m_visible = value; 
                NeedsUpdate = true;
                parent.needsUpdate = true;
            }
        }
    }

    public Color Color {
        get { return m_color; }
        set {
            
            m_color = value;
            // Colors are written into the per-vertex array now but reach the mesh only in
            // CalculateVertices.
            meshColors[indexTopLeft] = m_color;
            meshColors[indexTopRight] = m_color;
            meshColors[indexBottomRight] = m_color;
            meshColors[indexBottomLeft] = m_color;

            if (m_visible) 
            {
                NeedsUpdate = true;
                parent.needsUpdate = true;
            }
        }
    }

    /// <summary>
    /// Order becomes the z of all four corners; the manager gives each pooled sprite its pool index
    /// as a distinct starting order.
    /// </summary>
    public float Order {
        get { return order; }
        set {
            if (order != value) {
                order = value;
                if (m_visible)
                {
                    NeedsUpdate = true;
                    parent.needsUpdate = true;
                }
            }
        }
    }

    /// <summary>
    /// m_scale holds the factor already multiplied by the screen scale, so the getter divides it
    /// back out.
    /// </summary>
    public Vector2 Scale {
        get { return Vector2.right * ((m_scale.x) / Constants.ScreenXScale) + Vector2.up * ((m_scale.y / Constants.ScreenYScale)); }
        set 
        {
            m_scale.x = value.x * Constants.ScreenXScale;
            m_scale.y = value.y * Constants.ScreenYScale;
            // Size and origin are both rescaled so the pivot stays at the same relative point of
            // the quad: a base size of 10 and a base origin of 5 at a stored scale of 3 give 30
            // and 15.
            m_scaled_size.x = m_base_size.x * m_scale.x;
            m_scaled_size.y = m_base_size.y * m_scale.y;
            m_scaled_origin.x = m_scale.x * m_base_origin.x;
            m_scaled_origin.y = m_scale.y * m_base_origin.y;
            if (m_visible) 
            {
                NeedsUpdate = true;
                parent.needsUpdate = true;
            }
        }
    }

    /// <summary>
    /// Same as setting Scale to (scale, scale); GetSprite calls it with 1 to reset a reused sprite.
    /// </summary>
    public void SetScale(float scale)
    {
        m_scale.x = scale * Constants.ScreenXScale;
        m_scale.y = scale * Constants.ScreenYScale;
        m_scaled_size.x = m_base_size.x * m_scale.x;
        m_scaled_size.y = m_base_size.y * m_scale.y;
        m_scaled_origin.x = m_scale.x * m_base_origin.x;
        m_scaled_origin.y = m_scale.y * m_base_origin.y;
        if (m_visible) 
        {
            NeedsUpdate = true;
            parent.needsUpdate = true;
        }
    }

    public Vector2 Size {
        get { return Vector2.right * (m_scaled_size.x / Constants.ScreenXScale) + Vector2.up * ((m_scaled_size.y / Constants.ScreenYScale)); }
        // Turns a wanted size into a scale relative to the base size, e.g. 128 wide over a 64 base
        // gives an x scale of 2; a zero base size has no finite result.
        set { 
            Scale = new Vector2(value.x / (m_base_size.x), value.y / (m_base_size.y));
        }
    }

    public Vector2 BaseSize
    {
        get { return m_base_size; }
    }

    /// <summary>
    /// Keeps the current scale and recomputes only the scaled size; the origin is left as is.
    /// </summary>
    public void SetBaseSize(Vector2 size)
    {
        m_base_size = size;
        m_scaled_size.x = m_base_size.x * m_scale.x;
        m_scaled_size.y = m_base_size.y * m_scale.y;
        if (m_visible) 
        {
            NeedsUpdate = true;
            parent.needsUpdate = true;
        }

    }
    /// <summary>
    /// Unlike the Origin property, this sets no update flag; Play and Stop pair it with
    /// SetBaseSize, which does.
    /// </summary>
    public void SetBaseOrigin(Vector2 origin)
    {
        m_base_origin = origin;
        m_scaled_origin.x = m_scale.x * m_base_origin.x;
        m_scaled_origin.y = m_scale.y * m_base_origin.y;
    }


    /// <summary>
    /// Applied to the transform at once, not deferred to CalculateVertices.
    /// </summary>
    public float Rotation {
        get { return m_rotation; }
        set {
            m_rotation = value;
            // Rotation is in radians; Rad2Deg converts to the degrees that Quaternion.Euler
            // expects.
            gObject.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * m_rotation);
        }
    }

    public void Rotate(float change)
    {
        // Keeps the angle in [0, 2π): 6.0 plus 0.5 gives 6.5, which is reduced once by TwoPi to
        // about 0.217.
        m_rotation += change;
        while (m_rotation >= MathHelper.TwoPi) m_rotation -= MathHelper.TwoPi;
        while (m_rotation < 0) m_rotation += MathHelper.TwoPi; 
        gObject.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * m_rotation);
    }

    /// <summary>
    /// Corner offsets from the pivot as CalculateVertices last computed them, in mesh space before
    /// rotation and position.
    /// </summary>
    public Vector3 TopLeft {
        get { return m_top_left; }
    }
    public Vector3 TopRight {
        get { return m_top_right; }
    }
    public Vector3 BottomRight {
        get { return m_bottom_right; }
    }
    public Vector3 BottomLeft {
        get { return m_bottom_left; }
    }
	
	/// <summary>
	/// Corner value for hidden sprites, far outside the screen area that the manager's camera
	/// shows.
	/// </summary>
	private static Vector3 C_RESET_VERT = new Vector3(-1000.0f, -1000.0f, 0.0f);

	public bool IsAnimating { get { return m_animation_playing; } }
	
	#endregion
	
	//**********************************************************************
	#region Members

	public bool NeedsUpdate = true;

	/// <summary>
	/// Each sprite owns its mesh; CalculateVertices assigns it to the sprite's own MeshFilter.
	/// </summary>
	private Mesh mesh = new Mesh();
	private int[] indices = new int[6];
		
	#endregion
	
	//**********************************************************************
	#region Private Variables

    private Vector2 position = Vector2.zero;
    private bool m_visible;
    private Vector2 m_base_origin = Vector2.zero;
    private Vector2 m_scaled_origin = Vector2.zero;
    private Color m_color;
    private float order;
    private Vector2 m_base_size;
    /// <summary>
    /// Starts at a scale of 1, expressed in screen-scaled units.
    /// </summary>
    private Vector2 m_scale = new Vector2(1.0f * Constants.ScreenXScale, 1.0f * Constants.ScreenYScale);
    private Vector2 m_scaled_size;
    private float m_rotation; 
    private SpriteEffects spriteEffects;

    /// <summary>
    /// UVs of the sprite's static image; Stop restores them after an animation.
    /// </summary>
    private Vector2[] rootFrame; 

    /// <summary>
    /// Slots in this sprite's four-element arrays; the manager passes 0, 1, 2, 3.
    /// </summary>
    private int indexTopLeft;
    private int indexTopRight;
    private int indexBottomRight;
    private int indexBottomLeft;

    private Vector3[] meshVertices;
    private Vector2[] meshUVs;
    private Color[] meshColors;

    private Vector3 m_top_left = Vector2.zero;
    private Vector3 m_top_right = Vector2.zero;
    private Vector3 m_bottom_right = Vector2.zero;
    private Vector3 m_bottom_left = Vector2.zero;	
	
	private SpriteManager parent;
	
	//animation
	private float m_time_per_frame;
    private float m_frame_time;
	private int m_frame_index;
    private bool m_animation_playing;
    private SpriteAnimation m_current_animation;
    private AnimationModifier m_animation_modifier;
    private SpriteAnimationCallback m_animation_callback;
    private bool m_loop_animation;

    //sizes saved on Play() calls and restored on Stop()
    private Vector2 sizeBeforeAnimation;
    private Vector2 originBeforeAnimation;
	
	#endregion
	
	//**********************************************************************
	#region Initialization

    public SpriteData() { }
    /// <summary>
    /// The manager creates every pooled sprite with this overload and sets gObject right after; p
    /// must not be null for the setters that touch the manager.
    /// </summary>
    public SpriteData(int tl, int tr, int br, int bl, Vector3[] mv, Vector2[] muv, Color[] mc, SpriteManager p) { 
    
        parent = p;

        indexTopLeft = tl;
        indexTopRight = tr;
        indexBottomRight = br;
        indexBottomLeft = bl;

        meshVertices = new Vector3[4];
        meshUVs = new Vector2[4];
        meshColors = new Color[4];

        // Two triangles sharing the top-left to bottom-right diagonal: (TL, BR, TR) and (TL, BL,
        // BR).
        indices[0] = 0;
        indices[1] = 2;
        indices[2] = 1;
        indices[3] = 0;
        indices[4] = 3;
        indices[5] = 2;

        mesh.vertices = meshVertices;
        UpdateReferences(mv, muv, mc);
        // m_visible already starts false, so this sets no flag; Color then fills all four vertex
        // colors with white.
        Visible = false;
        Color = Color.white;
    }

    public void UpdateReferences(Vector3[] mv, Vector2[] muv, Color[] mc) {
    }

    #endregion

	//**********************************************************************
	#region Public Methods

    public void Setup(float width, float height) {
        // Width and height are texture pixels; the scaled size uses the current scale.
        m_base_size = new Vector2(width, height);
        m_scaled_size = new Vector2(width * m_scale.x, height * m_scale.y);
        if (Visible) 
        {
            NeedsUpdate = true;
            parent.needsUpdate = true;
        }
    }

	public void SetupBaseFrame(float xMin, float yMin, float xMax, float yMax) {

        // The corner order matches UpdateUV: top-left, top-right, bottom-right, bottom-left.
        rootFrame = new Vector2[] { new Vector2(xMin, yMin), new Vector2(xMax, yMin), new Vector2(xMax, yMax), new Vector2(xMin, yMax) };
        UpdateUV(rootFrame);
	}

    public void SetupBaseFrame(Vector2[] frame) {
        rootFrame = frame;
        UpdateUV(rootFrame);
    }

    /// <summary>
    /// Expects at least four entries; the UVs reach the mesh at once, without waiting for
    /// CalculateVertices.
    /// </summary>
    public void UpdateUV(Vector2[] uvs) {
        meshUVs[indexTopLeft] = uvs[0];
        meshUVs[indexTopRight] = uvs[1];
        meshUVs[indexBottomRight] = uvs[2];
        meshUVs[indexBottomLeft] = uvs[3];
        mesh.uv = meshUVs;
    }

    public bool Play(SpriteAnimation name) { return Play(name, AnimationModifier.Forward, false, 30.0f, null); }
    public bool Play(SpriteAnimation animName, AnimationModifier mod, bool loop, float fps) { return Play(animName, mod, loop, fps, null); }
    public bool Play(SpriteAnimation animName, AnimationModifier mod, bool loop, float fps, SpriteAnimationCallback endResponse)
    {
        // Stopping first restores the size and origin of any running animation, so the values
        // saved next are the sprite's own and not those of a previous animation.
        Stop();

        this.sizeBeforeAnimation = m_base_size;
        this.originBeforeAnimation = m_base_origin;
        
        SetBaseOrigin(animName.Origin);
        SetBaseSize(animName.FrameSize);
        
        // At the default 30 fps each frame lasts about 0.033 seconds.
        m_time_per_frame = 1.0f / fps;
        // Reverse starts at the last frame and counts down to the first.
        m_frame_index = mod == AnimationModifier.Reverse ? animName.FrameCount - 1 : 0;
        // The first frame is shown for one full period before PumpAnimation advances.
        m_frame_time = m_time_per_frame;
        m_animation_modifier = mod;
        m_current_animation = animName;
        m_current_animation.SelectFrame(m_frame_index);
        UpdateUV(m_current_animation.Frame);
        m_loop_animation = loop;

        m_animation_playing = true;

        m_animation_callback = endResponse;

        // Returns true in every case.
        return true;
    }

    public void Stop()
    {
        // A ForwardFreezeLast animation that has ended is no longer playing but still shows its
        // last frame and frame size, so it also has to be restored here. Resetting the modifier to
        // Forward makes a second Stop do nothing.
        if (m_animation_playing || m_animation_modifier == AnimationModifier.ForwardFreezeLast)
        {
            m_animation_playing = false;
            m_animation_modifier = AnimationModifier.Forward;
            SetBaseSize(sizeBeforeAnimation);
            SetBaseOrigin(originBeforeAnimation);
            UpdateUV(rootFrame);
        }
    }

    public void PumpAnimation(float time) {

		if (!m_animation_playing)
			return;
		
		// Counts down with Unity's frame delta. At most one frame advances per call, and the timer
		// restarts at a full period rather than carrying over the excess.
		m_frame_time -= Time.deltaTime;
        if (m_frame_time <= 0)
        {
		
            switch (m_animation_modifier)
            {
	            case AnimationModifier.Forward:
                case AnimationModifier.ForwardFreezeLast:
		            m_frame_index++;
		            if (m_frame_index >= m_current_animation.FrameCount)
		            {
                        // The callback runs at every end of the sequence, including each wrap of a
                        // looping animation; a non-looping one has stopped first, so the callback
                        // may play the next animation.
                        if (!m_loop_animation)
                        {
                            if (m_animation_modifier != AnimationModifier.ForwardFreezeLast)
                            {
                                Stop();
                            }
                            else
                            {
                                // Leaves the last frame, size and origin in place; a later Stop or
                                // Play restores them.
                                m_animation_playing = false;
                            }
                            if (m_animation_callback != null) m_animation_callback();
                            return;
			            }
                        else
                        {
                            if (m_animation_callback != null) m_animation_callback();
				            // Wraps to the first frame after the callback has run.
				            m_frame_index = 0;
			            }			
		            }
		            break;
	            case AnimationModifier.Reverse:
		            m_frame_index--;
		            if (m_frame_index < 0)
		            {
			            if (!m_loop_animation)
			            {
				            // Restores the root frame before the callback runs, so the callback
				            // may start another animation.
				            Stop();
                            if (m_animation_callback != null) m_animation_callback();
				            return;
			            }
			            else
			            {
                            if (m_animation_callback != null) m_animation_callback();
				            // A looping reverse animation restarts at the last frame.
				            m_frame_index = m_current_animation.FrameCount - 1;
			            }			
		            }			
		            break;
            }
		
		    // Skipped if a callback at a loop wrap stopped the sprite.
		    if (m_animation_playing) {
			    m_current_animation.SelectFrame(m_frame_index);
			    UpdateUV(m_current_animation.Frame);
			    m_frame_time = m_time_per_frame;
		    }
        }
	}

    /// <summary>
    /// Corners are offsets from the scaled origin: with a scaled size of 64 x 32 and an origin of
    /// (32, 16), top-left is (-32, -16) and bottom-right is (32, 16).
    /// </summary>
    public void CalculateVertices() {
        
        if (m_visible) {
	        
	        m_top_left.z = order;
            m_top_right.z = order;
            m_bottom_right.z = order;
            m_bottom_left.z = order;

            m_top_left.x = -m_scaled_origin.x;
            m_top_left.y = -m_scaled_origin.y;
            m_top_right.x = (m_scaled_size.x) - m_scaled_origin.x;
            m_top_right.y = -m_scaled_origin.y;
            m_bottom_right.x = (m_scaled_size.x) - m_scaled_origin.x;
            m_bottom_right.y = (m_scaled_size.y) - m_scaled_origin.y;
            m_bottom_left.x = -m_scaled_origin.x;
            m_bottom_left.y = (m_scaled_size.y) - m_scaled_origin.y;

            // Swapping corner positions while the UVs stay in place mirrors the image. Only one
            // flip applies, and any other effect value leaves the corners as computed.
            if (spriteEffects == SpriteEffects.FlipHorizontal)
            {
                Vector3 temp = m_top_left;
                m_top_left = m_top_right;
                m_top_right = temp;
                temp = m_bottom_left;
                m_bottom_left = m_bottom_right;
                m_bottom_right = temp;
            }
            else if(spriteEffects == SpriteEffects.FlipVertical)
            {
                Vector3 temp = m_top_left;
                m_top_left = m_bottom_left;
                m_bottom_left = temp;
                temp = m_top_right;
                m_top_right = m_bottom_right;
                m_bottom_right = temp;
            }

        } else {
            
            // Push vertices off-screen to avoid drawing
            m_top_left = C_RESET_VERT;
            m_top_right = C_RESET_VERT;
            m_bottom_right = C_RESET_VERT;
            m_bottom_left = C_RESET_VERT;
        }

        meshVertices[indexTopLeft] = m_top_left;
        meshVertices[indexTopRight] = m_top_right;
        meshVertices[indexBottomRight] = m_bottom_right;
        meshVertices[indexBottomLeft] = m_bottom_left;

        // Vertex, index and color arrays are pushed together here; UpdateUV has already pushed the
        // UVs.
        mesh.vertices = meshVertices;
        mesh.triangles = indices;
        mesh.colors = meshColors;
        mesh.Optimize();

        gObject.GetComponent<MeshFilter>().mesh = mesh;
        // Rotation and position are reapplied on every rebuild, the position through the same
        // camera mapping as the Position setter.
        gObject.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * m_rotation);
		if(parent.transform.FindChild("Camera") != null)
		{
			Vector3 cameraPoint = parent.transform.FindChild("Camera").camera.ScreenToWorldPoint(Vector2.up * parent.transform.FindChild("Camera").camera.pixelHeight + (Vector2.right * position.x + Vector2.up * (position.y * -1)));
			gObject.transform.position = Vector3.right * cameraPoint.x + Vector3.up * cameraPoint.y;
		}
        // Clearing this lets the manager skip the sprite until a setter flags it again.
        NeedsUpdate = false;
    }

    /// <summary>
    /// Axis-aligned box of the four corners shifted by the object's world position, where "top" is
    /// the smallest y. A hidden sprite gives a box around (-1000, -1000) plus that position.
    /// </summary>
    public Rect GetBounds() {

        float left = Mathf.Min(m_top_left.x + gObject.transform.position.x, Mathf.Min(m_top_right.x + gObject.transform.position.x, Mathf.Min(m_bottom_left.x + gObject.transform.position.x, m_bottom_right.x + gObject.transform.position.x)));
        float top = Mathf.Min(m_top_left.y + gObject.transform.position.y, Mathf.Min(m_top_right.y + gObject.transform.position.y, Mathf.Min(m_bottom_left.y + gObject.transform.position.y, m_bottom_right.y + gObject.transform.position.y)));
        float right = Mathf.Max(m_top_left.x + gObject.transform.position.x, Mathf.Max(m_top_right.x + gObject.transform.position.x, Mathf.Max(m_bottom_left.x + gObject.transform.position.x, m_bottom_right.x + gObject.transform.position.x)));
        float bottom = Mathf.Max(m_top_left.y + gObject.transform.position.y, Mathf.Max(m_top_right.y + gObject.transform.position.y, Mathf.Max(m_bottom_left.y + gObject.transform.position.y, m_bottom_right.y + gObject.transform.position.y)));

        return new Rect(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Turns the vector's x and y by the given radians counterclockwise, in place; (1, 0) turned by
    /// π/2 becomes (0, 1). z is untouched.
    /// </summary>
    private static void RotateVector(ref Vector3 vector, float radians) {
        float sinTheta = Mathf.Sin(radians);
        float cosTheta = Mathf.Cos(radians);

        float x = (cosTheta * vector.x) - (sinTheta * vector.y);
        float y = (sinTheta * vector.x) + (cosTheta * vector.y);

        vector.x = x;
        vector.y = y;
    }
	
	/// <summary>
	/// Hands the sprite back to its manager's pool, which stops it, hides it and raises
	/// OnSpriteReleased.
	/// </summary>
	public void Dispose() {
		
        parent.ReleaseSprite(this);
	}

	#endregion
}
