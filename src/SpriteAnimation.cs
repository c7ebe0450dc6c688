/*
 * Stores an animation as four points per frame; SelectFrame copies one frame's points into Frame
 * (frame 1 uses entries 4 to 7), which the buttons pass to SpriteData.UpdateUV.
 */
using UnityEngine;

public class SpriteAnimation
{
	public int FrameCount;
	public Vector2 FrameSize;
	public Vector2 Origin;
	public Vector2[] Animation;
	public Vector2[] Frame = new Vector2[4];
	
	public SpriteAnimation ()
	{
	}
	
	public void SelectFrame(int frame)
	{
		int index = frame * 4;
		Frame[0] = Animation[index];
		Frame[1] = Animation[index+1];
		Frame[2] = Animation[index+2];
		Frame[3] = Animation[index+3];
	}
}
