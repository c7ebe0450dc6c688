/*
 * Growable object stack over an array that gains ten slots whenever it fills; nextUsedIndex stays
 * one below nextFreeIndex and marks the top.
 */
using System;

public sealed class SimpleStack
{
	private int nextUsedIndex;

	private int nextFreeIndex;

	private int bufferSize;

	private object[] itemBuffer;

	public int Count
	{
		get
		{
			return this.nextFreeIndex;
		}
	}

	/// <summary>
	/// Indexes from the bottom, so index 0 is the oldest pushed item, unlike Pop.
	/// </summary>
	public object this[int index]
	{
		get
		{
			return this.itemBuffer[index];
		}
	}

	public SimpleStack()
	{
		this.nextUsedIndex = -1;
		this.nextFreeIndex = 0;
		this.bufferSize = 10;
		this.itemBuffer = new object[10];
	}

	public void Push(object newItem)
	{
		if (this.nextFreeIndex == this.bufferSize)
		{
			this.ExpandBuffer(10);
		}
		this.itemBuffer[this.nextFreeIndex] = newItem;
		this.nextFreeIndex++;
		this.nextUsedIndex++;
	}

	/// <summary>
	/// A popped slot keeps its reference until a later Push overwrites it.
	/// </summary>
	public object Pop()
	{
		object result = this.itemBuffer[this.nextUsedIndex];
		this.nextUsedIndex--;
		this.nextFreeIndex--;
		return result;
	}

	public void Clear()
	{
		this.nextUsedIndex = -1;
		this.nextFreeIndex = 0;
	}

	private void ExpandBuffer(int expandSize)
	{
		this.bufferSize += expandSize;
		object[] oldBuffer = this.itemBuffer;
		this.itemBuffer = new object[this.bufferSize];
		oldBuffer.CopyTo(this.itemBuffer, 0);
	}
}
