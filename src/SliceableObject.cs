/*
 * Simulates thrown objects that a swipe can cut into chunks; each chunk is itself a
 * SliceableObject, so the pieces form a tree under the thrown object. Initialize builds that tree
 * from the chunk prefabs and counts the cuts it allows, and Spawn makes a node visible and moving.
 * The static UpdatePhysics clears a shared quadtree and steps every object, which re-inserts the
 * cuttable ones with fresh bounds; it then pushes hazards aside when they touch other objects.
 * CheckSwipe queries the tree built by the latest UpdatePhysics with the swipe's box. On a hit it
 * spawns the chunks, raises slice events up the tree and hides the cut node. SliceableObjectStack
 * is the growable buffer used for query results and node contents.
 */
using UnityEngine;
using System.Collections.Generic;
	

/// <summary>
/// The slicable object.
/// </summary>
public sealed class SliceableObject : MonoBehaviour
{
	/// <summary>
	/// Seconds after Spawn during which a node with chunks is kept out of the quadtree, so a swipe
	/// cannot cut it yet.
	/// </summary>
	private const float C_SPAWN_INVULNERABILITY = 0.15F;	
	
	/// <summary>
	/// Shared depth counter: each Initialize takes the current value and lowers it by 75, so
	/// objects initialized in turn get z values 0, -75, -150 and so on.
	/// </summary>
	public static float NextZPosition = 0;
	/// <summary>
	/// When false, only chunks (nodes with a parent) receive gravity, and whole objects keep their
	/// spawn velocity.
	/// </summary>
	public static bool EnableGravityOnWhole = true;
	/// <summary>
	/// When false, chunks never enter the quadtree, so only root objects can be cut or hit by
	/// hazards.
	/// </summary>
	public static bool EnableDicing = true;
	/// <summary>
	/// When true, nodes with no chunks also enter the quadtree so hazards can hit them; CheckSwipe
	/// still skips them because their slice count is zero.
	/// </summary>
	public static bool RegisterInertChunks = false;
	/// <summary>
	/// Multiplies the random eject speed that CheckSwipe gives each chunk.
	/// </summary>
	public static float EjectVelocityScale = 1.0F;
	
	public event OnObjectSlicedDelegate OnSliced;
	public event OnObjectSlicedChildDelegate OnSlicedAndChildren;
	public event OnObjectDicedDelegate OnDiced;
	public event OnObjectRetiredCompleteDelegate OnFullyRetired;
	
	private const float C_Z_CHANGE_PER_OBJECT = -75.0F;
	public int TypeID = 0;
	public SliceableObjectClass Class = SliceableObjectClass.Normal;
	public int InstanceCount = 4;
	/// <summary>
	/// Local axis the cut should follow; CheckSwipe turns the object so that this axis lies along
	/// the swipe.
	/// </summary>
	public Vector3 SliceDirection = new Vector3(-1, 0, 0);
	/// <summary>
	/// Local direction a chunk flies in when it is spawned, turned by the parent's rotation.
	/// </summary>
	public Vector3 SliceEjectDirection = new Vector3(-1, 0, 0);
	/// <summary>
	/// 2D box around the collision spheres, rebuilt in UpdatePhysics and used by the quadtree both
	/// for storing and for searching.
	/// </summary>
	private AABB bounds = new AABB();
	public float MinLinearVelocity = 50F;
	public float MaxLinearVelocity = 100f;
	public Vector3 MinAngularVelocity = new Vector3(-1, -1, -1);
	public Vector3 MaxAngularVelocity = new Vector3(1, 1, 1);
	public AudioClip SliceOverrideSound;
	public AudioClip AmbientSound;
	public SliceableObject[] ChunkPrefabs;
	
	public bool EnableEmitterOnChildren;
	/// <summary>
	/// Filled in the editor from child SphereColliders by OnDrawGizmosSelected; an empty array
	/// keeps the object out of the quadtree and out of all hit tests.
	/// </summary>
	public CollisionSphere[] CollisionSpheres;
	internal object Tag;

	/// <summary>
	/// Static scratch buffers shared by UpdatePhysics and CheckSwipe so that queries do not
	/// allocate; each query overwrites the previous results.
	/// </summary>
	private static SliceableObjectStack searchResults = new SliceableObjectStack();
	private static AABB searchBounds = new AABB();
	
	/// <summary>
	/// Quadtree centred at the origin with extent (600, 400) and three levels of subdivision,
	/// giving 4, 16 and 64 nodes below the root.
	/// </summary>
	private static SliceableObjectGraph objectGraph = new SliceableObjectGraph(Vector2.zero, new Vector2(600, 400), 3);
	public static SliceableObjectGraph ObjectGraph { get { return objectGraph; } }
	/// <summary>
	/// Every object is stepped first, which refills the quadtree, and only then are hazard contacts
	/// resolved against that fresh tree.
	/// </summary>
	public static void UpdatePhysics(SliceableObject[] objects, float dt, float gravity)
	{
		objectGraph.Clear();
		// Gravity becomes a per-call change in velocity; for example, gravity -980 with dt 0.02
		// adds -19.6 to velocity.y.
		float frameGravity = gravity * dt;
		for (int i = 0; i < objects.Length; i++)
		{
			objects[i].UpdatePhysics(frameGravity, dt);
		}
		
		Vector2 direction = Vector2.zero;
		
		for (int i = 0; i < objects.Length; i ++)
		{
			var hazard = objects[i];
			if (hazard.Class == SliceableObjectClass.Hazard)
			{
				// Objects on the culling layer are hidden and take part in no collisions.
				if (hazard.gameObjectRef.layer == Constants.CullingLayer)
					continue;
				if (hazard.CollisionSpheres.Length == 0)
					continue;
				
				searchResults.Clear();
				objectGraph.Search(searchResults, hazard.bounds);
				for (int m = 0; m < searchResults.Count; m++)
				{
					var other = searchResults[m];	
					if (other == hazard)
						continue;

					if (other.Class == SliceableObjectClass.Hazard)
						continue;

					bool collided = false;
					if (other.gameObjectRef.layer == Constants.CullingLayer)
						continue;
					
					
					// The search stops at the first touching pair of spheres, so each other object
					// can push a given hazard at most once per call.
					for (int h = 0; h < other.CollisionSpheres.Length; h++)
					{
						for (int j = 0; j < hazard.CollisionSpheres.Length; j++)
						{
							var a = hazard.CollisionSpheres[j];
							var b = other.CollisionSpheres[h];
							if (a.Collide(b, out direction))
							{
								float mag = other.velocity.magnitude;
								
								Vector2 otherHeading = (Vector2)other.velocity / mag;
								float dot = Vector2.Dot((Vector2)other.velocity, (Vector2)hazard.velocity);
								// The hazard is pushed only when the dot product of the two raw
								// velocities is above 0.5. It then gains 4.5 along the other
								// object's heading turned 90 degrees; for example, a heading of
								// (1,0) adds (0,-4.5).
								if (dot > 0.5)
								{
									hazard.velocity.x += otherHeading.y * 4.5F;
									hazard.velocity.y += -otherHeading.x * 4.5F;
								}
								collided = true;
								break;
							}
						}
				
						if (collided)
							break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Tests a straight swipe from start to end against the quadtree; the coordinates must be in
	/// the same 2D space as the spheres' world positions.
	/// </summary>
	public static void CheckSwipe(Vector2 start, Vector2 end)
	{
		Vector2 mn = Vector2.zero;
		mn.x = Mathf.Min(start.x, end.x);
		mn.y = Mathf.Min(start.y, end.y);

		Vector2 mx = Vector2.zero;
		mx.x = Mathf.Max(start.x, end.x);
		mx.y = Mathf.Max(start.y, end.y);

		Vector3 swipeDirection = Vector3.zero;
		swipeDirection.x = end.x - start.x;
		swipeDirection.y = end.y - start.y;
		swipeDirection.Normalize();
		
		// The search box is the centre plus half size of the endpoints' bounding box. For example,
		// start (10,50) and end (110,20) give mid (60,35) and half size (50,15).
		Vector2 halfSize = Vector2.zero;
		halfSize.x = (mx.x - mn.x) * 0.5F;
		halfSize.y = (mx.y - mn.y) * 0.5F;
		Vector2 mid = mn;
		mid.x += halfSize.x;
		mid.y += halfSize.y;
		
		searchBounds.Update(mid, halfSize);
		
		searchResults.Clear();
		objectGraph.Search(searchResults, searchBounds);
		for (int i = 0; i < searchResults.Count; i ++)
		{
			var target = searchResults[i];
			if (target.gameObjectRef.layer == Constants.CullingLayer)
				continue;

			// An object with no chunks can never be cut.
			if (target.totalSliceCount == 0)
				continue;
			
			for (int j = 0; j < target.CollisionSpheres.Length; j++)
			{
				var a = target.CollisionSpheres[j];
				var p = Vector2.zero;
				
				p.x = a.WorldPosition.x;
				p.y = a.WorldPosition.y;
			
				float dist_to_line = MathHelper.DistanceBetweenPointAndLineSegment(p, start, end);
				
				// A hit is any sphere whose centre lies within its radius of the swipe segment.
				if (dist_to_line <= a.Radius)
				{
					Quaternion q = target.rotation;
					Quaternion f = Quaternion.FromToRotation(target.SliceDirection, swipeDirection);
					Quaternion r = Quaternion.FromToRotation(target.SliceDirection, -swipeDirection);
					
					float fDist = Quaternion.Angle(q, f);
					float rDist = Quaternion.Angle(q, r);
					
					// Of the two rotations that align SliceDirection with the swipe, forward or
					// reversed, the one nearer the current rotation is used, so the object turns
					// as little as possible.
					if (fDist < rDist)
					{
						target.transformRef.rotation = target.rotation = f;
					}
					else
					{
						target.transformRef.rotation = target.rotation = r;
					}
					
					Vector3 pos = Vector3.zero;
					Vector3 vel = Vector3.zero;
					
					for (int m = 0; m < target.chunks.Length; m++)
					{
						var chunk = target.chunks[m];
						
						vel.x = Random.Range(chunk.MinAngularVelocity.x, chunk.MaxAngularVelocity.x);
						vel.y = Random.Range(chunk.MinAngularVelocity.y, chunk.MaxAngularVelocity.y);
						vel.z = Random.Range(chunk.MinAngularVelocity.z, chunk.MaxAngularVelocity.z);
						
						// Each chunk appears at the position its GameObject had in Awake, turned
						// by the new rotation and added to the parent's position, with a random
						// spin and a random speed along its eject direction.
						pos = target.rotation * chunk.spawnPositionOffset + target.position;
						Vector3 linearVelocity = target.rotation * chunk.SliceEjectDirection * (Random.Range(chunk.MinLinearVelocity, chunk.MaxLinearVelocity) * EjectVelocityScale);
						chunk.Spawn(pos, target.rotation, linearVelocity, vel);
					}
					
					target.OnObjectSliced(target);
					// Remove moves the node to the culling layer but leaves isActive set, so from
					// now on UpdatePhysics steps its chunks instead of the node itself. The break
					// means a node is cut at most once per swipe.
					target.Remove();
					break;
				}
			}
		}
	}


	public Vector3 Position { get { return position; } set { position = value; } }
	public Vector3 Velocity { get { return velocity; } set { velocity = value; } }
	public AABB Bounds { get { return bounds; } }
	
	#region Behavioral

	
	

	/// <summary>
	/// Only nodes on the veggie layer move. An active node on any other layer has been cut and
	/// passes the step on to its chunks.
	/// </summary>
	private void UpdatePhysics(float frameGravity, float dt)
	{
		if (isActive)
		{
			if (gameObjectRef.layer == Constants.VeggieLayer)
			{
				// A node that is falling below the bottom spawn line and is no longer drawn is
				// retired.
				if (position.y < Game.Instance.Settings.BottomSpawnPositionY && velocity.y < 0 && !rendererRef.isVisible)
				{
					Retire();
				}
				else
				{
					if (EnableGravityOnWhole || parentChunk != null)
					{
						velocity.y += frameGravity;
					}
	
					position.x += velocity.x * dt;
					position.y += velocity.y * dt;
					// Angular velocity is in radians per second; Rad2Deg turns it into the
					// degrees that Euler expects.
					transform.rotation = rotation = Quaternion.Euler(angularVelocity * (dt * Mathf.Rad2Deg)) * rotation;
					transform.position = position;
		
					// Only nodes that can still be cut enter the quadtree, or every node when
					// RegisterInertChunks is set. A cuttable node is kept out until its spawn
					// delay runs down.
					if (totalSliceCount > 0 || RegisterInertChunks)
					{
						if (spawnSwipeDelay > 0 && totalSliceCount > 0)
						{
							spawnSwipeDelay -= dt;
						}
						else
						{
							if (CollisionSpheres.Length > 0)
							{
								if (EnableDicing || parentChunk == null)
								{
									// The bounds start inverted so that the first sphere sets
									// them; one sphere at (100,50) with radius 20 gives min
									// (80,30) and max (120,70).
									bounds.Min.x = float.MaxValue;
									bounds.Min.y = float.MaxValue;
									bounds.Max.x = float.MinValue;
									bounds.Max.y = float.MinValue;
									
									for (int i = 0; i < CollisionSpheres.Length; i ++)
									{
										var sphere = CollisionSpheres[i];
										// Refreshes the sphere world positions that CheckSwipe and
										// the hazard test read later.
										sphere.WorldPosition = rotation * sphere.Offset + position;
										
										bounds.Min.x = Mathf.Min(bounds.Min.x, sphere.WorldPosition.x - sphere.Radius);
										bounds.Min.y = Mathf.Min(bounds.Min.y, sphere.WorldPosition.y - sphere.Radius);
										bounds.Max.x = Mathf.Max(bounds.Max.x, sphere.WorldPosition.x + sphere.Radius);
										bounds.Max.y = Mathf.Max(bounds.Max.y, sphere.WorldPosition.y + sphere.Radius);
									}
									
									objectGraph.Add(this);
								}
							}
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < chunks.Length; i ++)
				{
					chunks[i].UpdatePhysics(frameGravity, dt);
				}
			}
		}
	}
	
	/// <summary>
	/// Selecting the object in the editor rebuilds CollisionSpheres from child SphereColliders,
	/// then destroys every child collider. It also draws the spheres, the bounds box, the slice
	/// axis and the eject direction. With scale (2,1,1), a collider centred at (5,5,0) with radius
	/// 10 gives offset (10,5,0) and radius 20, because the radius uses the largest axis.
	/// </summary>
	void OnDrawGizmosSelected() 
	{
		var spheres = GetComponentsInChildren(typeof(SphereCollider));
		if (spheres.Length > 0)
		{
			var ls = transform.localScale;
			var ms = Mathf.Max(ls.x, Mathf.Max(ls.y, ls.z));
			
			CollisionSpheres = new CollisionSphere[spheres.Length];
			for (int i = 0; i < spheres.Length; i++)
			{
				var s = spheres[i] as SphereCollider;
				
				CollisionSphere sphere = new CollisionSphere();
				sphere.Offset = new Vector3(s.center.x * ls.x, s.center.y * ls.y, s.center.z * ls.z);
				sphere.Radius = s.radius * ms;
				CollisionSpheres[i] = sphere;
			}
		}
		
		var cols = GetComponentsInChildren(typeof(Collider));
		foreach (var col in cols)
		{
			Object.DestroyImmediate(col);
		}
		
		bounds.Min.x = float.MaxValue;
		bounds.Min.y = float.MaxValue;
		bounds.Max.x = float.MinValue;
		bounds.Max.y = float.MinValue;
		
		var trans = transform;
		
		Gizmos.color = Color.green;
		for (int i = 0; i < CollisionSpheres.Length; i ++)
		{
			var sphere = CollisionSpheres[i];
			sphere.WorldPosition = trans.rotation * sphere.Offset + trans.position;
			
			Gizmos.DrawWireSphere(sphere.WorldPosition, sphere.Radius);
			bounds.Min.x = Mathf.Min(bounds.Min.x, sphere.WorldPosition.x - sphere.Radius);
			bounds.Min.y = Mathf.Min(bounds.Min.y, sphere.WorldPosition.y - sphere.Radius);
			bounds.Max.x = Mathf.Max(bounds.Max.x, sphere.WorldPosition.x + sphere.Radius);
			bounds.Max.y = Mathf.Max(bounds.Max.y, sphere.WorldPosition.y + sphere.Radius);
		}
		
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(new Vector3(bounds.Min.x, bounds.Min.y, 0), new Vector3(bounds.Max.x, bounds.Min.y, 0));
		Gizmos.DrawLine(new Vector3(bounds.Max.x, bounds.Min.y, 0), new Vector3(bounds.Max.x, bounds.Max.y, 0));
		Gizmos.DrawLine(new Vector3(bounds.Max.x, bounds.Max.y, 0), new Vector3(bounds.Min.x, bounds.Max.y, 0));
		Gizmos.DrawLine(new Vector3(bounds.Min.x, bounds.Max.y, 0), new Vector3(bounds.Min.x, bounds.Min.y, 0));
		
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(trans.position - (SliceDirection * 40), (trans.position + (SliceDirection * 40)));
		Gizmos.color = Color.red;
		Gizmos.DrawLine(trans.position, trans.position + (SliceEjectDirection * 75));
	}
	
	/// <summary>
	/// A node stays active while it, or any chunk below it, is on the veggie layer. Every chunk is
	/// visited without stopping early. OnFullyRetired fires on each active node that becomes
	/// inactive, and because isActive is then stored false, later calls skip that node.
	/// </summary>
	private bool UpdateActivity()
	{
		if (!isActive)
			return false;
		
		bool active = false;
		if (gameObjectRef.layer == Constants.VeggieLayer)
		{
			active = true;
		}
		else
		{
			for (int i = 0; i < chunks.Length; i ++)
			{
				if (chunks[i].UpdateActivity())
					active = true;
			}
		}
		
		if (!active && OnFullyRetired != null)
		{
			OnFullyRetired(this);
		}
		
		return isActive = active;
	}
	
	/// <summary>
	/// Whole means a root not cut since its last Spawn; IsDiced is also true for a node without
	/// chunks, since both counts are 0.
	/// </summary>
	public bool IsWhole { get { return parentChunk == null && currentSliceCount == 0; } }
	public bool IsDiced { get { return currentSliceCount == totalSliceCount; } }
	
	public Vector3 GetPosition() { return transformRef.position; }
	public Vector3 GetVelocity() { return velocity; }
	
	public SliceableObject GetRootObject()
	{
		if (parentChunk == null)
		{
			return this;
		}
		else
		{
			return parentChunk.GetRootObject();
		}
	}
	
	public bool IsActive { get { return isActive; } }
	private bool isActive = false;
	
	/// <summary>
	/// Records the placement the object was created with; for chunks, this is the offset from the
	/// parent that CheckSwipe uses. The rigidbody is removed so that only this script moves the
	/// object.
	/// </summary>
	public void Awake()
	{
		gameObjectRef = gameObject;
		transformRef = transform;
		
		spawnPositionOffset = transformRef.position;
		
		rootChunk = this;
		var body = rigidbody;
		if (body != null)
			Destroy(body);
	}
	
	public void Initialize()
	{
		Initialize(null);
	}
	
	/// <summary>
	/// Links the node to its parent, takes the next depth, creates and recursively initializes one
	/// chunk per prefab, then hides the node on the culling layer until Spawn.
	/// </summary>
	private void Initialize(SliceableObject parent)
	{
		parentChunk = parent;
		rootChunk = GetRootObject();
		
		rendererRef = GetComponentInChildren(typeof(Renderer)) as Renderer;
		
		zPosition = NextZPosition;
		NextZPosition += C_Z_CHANGE_PER_OBJECT;

		chunks = new SliceableObject[ChunkPrefabs.Length];
		if (ChunkPrefabs.Length > 0)
		{
			// A node with chunks adds one to its own count and to every ancestor's, so the root's
			// total is the number of cuttable nodes. For example, a root with two chunks, one of
			// which has its own chunks, gets 2.
			AddSlice();
		
			for (int i = 0; i < ChunkPrefabs.Length; i++)
			{
				chunks[i] = (Instantiate(ChunkPrefabs[i].gameObject) as GameObject).GetComponent(typeof(SliceableObject)) as SliceableObject;
				chunks[i].Initialize(this);
			}
		}
		
		SetLayerRecursively(gameObjectRef, Constants.CullingLayer);
	}
	
	private void AddSlice()
	{
		totalSliceCount ++;
		if (parentChunk != null)
		{
			parentChunk.AddSlice();
		}
	}
	
	/// <summary>
	/// Runs on the cut node with itself as origin, then on each ancestor. OnSliced fires on a
	/// node's first cut since Spawn and OnSlicedAndChildren on every cut. OnDiced fires once the
	/// count reaches totalSliceCount.
	/// </summary>
	private void OnObjectSliced(SliceableObject origin)
	{
		if (currentSliceCount == 0)
		{
			if (OnSliced != null)
				OnSliced(this);
		}
		
		if (OnSlicedAndChildren != null)
		{
			OnSlicedAndChildren(this, origin);
		}
		
		currentSliceCount ++;
		if (parentChunk != null)
		{
			parentChunk.OnObjectSliced(origin);
		}
		
		if (currentSliceCount == totalSliceCount && OnDiced != null)
		{
			OnDiced(this, totalSliceCount);
		}
	}
	

	
	
	/// <summary>
	/// Starts the looping ambient sound, shows the node, opens the invulnerability window and
	/// resets its cut count. The z of p is replaced by the depth assigned in Initialize.
	/// </summary>
	public void Spawn(Vector3 p, Quaternion r, Vector3 linVelocity, Vector3 angVelocity)
	{
		if (AmbientSound != null)
			soundEmitter = Audio2D.PlaySound(AmbientSound, 1F, 1F, true);
		
		isActive = true;
		SetLayerRecursively(gameObjectRef, Constants.VeggieLayer);
		spawnSwipeDelay = C_SPAWN_INVULNERABILITY;
		currentSliceCount = 0;
		
		position = p;
		position.z = zPosition;
		transformRef.position = position;
		
		rotation = transformRef.rotation = r;
		velocity = linVelocity;
		angularVelocity = angVelocity;
	}
	
	public void OnGameEnded()
	{
		EndSound();
	}
	
	public void OnGamePaused()
	{
		if (soundEmitter != null)
			Audio2D.FadePause(soundEmitter);
	}
	
	public void OnGameResumed()
	{
		if (soundEmitter != null)
			Audio2D.FadeResume(soundEmitter, 1F);
	}
	
	/// <summary>
	/// Retires this node and then every node below it that is still active; chunks that were never
	/// spawned are inactive and are skipped.
	/// </summary>
	public void ForceRetire()
	{
		if (isActive)
		{
			Retire();
			for (int i = 0; i < chunks.Length; i ++)
				chunks[i].ForceRetire();
		}
	}
	
	/// <summary>
	/// Hides the node without changing isActive; Retire adds the activity walk from the root.
	/// </summary>
	private void Remove()
	{
		var emitters = GetComponentsInChildren(typeof(ParticleEmitter));
		for (int i = 0; i < emitters.Length; i ++)
		{
			(emitters[i] as ParticleEmitter).ClearParticles();
		}
		
		EndSound();
		SetLayerRecursively(gameObjectRef, Constants.CullingLayer);
		Tag = null;
	}
	
	public void Retire()
	{
		Remove();
		rootChunk.UpdateActivity();
	}
	

	
	private void EndSound()
	{
		if (soundEmitter != null)
		{
			Audio2D.FadeStop(soundEmitter);
			soundEmitter = null;
		}
	}

	/// <summary>
	/// Layers belong to each GameObject, so every child is set before the node itself.
	/// </summary>
	private void SetLayerRecursively(GameObject go, int layer)
	{
		for (int i = 0; i < go.transform.childCount; i ++)
		{
			SetLayerRecursively(go.transform.GetChild(i).gameObject, layer);
		}
		go.layer = layer;
	}
	#endregion
	
	private Renderer rendererRef;
	private SliceableObject parentChunk;
	
	private Transform transformRef;
	private GameObject gameObjectRef;
	
	private float zPosition;
	private Vector3 spawnPositionOffset;
	private Vector3 position;
	
	private Quaternion rotation;
	private Vector3 velocity;
	private Vector3 angularVelocity;
	
	private SliceableObject[] chunks;
	/// <summary>
	/// Counts cuts in this subtree since Spawn, while totalSliceCount is the number of nodes in the
	/// subtree that have chunks.
	/// </summary>
	private int currentSliceCount;
	private int totalSliceCount;
	private float spawnSwipeDelay;
	
	private AudioSource soundEmitter;
	private SliceableObject rootChunk;
	
	public class SliceableObjectGraph
	{
		public SliceableObjectGraph(Vector2 center, Vector2 size, int subDivide)
		{
			root = new SliceableObjectNode(center, size, subDivide, null);
		}
		public void Add(SliceableObject so) { root.Add(so); }
		public void Clear() { root.Clear(); }
		public void Search(SliceableObjectStack searcher, AABB sb)
		{
			root.Search(searcher, sb);
		}
		
		/// <summary>
		/// Fixed quadtree node that keeps the objects whose bounds it contains but none of its
		/// children fully contains.
		/// </summary>
		private class SliceableObjectNode
		{
			public SliceableObjectNode(Vector2 center, Vector2 size, int subDiv, SliceableObjectNode p)
			{
				bounds = new AABB(center, size);
				objects = new SliceableObjectStack();
				
				// subDiv counts the remaining levels; children are built with one fewer, down to
				// leaves at zero.
				if (subDiv-- > 0)
				{
					isLeaf = false;
					var halfSize = Vector2.zero;
					halfSize.x = size.x * 0.5F;
					halfSize.y = size.y * 0.5F;
					
					children = new SliceableObjectNode[4];
					children[0] = new SliceableObjectNode(new Vector2(center.x - halfSize.x, center.y - halfSize.y), halfSize, subDiv, this);
					children[1] = new SliceableObjectNode(new Vector2(center.x + halfSize.x, center.y - halfSize.y), halfSize, subDiv, this);
					children[2] = new SliceableObjectNode(new Vector2(center.x + halfSize.x, center.y + halfSize.y), halfSize, subDiv, this);
					children[3] = new SliceableObjectNode(new Vector2(center.x - halfSize.x, center.y + halfSize.y), halfSize, subDiv, this);
					
				}
				else
				{
					isLeaf = true;
				}
			}
			
			internal bool Add(SliceableObject so)
			{
				// An object goes into the deepest node that fully contains it, trying children 0
				// to 3 in order. One that straddles a child's edge stays in the parent, and one
				// outside the root is not stored, so no search can find it.
				if (bounds.Contains(so.bounds))
				{
					if (!isLeaf)
					{
						for (int i = 0; i < 4; i ++)
						{
							if (children[i].Add(so))
								return true;
						}
					}
					objects.Push(so);
					return true;
				}
				return false;
			}
			
			internal void Clear()
			{
				objects.Clear();
				if (!isLeaf)
				{
					for (int i = 0; i < 4; i ++)
						children[i].Clear();
				}
			}
			
			internal void Search(SliceableObjectStack searcher, AABB sb)
			{
				// Visits every node that overlaps the query box and appends each stored object
				// whose own bounds overlap it; callers clear the stack first.
				if (bounds.Intersects(sb))
				{
					if (!isLeaf)
					{
						for (int i = 0; i < 4; i ++)
							children[i].Search(searcher, sb);
					}
					
					for (int i = 0; i < objects.Count; i ++)
					{
						var obj = objects[i];
						if (obj.bounds.Intersects(sb))
							searcher.Push(obj);
					}
				}
			}
			
			AABB bounds;
			SliceableObjectStack objects;
			

			
			bool isLeaf;
			SliceableObjectNode[] children;
		}
		
		private SliceableObjectNode root;
	}
}

/// <summary>
/// Growable array stack: Count and the indexer see items 0 to Count-1 in push order, and Clear only
/// resets the indices, leaving old references in the buffer until they are overwritten.
/// </summary>
public sealed class SliceableObjectStack
{
	public SliceableObjectStack()
	{
		nextUsedIndex = -1;
		nextFreeIndex = 0;
		bufferSize = 10;
		itemBuffer = new SliceableObject[bufferSize];
	}
	public int Count { get { return nextFreeIndex; } }
	public SliceableObject this[int index] { get { return itemBuffer[index]; }}
	
	public void Push(SliceableObject newItem)
	{
		// Grows by 10 slots at a time, for example from 10 to 20, copying the existing items.
		if (nextFreeIndex == bufferSize)
		{
			ExpandBuffer(10);
		}
		itemBuffer[nextFreeIndex] = newItem;
		nextFreeIndex++;
		nextUsedIndex++;
	}
	public SliceableObject Pop()
	{
		// nextUsedIndex stays equal to Count - 1, so Pop returns the last item pushed.
		var item = itemBuffer[nextUsedIndex];
		nextUsedIndex--;
		nextFreeIndex--;
		return item;	
	}
	public void Clear()
	{
		nextUsedIndex = -1;
		nextFreeIndex = 0;
	}
	
	private void ExpandBuffer(int expandSize)
	{
		bufferSize = bufferSize + expandSize;
		SliceableObject[] copy = itemBuffer;
		itemBuffer = new SliceableObject[bufferSize];
		copy.CopyTo(itemBuffer, 0);
	}
	
	private int nextUsedIndex;
	private int nextFreeIndex;
	private int bufferSize;
	private SliceableObject[] itemBuffer;
}
