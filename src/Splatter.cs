/*
 * Defines a splatter record holding an active flag, remaining life and a sprite, and a growable
 * stack of such records. The stack indexes items 0 to Count-1 in push order, Pop returns the last
 * one, and the buffer grows by 10 slots when full.
 */
using UnityEngine;

public class Splatter 
{
	public bool Active;
	public float Life;
	public SpriteData Sprite;
}

public sealed class SplatterStack 
{
	public SplatterStack()
	{
		nextUsedIndex = -1;
		nextFreeIndex = 0;
		bufferSize = 10;
		itemBuffer = new Splatter[bufferSize];
	}
	public int Count { get { return nextFreeIndex; } }
	public Splatter this[int index] { get { return itemBuffer[index]; }}
	
	public void Push(Splatter newItem)
	{
		if (nextFreeIndex == bufferSize)
		{
			ExpandBuffer(10);
		}
		itemBuffer[nextFreeIndex] = newItem;
		nextFreeIndex++;
		nextUsedIndex++;
	}
	public Splatter Pop()
	{
		var item = itemBuffer[nextUsedIndex];
		nextUsedIndex--;
		nextFreeIndex--;
		return item;	
	}
	public void Clear()
	{
		// Clear resets the indices only; earlier entries stay in the buffer until later pushes
		// overwrite them.
		nextUsedIndex = -1;
		nextFreeIndex = 0;
	}
	
	private void ExpandBuffer(int expandSize)
	{
		bufferSize = bufferSize + expandSize;
		Splatter[] copy = itemBuffer;
		itemBuffer = new Splatter[bufferSize];
		copy.CopyTo(itemBuffer, 0);
	}
	
	private int nextUsedIndex;
	private int nextFreeIndex;
	private int bufferSize;
	private Splatter[] itemBuffer;
}
