/*
 * Base behaviour for screens that turns Unity input into VSTouch records and forwards them to an
 * InterfaceCollection. Awake builds the tweener, the collection and six VSTouch records: one for
 * the mouse and five indexed by finger id. In the editor, Update first maps the left mouse button
 * to began, moved and ended callbacks. It then passes each real touch to HandleTouch, which picks
 * the callback from the touch phase. Subclasses reach the collection and the tweener through
 * Components and Animate.
 */
using UnityEngine;

using static Game;

public abstract class InterfaceBehaviour : MonoBehaviour
{
    /// <summary>
    /// Receives every began, moved and ended callback produced by Update and HandleTouch.
    /// </summary>
    private InterfaceCollection components;
    /// <summary>
    /// Kept across frames so that MovementTotal can build up over a whole drag.
    /// </summary>
    private VSTouch mouseTouch;
    /// <summary>
    /// Indexed directly by Touch.fingerId.
    /// </summary>
    private VSTouch[] touches;
	
    protected SpriteTweener animations;
	
    protected InterfaceBehaviour()
    {
    }
	
    public InterfaceCollection Components
    {
        get
        {
            return this.components;
        }
    }
	
    public SpriteTweener Animate
    {
        get
        {
            return this.animations;
        }
    }
	
    private void Awake()
    {
        this.animations = new SpriteTweener(100);
        this.components = new InterfaceCollection();
        this.mouseTouch = new VSTouch();
        this.touches = new VSTouch[5];
        for (int i = 0; i < 5; ++i)
        {
            this.touches[i] = new VSTouch();
        }
    }
	
    private void Update()
    {
        // In the editor the mouse stands in for a finger; the touch loop below still runs
        // afterwards.
        if (Application.isEditor)
        {
            // Release is tested before press, so a frame that reports both goes to OnTouchEnded
            // only.
            if (Input.GetMouseButtonUp(0))
            {
                this.mouseTouch.Phase = TouchPhase.Ended;
                this.components.OnTouchEnded(this.mouseTouch);
            }
            else if (Input.GetMouseButtonDown(0))
            {
                this.mouseTouch.Phase = TouchPhase.Began;
                this.mouseTouch.PositionRaw.x = Input.mousePosition.x;
                this.mouseTouch.PositionRaw.y = Input.mousePosition.y;
                this.mouseTouch.Position.x = Input.mousePosition.x;
                // Unity reports mouse y from the bottom of the screen. Position flips it to
                // top-down, so y 100 on a 480-high screen becomes 380, while PositionRaw keeps the
                // unflipped value.
                this.mouseTouch.Position.y = ScreenHelper.ScreenDimensions.y - Input.mousePosition.y;
                this.mouseTouch.MovementDelta = Vector2.zero;
                this.mouseTouch.MovementTotal = Vector2.zero;
                this.components.OnTouchBegan(this.mouseTouch);
            }
            else if (Input.GetMouseButton(0))
            {
                Vector2 newPosition = (Vector2)Input.mousePosition;
                newPosition.y = ScreenHelper.ScreenDimensions.y - newPosition.y;
				
                // A move callback fires only when the flipped position has changed; otherwise the
                // touch is marked stationary with a zero delta and no callback is made.
                if (this.mouseTouch.Position != newPosition)
                {
                    Vector2 difference = newPosition - this.mouseTouch.Position;
					
                    this.mouseTouch.Phase = TouchPhase.Began;
                    this.mouseTouch.PositionRaw = (Vector2)Input.mousePosition;
                    this.mouseTouch.Position = newPosition;
                    this.mouseTouch.MovementDelta = difference;
                    // MovementTotal sums the deltas since the press, which reset it to zero.
                    this.mouseTouch.MovementTotal += difference;
                    this.components.OnTouchMoved(this.mouseTouch);
                }
                else
                {
                    this.mouseTouch.Phase = TouchPhase.Stationary;
                    this.mouseTouch.MovementDelta = Vector2.zero;
                }
            }
        }
		
		
        for (int i = 0; i < Input.touchCount; ++i)
        {
            this.HandleTouch(ref Input.touches[i]);
        }
    }
	
    private void HandleTouch(ref Touch touch)
    {
        // Touches are looked up by finger id, so only ids 0 to 4 have a slot; other fingers are
        // ignored.
        if (touch.fingerId >= touches.Length)
            return;
        var vsTouch = touches[touch.fingerId];
		
        vsTouch.Update(ref touch);
		
        if (touch.phase == TouchPhase.Began)
        {
			
            this.components.OnTouchBegan(vsTouch);
        }
        else if (touch.phase == TouchPhase.Moved)
        {
            this.components.OnTouchMoved(vsTouch);
        }
        else if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
        {
            this.components.OnTouchEnded(vsTouch);
        }
    }
	
}
