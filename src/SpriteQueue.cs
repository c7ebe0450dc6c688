using System;

//This is a cheeseball wrapper to get around some limitations with the native
//implementation with mono. It loses the generic syntax and is slightly slower than the native implementation
//and supports less operations(no foreach).


public class SpriteQueue {
	
	private SpriteData[] array;
	private int tail;
	private int head;
	private int size;
	
    public SpriteQueue()
	{
		array = new SpriteData[0];
		size = 0;
		head = 0;
		tail = 0;
	}
	
	 
    public int Count {
		 
		get { return size; }
	}
	
	
    public void Enqueue(SpriteData s)
	{
		if ( size == array.Length )
		{
			// The queue grows by five slots when full, and the new storage is unwrapped so head is
			// back at 0.
			SetCapacity( array.Length + 5 );
		}
		
		array[tail] = s;
		tail = (tail + 1) % array.Length;
		size++;	
	}
	

	public SpriteData Dequeue() 
	{
		if ( size == 0)	{
			// Dequeueing an empty queue throws rather than returning null.
			throw new InvalidOperationException("InvalidOperation_EmptyQueue");
		}
		
		var removed = array[head];
		array[head] = null;
		head = (head + 1) % array.Length;
		
		size--;
		
		return removed;
	}
	
	
	public void SetCapacity(int capacity) 
	{
		SpriteData[] newarray = new SpriteData[capacity];
		if (size > 0) 
		{
			// When head is before tail the items are contiguous; otherwise they wrap, and the end
			// part is copied before the start part.
			if (head < tail) 
			{
				Array.Copy(array, head, newarray, 0, size);
			} 
			else 
			{
				Array.Copy(array, head, newarray, 0, array.Length - head);
				Array.Copy(array, 0, newarray, array.Length - head, tail);
			}
		}
		
		array = newarray;
		head = 0;
		// When the queue exactly fills the new capacity, tail wraps back to 0.
		tail = (size == capacity) ? 0 : size;
	}
}
