using System;
using System.IO;

/// <summary>
/// Integer key to running-total table held in two parallel arrays; only the first count slots are
/// meaningful.
/// </summary>
public class IndexedCount
{
	//relationship between two sub-arrays used to store data
	//uses two sub arrays instead of a Dictionary in order to help with
	//compressing and storage.  Allows us to serialize the array as a string
	//while losing almost nothing in dynamicity
	int count;
	int[] indexes;
	int[] values;
	
	public IndexedCount()
	{
		this.indexes = new int[0];
		this.values = new int[0];
		this.count = 0;
	}
	
	public int Count
	{
		get { return this.count; }
	}

	public int[] Indexes
	{
		get { return this.indexes; }
	}

	public int[] Values
	{
		get { return this.values; }
	}
	
	//finds the value associated with the key
	public int this[int index]
	{
		get
		{
			//search for it
			for(int i = 0; i < this.count; i++)
			{
				if(this.indexes[i] == index)
				{
					// Lookups are linear scans; a key that is absent reads as 0.
					return values[i];
				}
			}
			
			return 0;
		}
	}
	
	public void Add(int key, int value)
	{
		//search for it
		for(int i = 0; i < this.count; i++)
		{
			if(this.indexes[i] == key)
			{
				// Adding to an existing key accumulates rather than replaces.
				this.values[i] += value;
				return;
			}
		}
		
		//expand the arrays if needed
		if(this.count == this.indexes.Length)
		{
			// Arrays grow by 10 slots at a time, e.g. capacity 0, 10, 20.
			this.Expand();
		}
		
		//if we end up here, that means that we need to create a new entry
		this.indexes[this.count] = key;
		this.values[this.count] = value;
		this.count++;
	}

	public void Clear()
	{
		this.count = 0;
		for(int i = 0; i < this.indexes.Length; i++)
		{
			this.indexes[i] = 0;
			this.values[i] = 0;
		}
	}
	
	public void Clear(int key)
	{
		for(int i = 0; i < this.count; i++)
		{
			if(this.indexes[i] == key)
			{
				// Zeroes the value but keeps the key slot, so count does not shrink.
				this.values[i] = 0;
				break;
			}
		}
	}
	
	private void Expand()
	{
		int[] oldI = this.indexes;
		int[] oldV = this.values;
		
		this.indexes = new int[this.indexes.Length + 10];
		this.values = new int[this.values.Length + 10];
		
		//copy the old data over
		oldI.CopyTo(this.indexes, 0);
		oldV.CopyTo(this.values, 0);
	}
	
	public void DebugOutput(System.Text.StringBuilder sb)
	{
		for(int i = 0; i < this.count; i++)
		{
			if(i > 0)
				sb.Append(", ");
			
			sb.Append(this.indexes[i]);
			sb.Append(" => ");
			sb.Append(this.values[i]);
		}
	}
	
	/// <summary>
	/// Base64 of an int32 count followed by count (key, value) int32 pairs, 4 + 8n bytes; for
	/// example 2 entries give 20 bytes and 28 characters.
	/// </summary>
	public string Serialize()
	{
		string result = null;
		using(MemoryStream ms = new MemoryStream())
		{
			using(BinaryWriter writer = new BinaryWriter(ms))
			{
				//write the count
				writer.Write(this.count);
				
				//write out the blocks
				for(int i = 0; i < this.count; i++)
				{
					writer.Write(indexes[i]);
					writer.Write(values[i]);
				}
				
				writer.Flush();
				
				result = System.Convert.ToBase64String(ms.ToArray());
			}
		}
		
		return result;
	}
	
	public void Deserialize(string serString)
	{
		//attempt to deserialize
		try
		{
			byte[] data = System.Convert.FromBase64String(serString);
			using(MemoryStream ms = new MemoryStream(data))
			{
				using(BinaryReader reader = new BinaryReader(ms))
				{
					int newCount = reader.ReadInt32();
					// Each pair takes 8 bytes, so a count needing more than the remaining data is
					// rejected before any arrays are resized.
					if(newCount < 0 || newCount > (ms.Length - ms.Position) / 8)
						throw new FormatException("Invalid IndexedCount entry count");
					
					this.count = newCount;
					
					//expand the arrays if need be
					while(this.count > this.indexes.Length)
						Expand();
					
					//read the pairs
					for(int i = 0; i < this.count; i++)
					{
						this.indexes[i] = reader.ReadInt32();
						this.values[i] = reader.ReadInt32();
					}
				}
			}
		}
		catch
		{
			// Invalid Base64 leaves the table unchanged. A stream that is cut short after the
			// count has been set keeps the new count with partly overwritten pairs.
			UnityEngine.Debug.LogError("Failed to deserialize IndexedCount");
		}
	}
	
	//static version
	public static IndexedCount FromString(string serString)
	{
		IndexedCount result = new IndexedCount();
		result.Deserialize(serString);
		return result;
	}
}
