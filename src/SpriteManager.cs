/*
 * Pools SpriteData sprites under a MonoBehaviour that owns an orthographic camera and the textured
 * material they share. Initialize, run from Awake when InitializeOnAwake is set, builds the camera
 * as a child named "Camera", which SpriteData looks up to place its objects, and creates the first
 * five sprites. GetSprite hands out a free sprite, growing the pool by five when none is left, and
 * ReleaseSprite takes it back. Callers advance animations through PumpAnimations, and LateUpdate
 * then rebuilds every sprite whose NeedsUpdate flag is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriteManager : MonoBehaviour {
	
	//**********************************************************************
	#region Exposed Variables
	
	public Material SpriteMaterial;
	/// <summary>
	/// Applied to the camera only in Initialize, so later changes do not reach it.
	/// </summary>
	public CameraClearFlags CameraClearMode = CameraClearFlags.Depth;
	public Color CameraClearColor = Color.white;
	public int CameraDrawOrder = 0;
	/// <summary>
	/// When set, LateUpdate rebuilds flagged sprites on every frame in which any sprite is handed
	/// out, not only when needsUpdate is raised.
	/// </summary>
	public bool AutoUpdateMesh;
	public bool InitializeOnAwake = false;
	
	#endregion
	
	//**********************************************************************
	#region Reference Variables
	
	private GameObject ref_gameObject;
	private Transform ref_transform;
	private MeshFilter ref_meshFilter;
	private MeshRenderer ref_meshRenderer;
	private Mesh ref_mesh;
	
	private GameObject ref_cameraGameObject;
	private Transform ref_cameraTransform;
	private Camera ref_camera;
	
	#endregion
	
	//**********************************************************************
	#region Private Variables

    private Bounds meshBounds;
    private Vector3[] meshVertices;
    private Vector2[] meshUV;
    private int[] meshIndices;
    private Color[] meshColor;
    private int spriteCount;

    /// <summary>
    /// Raised by sprite setters and pool changes; LateUpdate clears it after a pass.
    /// </summary>
    public bool needsUpdate;
    private SortedSpriteList freeSprites;
    private SpriteData[] sprites;
    private Vector2 UVScale;

    void Awake() {
		
		// Initialize is protected, so otherwise a subclass has to call it before the camera, pool
		// and UVScale exist.
		if (InitializeOnAwake)
			Initialize();
	}
	#endregion
	
	//**********************************************************************
	#region Initialization
	
	protected virtual void Initialize() {

        ref_gameObject = gameObject;
        ref_transform = transform;
        // The bounds cover the whole screen rectangle, centered on it, with a depth of 1000.
        meshBounds = new Bounds(new Vector3(ScreenHelper.ScreenDimensions.x * 0.5f, ScreenHelper.ScreenDimensions.y * 0.5f, 0f), new Vector3(ScreenHelper.ScreenDimensions.x, ScreenHelper.ScreenDimensions.y, 1000.0f));

        // set transform
        ref_transform.position = Vector3.zero;
        ref_transform.rotation = Quaternion.identity;

        // Create mesh objects
        ref_meshFilter = (MeshFilter)ref_gameObject.AddComponent(typeof(MeshFilter));
        ref_meshRenderer = (MeshRenderer)ref_gameObject.AddComponent(typeof(MeshRenderer));
        ref_meshRenderer.material = SpriteMaterial;
        ref_meshRenderer.castShadows = false;
        ref_meshRenderer.receiveShadows = false;
        // apply mesh parameters
        ref_mesh = ref_meshFilter.mesh;
        ref_mesh.bounds = meshBounds;

        // Create camera
        ref_cameraGameObject = new GameObject("Camera");
        ref_cameraTransform = ref_cameraGameObject.transform;
        ref_camera = (Camera)ref_cameraGameObject.AddComponent(typeof(Camera));
        // The camera sits over the screen center at z 500 and is turned 180° about x so that y
        // grows downward; an orthographic size of half the screen height makes the view span
        // ScreenDimensions.y world units vertically.
        ref_cameraTransform.parent = ref_transform;
        ref_cameraTransform.localPosition = new Vector3(ScreenHelper.ScreenDimensions.x * 0.5f, ScreenHelper.ScreenDimensions.y * 0.5f, 500f);
        ref_cameraTransform.localEulerAngles = new Vector3(180, 0, 0);
        ref_camera.clearFlags = CameraClearMode;
        ref_camera.backgroundColor = CameraClearColor;
        ref_camera.nearClipPlane = 0.1f;
        ref_camera.farClipPlane = 1000.0f;
        ref_camera.orthographic = true;
        ref_camera.orthographicSize = ScreenHelper.ScreenDimensions.y * 0.5f;
        // The camera draws only the manager's layer, which is why each sprite object is put on
        // that layer.
        ref_camera.cullingMask = 1 << ref_gameObject.layer;
        ref_camera.depth = CameraDrawOrder;

        freeSprites = new SortedSpriteList();
        sprites = new SpriteData[0];
        
        meshVertices = new Vector3[0];
        meshUV = new Vector2[0];
        meshColor = new Color[0];
        meshIndices = new int[0];

        // SpriteMaterial must have a _MainTex texture, whose size sets the pixel-to-UV scale: a
        // 256 x 128 texture gives (1/256, 1/128).
        Texture mainTexture = SpriteMaterial.GetTexture("_MainTex");

        UVScale = new Vector2(1.0f / mainTexture.width, 1.0f / mainTexture.height);

        ExpandSpritePool();
    }

    /// <summary>
    /// Grows every array by five sprites: the first call takes spriteCount from 0 to 5, with 20
    /// vertices, 20 UVs, 20 colors and 30 indices. Existing sprites are kept, and only the new
    /// slots get new sprites.
    /// </summary>
    private void ExpandSpritePool() {
        int stride = 5;
        int oldCount = spriteCount;
        int newCount = spriteCount + stride;

        SpriteData[] old_sprites = sprites;
        sprites = new SpriteData[newCount];
        old_sprites.CopyTo(sprites, 0);

        Vector3[] old_meshVert = meshVertices;
        meshVertices = new Vector3[newCount * 4];
        old_meshVert.CopyTo(meshVertices, 0);

        Vector2[] old_meshUV = meshUV;
        meshUV = new Vector2[newCount * 4];
        old_meshUV.CopyTo(meshUV, 0);

        Color[] old_meshColor = meshColor;
        meshColor = new Color[newCount * 4];
        old_meshColor.CopyTo(meshColor, 0);

        int[] old_meshIndices = meshIndices;
        meshIndices = new int[newCount * 6];
        old_meshIndices.CopyTo(meshIndices, 0);

        for(int i = 0; i < newCount; ++i) {
            
            if (i < oldCount) {
                sprites[i].UpdateReferences(meshVertices, meshUV, meshColor);
            } else {

                int v = i * 4;
                int ind = i * 6;

                // Every sprite gets local indices 0 to 3 because it draws through its own mesh and
                // GameObject.
                SpriteData s = new SpriteData(0, 1, 2, 3, meshVertices, meshUV, meshColor, this);
                
                GameObject spriteObject = new GameObject();
                spriteObject.layer = this.gameObject.layer;
                s.gObject = spriteObject;

                spriteObject.AddComponent<MeshFilter>();
                MeshRenderer spriteRenderer = spriteObject.AddComponent<MeshRenderer>();
                spriteRenderer.material = SpriteMaterial;
                
                spriteObject.transform.parent = this.transform;

                // The pool index becomes the sprite's initial z order.
                s.Order = i;
                // Two triangles per sprite in the shared index array: (v, v+1, v+2) and (v, v+2,
                // v+3).
                meshIndices[ind] = v;
                meshIndices[ind + 1] = v + 1;
                meshIndices[ind + 2] = v + 2;

                meshIndices[ind + 3] = v;
                meshIndices[ind + 4] = v + 2;
                meshIndices[ind + 5] = v + 3;

                sprites[i] = s;
                // New sprites go straight into the free list, so GetSprite can take them.
                freeSprites.Push(s);
            }
        }

        spriteCount = newCount;
        needsUpdate = true;
    }
	
	#endregion
	
	//**********************************************************************
	#region Public Methods

    public SpriteData GetSprite(Rect textureSpace) {

        // The pool grows only when the free list is empty.
        if (!freeSprites.HasSprites) {
            ExpandSpritePool();
        }
        
        SpriteData s = freeSprites.GetFirst();
        // Resets everything a previous user may have changed. ConfigureSprite comes first so the
        // base size exists before SetScale computes the scaled size, and Visible is set late so
        // the flags are raised.
        ConfigureSprite(s, textureSpace);
        s.Color = Color.white;
        s.SetScale(1.0f);
        s.Position = Vector2.zero;
        s.Rotation = 0.0f;
        s.Visible = true;
        s.Effects = SpriteEffects.None;
        s.NeedsUpdate = true;
        needsUpdate = true;

        return s;
    }

    /// <summary>
    /// Converts the pixel rectangle into UVs with v flipped. For a 256 x 128 texture and the rect
    /// (32, 0, 32, 32): left 0.125, top 1, right 0.25, bottom 0.75.
    /// </summary>
    public void ConfigureSprite(SpriteData si, Rect textureSpace) {

        float left = textureSpace.xMin * UVScale.x;
        float top = 1 - textureSpace.yMin * UVScale.y;
        float right = textureSpace.xMax * UVScale.x;
        float bottom = 1 - textureSpace.yMax * UVScale.y;

        si.Setup(textureSpace.width, textureSpace.height);
        si.SetupBaseFrame(left, top, right, bottom);
    }

    public void ReleaseSprite(SpriteData sprite) {
	
		// The sprite goes back to the free list first; Stop then restores any animation's size and
		// UVs, and hiding moves its corners off-screen on the next rebuild.
		freeSprites.Push(sprite);
		sprite.Stop();
		sprite.Visible = false;
        sprite.Release();
        needsUpdate = true;

	}
	
	/// <summary>
	/// Same conversion as ConfigureSprite, written back into the rect. Because v is flipped the
	/// height comes out negative: y 0 and height 32 on a 128-high texture give y 1 and height
	/// -0.25.
	/// </summary>
	public void TextureToUV(ref Rect textureSpace) {
		
		float left = textureSpace.xMin * UVScale.x;
        float top = 1 - textureSpace.yMin * UVScale.y;
        float right = textureSpace.xMax * UVScale.x;
        float bottom = 1 - textureSpace.yMax * UVScale.y;
		
		textureSpace.x = left;
		textureSpace.y = top;
		textureSpace.width = right - left;
		textureSpace.height = bottom - top;
	}
	
	/// <summary>
	/// Cells are read row by row, left to right; frameStart skips that many cells and frameCount
	/// takes the next ones. A 128 x 64 source with 4 columns and 2 rows gives 32 x 32 frames, and
	/// frameStart 2 with frameCount 3 takes cells 2 and 3 of the first row and cell 0 of the
	/// second.
	/// </summary>
	public SpriteAnimation CreateAnimation(	Rect src, int columns, int rows, 
											int frameStart, int frameCount, Vector2 origin)
	{
		SpriteAnimation animation = new SpriteAnimation();
		animation.FrameCount = frameCount;
		animation.Animation = new Vector2[frameCount * 4];
		animation.FrameSize = new Vector2(src.width / columns, src.height / rows);
		animation.Origin = origin;
				
		Rect target = new Rect();
		int outputIndex = 0;
		int frameIndex = 0;
		
		for(int y = 0; y < rows; ++y) {

            for (int x = 0; x < columns; ++x) {

            	// Ends only the current row; each later row meets this check at once.
            	if (frameIndex - frameStart >= frameCount)
				{
                	break;
				}
				
				if (frameIndex >= frameStart) {
					
					// make source rect
					target.x = src.x + animation.FrameSize.x * x;
					target.y = src.y + animation.FrameSize.y * y;
					target.width = animation.FrameSize.x;
					target.height = animation.FrameSize.y;
					TextureToUV(ref target);
					
					// Each frame stores four UVs in top-left, top-right, bottom-right, bottom-left
					// order, matching SpriteData.UpdateUV.
					int uv = outputIndex++ * 4;
					animation.Animation[uv].x = target.xMin;
					animation.Animation[uv].y = target.yMin;
					
					animation.Animation[uv + 1].x = target.xMax;
					animation.Animation[uv + 1].y = target.yMin;
					
					animation.Animation[uv + 2].x = target.xMax;
					animation.Animation[uv + 2].y = target.yMax;
					
					animation.Animation[uv + 3].x = target.xMin;
					animation.Animation[uv + 3].y = target.yMax;
				}
				
				frameIndex++;
            }
        }
		
		return animation;
	}

    /// <summary>
    /// The game has to call this each frame; it visits every pooled sprite, and sprites that are
    /// not playing return at once.
    /// </summary>
    public void PumpAnimations(float time) {
        for (int i = 0; i < spriteCount; ++i) {
            sprites[i].PumpAnimation(time);
        }
    }

    void LateUpdate() {
        // Reads as (AutoUpdateMesh and some sprite in use) or needsUpdate.
        if (AutoUpdateMesh && sprites.Length != freeSprites.Count || needsUpdate) {
            SpriteData s = null;
            for (int i = 0; i < spriteCount; ++i) {
                s = sprites[i];

                if (s != null && s.NeedsUpdate) {
                    s.CalculateVertices();
                }
            }

            needsUpdate = false;
        }
    }

    /// <summary>
    /// Forces a scan of flagged sprites on the next LateUpdate.
    /// </summary>
    internal void UpdateMesh() {
        needsUpdate = true;
    }
	
	#endregion
}
