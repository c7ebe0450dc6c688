/// <summary>
/// Ring buffer of the last maxItems ids that overwrites the oldest; FromFront(n) reads the id
/// recorded n events before the latest, wrapping past index 0. With buffer 4 and ids 1 to 5
/// recorded, FromFront(0) is 5 and FromFront(1) is 4.
/// </summary>
public class ObjectEventQueue
{
	private int currentItemCount;

	private int lastUsedIndex;

	private int nextFreeIndex;

	private readonly int maxItems;

	private readonly int[] events;

	public ObjectEventQueue(int buffer)
	{
		this.maxItems = buffer;
		this.events = new int[buffer];
		this.Clear();
	}

	public int FromFront(int offset)
	{
		int index = this.lastUsedIndex - offset;
		while (index < 0)
		{
			index += this.maxItems;
		}
		return this.events[index];
	}

	public void RecordEvent(int id)
	{
		this.lastUsedIndex = this.nextFreeIndex;
		this.events[this.nextFreeIndex++] = id;
		if (this.nextFreeIndex == this.maxItems)
		{
			this.nextFreeIndex = 0;
		}
		if (this.currentItemCount < this.maxItems)
		{
			this.currentItemCount++;
		}
	}

	public void Clear()
	{
		this.lastUsedIndex = 0;
		this.nextFreeIndex = 0;
		this.currentItemCount = 0;
	}
}
