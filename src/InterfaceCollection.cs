/*
 * Defines the base type for touch-driven interface elements, a group element and the growable
 * array stack that holds its children. The group forwards each touch phase and disposal to its
 * children in the order they were added. Each child does its own hit testing, so every child sees
 * every touch.
 */
using System;
using static Game;

public class InterfaceCollection:InterfaceComponent
{
	protected InterfaceComponentList components;
	
	public InterfaceCollection()
	{
		components = new InterfaceComponentList();
	}
	
	public virtual void AddComponent(InterfaceComponent comp)
	{
		components.Push(comp);
	}
	
	override internal void Dispose ()
	{
		for(int i=0;i<components.Count;i++)
		{
			components[i].Dispose();
		}
		// Children are disposed first; emptying the list afterwards keeps a second Dispose from
		// reaching them again.
		components.Clear();
	}	
	
	override internal void OnTouchBegan (VSTouch t)
	{
		for(int i=0;i<components.Count;i++)
		{
			components[i].OnTouchBegan(t);
		}
	}	
	
	override internal void OnTouchMoved (VSTouch t)
	{
		for(int i=0;i<components.Count;i++)
		{
			components[i].OnTouchMoved(t);
		}
	}	
	
	override internal void OnTouchEnded (VSTouch t)
	{
		for(int i=0;i<components.Count;i++)
		{
			components[i].OnTouchEnded(t);
		}
	}	
}
public abstract class InterfaceComponent
{
	virtual internal void OnTouchBegan(VSTouch t){}
	virtual internal void OnTouchMoved(VSTouch t){}
	virtual internal void OnTouchEnded(VSTouch t){}
	
	abstract internal void Dispose();
}
public sealed class InterfaceComponentList
{	
	
	/// <summary>
	/// nextUsedIndex stays one below nextFreeIndex. Count is nextFreeIndex, so indices 0 to Count-1
	/// hold the items in push order.
	/// </summary>
	private int nextUsedIndex;
	private int nextFreeIndex;
	
	private int bufferSize;
	
	private InterfaceComponent[] itemBuffer;
	
	public InterfaceComponentList()
	{
		nextUsedIndex = -1;
		nextFreeIndex = 0;
		
		bufferSize = 10;
		
		itemBuffer = new InterfaceComponent[10];
	}
	
	public int Count { get { return nextFreeIndex; } }
	
	public InterfaceComponent this[int index]
	{
	    get 
	    { 
			return itemBuffer[index];
	    }
	}
	
	public void Push(InterfaceComponent newItem)
	{
		if(nextFreeIndex == bufferSize)
		{
			// Grows by ten slots: the 11th push raises capacity from 10 to 20 and copies the old
			// items across.
			ExpandBuffer(10);
		}
		
		itemBuffer[nextFreeIndex] = newItem;
		
		nextFreeIndex++;
		nextUsedIndex++;
	}
	
	public InterfaceComponent Pop()
	{
		InterfaceComponent tmp = itemBuffer[nextUsedIndex];
		
		nextUsedIndex--;
		
		nextFreeIndex--;
		
		return tmp;
	}
	
	/// <summary>
	/// Only resets the indices; later pushes overwrite the old slots.
	/// </summary>
	public void Clear()
	{
		nextUsedIndex = -1;
		nextFreeIndex = 0;
	}
	
	private void ExpandBuffer(int expandSize)
	{
		bufferSize += expandSize;
		
		InterfaceComponent[] oldBuffer = itemBuffer;
		
		itemBuffer = new InterfaceComponent[bufferSize];
		
		oldBuffer.CopyTo(itemBuffer, 0);
	}
}
