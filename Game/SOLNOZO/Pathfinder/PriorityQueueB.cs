using static SOLNOZO.Pathfinder.Pathfinder;
namespace SOLNOZO.Pathfinder
{
	public class PriorityQueueB : IPriorityQueue
	{
		private int m_capacity = 10;
		
		private int m_count = 0;
		
		private int[] m_innerList = new int[10];
		
		private PathFinderNodeFast[] mMatrix = null;
		
		
		public PriorityQueueB()
		{
		}
		
		
		public PriorityQueueB(PathFinderNodeFast[] matrix)
		{
			mMatrix = matrix;
		}
		
		
		public PriorityQueueB(PathFinderNodeFast[] matrix, int capacity)
		{
			mMatrix = matrix;
		}
		
		
		private void CheckCapacity(int size)
		{
			while(m_capacity < size)
			{
				m_capacity *= 2;
				int[] newList = new int[m_capacity];
				
				for (int i=0; i<m_count; ++i)
				{
					newList[i] = m_innerList[i];
				}
				
				m_innerList = newList;
			}
		}
		
		
		private void InnerList_Push(int a)
		{
			CheckCapacity(m_count+1);
			m_innerList[m_count] = a;
			++m_count;
		}
		
		
		private int InnerList_PopBack()
		{
			if (m_count < 0)
				return 0;

			--m_count;
			return m_innerList[m_count];
		}


        protected void SwitchElements(int i, int j)
        {
            int h = m_innerList[i];
            m_innerList[i] = m_innerList[j];
            m_innerList[j] = h;
        }


		public int Push(int item)
		{
			// FIRST push the node on to the back
			// of the queue
			int child = m_count;

			InnerList_Push(item);

			while(true)
			{
				// if there is no parent... then we are done reshuffling
				if (child == 0)
					break;

				// find the parent of these children
				// node i has children at 2i + 1 and 2i + 2... therefore
				// node i + 1 has children at 2i + 2 and 2i + 3
				// [0]
				// [1] [2]
				// [3] [4] [5] [6]
				// etc...
				// therefore the parent of node k is (k - 1)/2
				int parent = (child - 1) / 2;

				// if the parent has greater priority than the
				// child then we are done reshuffling
				if (mMatrix[m_innerList[child]].F < mMatrix[m_innerList[parent]].F)
				{
					// otherwise... swap the parent and the child
					int h = m_innerList[child];
					m_innerList[child] = m_innerList[parent];
					m_innerList[parent] = h;
					
					// and continue...
					child = parent;
				}
				else
				{
					break;
				}
			}

			return child;
		}


		public int Pop()
		{
			// remove the first item
			int result = m_innerList[0];
			int parent = 0;
			int next = 0;
			
			m_innerList[0] = m_innerList[m_count-1];
			
			InnerList_PopBack();
			
			while (true)
			{
				next = parent;
				
				int leftChild = 2 * parent + 1;
				int rightChild = 2 * parent + 2;
				
				if (m_count > leftChild && mMatrix[ m_innerList[parent] ].F > mMatrix[ m_innerList[leftChild] ].F)
				{
					parent = leftChild;
				}
				
				if (m_count > rightChild && mMatrix[ m_innerList[parent] ].F > mMatrix[ m_innerList[rightChild] ].F)
				{
					parent = rightChild;
				}

				if (parent == next)
				{
					break;
				}
				
				int h = m_innerList[parent];
				m_innerList[parent] = m_innerList[next];
				m_innerList[next] = h;
			}

			return result;
		}


		public void Update(int i)
		{
			int pos = i;

			while (true)
			{
				if (pos == 0)
					break;

				int parent = (pos - 1) / 2;

				if (mMatrix[ m_innerList[pos] ].F < mMatrix[ m_innerList[parent] ].F)
				{
					SwitchElements(pos, parent);
					pos = parent;
				}
				else
				{
					break;
				}
			}

			if (pos < i)
				return;

			// if unchanged ... try to go down
			while (true)
			{
				int smallest = pos;
				int leftChild = 2 * pos + 1;
				int rightChild = 2 * pos + 2;

				if (m_count > leftChild && mMatrix[ m_innerList[pos] ].F > mMatrix[ m_innerList[leftChild] ].F)
				{
					pos = leftChild;
				}

				if (m_count > rightChild && mMatrix[ m_innerList[pos] ].F > mMatrix[ m_innerList[rightChild] ].F)
				{
					pos = rightChild;
				}
				if (pos == smallest)
				{
					break;
				}

				SwitchElements(pos, smallest);
			}
		}


		// We can use this function to look in to the
		// top/root node without actually performing the two operations
		public int Peek()
		{
			if (m_count > 0)
				return m_innerList[0];
			
			return 0;
		}


		public void Clear()
		{
			m_count = 0;
		}
		
		
		public int Count
		{
			get { return m_count; }
		}

		
		public int this[int index]
		{
		    get
		    {
		        return m_innerList[index];
		    }
		    set
		    {
		       	m_innerList[index] = value;
		        Update(index);
		    }
		}
	}
}
