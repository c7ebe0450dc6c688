/*
 * Keeps sprites ordered by their Order value in an unbalanced binary search tree. Each node links
 * to its parent, a Previous child holding smaller orders and a Next child holding equal or larger
 * ones. Removed nodes are reset and stacked for reuse, so pushes after removals allocate nothing.
 * GetFirst and GetLast remove and return the lowest and the highest order; Get removes whichever
 * sprite is at the root.
 */
using UnityEngine;
using System;

public sealed class SortedSpriteList
{
	public sealed class SortedSpriteNode
	{
		public SpriteData Sprite;
		public SortedSpriteNode Parent;
		
		public SortedSpriteNode Next;
		public SortedSpriteNode Previous;
		
		public void Reset()
		{
			Sprite = null;
			Parent = null;
			
			Next = null;
			Previous = null;
		}
		
		/// <summary>
		/// Replaces whichever child link points at oldNode, testing Next first, and sets the
		/// replacement's parent. If neither link matches, nothing changes.
		/// </summary>
		public void ChangeNode(SortedSpriteNode oldNode, SortedSpriteNode newNode)
		{
			if(Next == oldNode){
				Next = newNode;
				if(newNode != null)
					newNode.Parent = this;
				return;
			}
			if(Previous == oldNode){
				Previous = newNode;
				if(newNode != null)
					newNode.Parent = this;
				return;
			}
		}
	}
	
	public sealed class SortedSpriteNodeStack
	{
		private int nextUsedIndex;
		private int nextFreeIndex;
		
		private int bufferSize;
		private SortedSpriteNode[] itemBuffer;
		
		public SortedSpriteNodeStack()
		{
			nextUsedIndex = -1;
			nextFreeIndex = 0;
			
			// The free-node stack grows by ten slots; GetNewNode calls Pop only when Count is
			// above zero.
			bufferSize = 10;
			itemBuffer = new SortedSpriteNode[10];
		}
		
		public int Count { get { return nextFreeIndex; } }

		public void Push(SortedSpriteNode newItem)
		{
			if(nextFreeIndex == bufferSize)
			{
				ExpandBuffer(10);
			}
			
			itemBuffer[nextFreeIndex] = newItem;
			
			nextFreeIndex++;
			nextUsedIndex++;
		}
		
		public SortedSpriteNode Pop()
		{
			SortedSpriteNode tmp = itemBuffer[nextUsedIndex];
			
			nextUsedIndex--;
			
			nextFreeIndex--;
			
			return tmp;
		}

		private void ExpandBuffer(int expandSize)
		{
			bufferSize += expandSize;
			
			SortedSpriteNode[] oldBuffer = itemBuffer;
			
			itemBuffer = new SortedSpriteNode[bufferSize];
			
			oldBuffer.CopyTo(itemBuffer, 0);
		}
	}
	
	private int count;
	public int Count { get { return count; } }
	private SortedSpriteNode root;
	
	private SortedSpriteNodeStack freeNodeStack = new SortedSpriteNodeStack();

	public SortedSpriteList ()
	{
	}
	
	void SetRoot(SortedSpriteNode n)
	{
		root = n;
		if(n != null)
			n.Parent = null;
	}
	
	public bool HasSprites{ get { return root != null; } }
	
	/// <summary>
	/// The sprite counts as stored once its node is handed out; ReleaseNode undoes this.
	/// </summary>
	SortedSpriteNode GetNewNode()
	{
		count++;
		return freeNodeStack.Count > 0 ? freeNodeStack.Pop() : new SortedSpriteNode();
	}
	
	void ReleaseNode(SortedSpriteNode n)
	{
		n.Reset();
		freeNodeStack.Push(n);
		
		count--;
	}
	
	public SpriteData Get()
	{
		if (root == null)
		{
			throw new InvalidOperationException("There are no sprites in this list!");
		}
		return ReturnNode(root);
	}
	
	public SpriteData GetFirst()
	{
		if (root == null)
		{
			throw new InvalidOperationException("There are no sprites in this list!");
		}
		
		SortedSpriteNode returnNode = root;
		while(true)
		{
			if(returnNode.Previous == null)
				return ReturnNode(returnNode);

			returnNode = returnNode.Previous;
		}
	}
	
	public SpriteData GetLast()
	{
		if (root == null)
		{
			throw new InvalidOperationException("There are no sprites in this list!");
		}
		
		SortedSpriteNode returnNode = root;
		while(true)
		{
			if(returnNode.Next == null)
				return ReturnNode(returnNode);

			returnNode = returnNode.Next;
		}
	}
	
	public void Push(SpriteData sd)
	{
		SortedSpriteNode node = GetNewNode();
		node.Sprite = sd;
		DistributeNode(node);
	}
	
	/// <summary>
	/// Lifts the node's Previous subtree into its place and reinserts its whole Next subtree from
	/// the root. Order is kept because every node in that subtree is at least as large as the
	/// lifted ones. Example: root 5 with children 3 and 8; removing 5 makes 3 the root, and 8
	/// becomes 3's Next.
	/// </summary>
	private SpriteData ReturnNode(SortedSpriteNode node)
	{
		SpriteData ret = node.Sprite;

		if(node.Parent != null)
		{
			if(node.Previous != null)
			{
				node.Parent.ChangeNode(node, node.Previous);
				DistributeNode(node.Next);
			}
			else if(node.Next != null)
			{
				node.Parent.ChangeNode(node, node.Next);
			}
			else
			{
				node.Parent.ChangeNode(node, null);
			}
		}
		else// Root
		{
			if(node.Previous != null)
			{
				SetRoot(node.Previous);
				DistributeNode(node.Next);
			}
			else if(node.Next != null)
			{
				SetRoot(node.Next);
			}
			else
			{
				SetRoot(null);
			}
		}
		
		ReleaseNode(node);

		return ret;
	}
	
	private void DistributeNode( SortedSpriteNode node )
	{
		if(node == null)
			return;
		
		if (root == null)
		{
			SetRoot(node);
		}
		else
		{
			SortedSpriteNode currentNode = root;
			while(true)
			{
				// Ties go to Next, so a sprite pushed after another with an equal order sits to
				// its right, and GetFirst returns the earlier one.
				if (currentNode.Sprite.Order > node.Sprite.Order)
				{
					if(currentNode.Previous == null)
					{
						currentNode.Previous = node;
						node.Parent = currentNode;
						break;
					}
					currentNode = currentNode.Previous;
				}
				else
				{
					if(currentNode.Next == null)
					{
						currentNode.Next = node;
						node.Parent = currentNode;
						break;
					}
					currentNode = currentNode.Next;
				}
			}
		}
	}
}
