/*
 * Fixed-capacity ring buffer whose Push overwrites the oldest entry once full, plus an enumerator
 * over its backing array. Count grows up to the capacity; Reset empties it without clearing
 * storage.
 */
using System;
using System.Collections;

public class CircularBufferEnum<T> : IEnumerator {
    CircularBuffer<T> m_Collection;
    int m_Position = -1;
 
    public CircularBufferEnum(CircularBuffer<T> a_Collection)
    {
        m_Collection = a_Collection;
    }
 
    object IEnumerator.Current { 
		get { return Current; } 
	}
 
    public bool MoveNext()
    {
        m_Position++;
        return (m_Position < m_Collection.Count);
    }
 
    public void Reset(){m_Position = -1;}
 
    public T Current {
        get {
            try
            {
                // Reads the backing array in storage order; before the first MoveNext index -1 is
                // out of range and surfaces as InvalidOperationException.
                return m_Collection.Buffer[m_Position];
            }
            catch (IndexOutOfRangeException)
            {
                throw new InvalidOperationException();
            }
        }
    }
}

public class CircularBuffer<T> : IEnumerable {
	uint m_Capacity;
	uint m_SamplesCursor;
	uint m_SamplesUsed;
	T[] m_Buffer;
	
	public CircularBuffer(uint a_Capacity) {
		m_Capacity = a_Capacity;
		m_Buffer = new T[m_Capacity];
		m_SamplesCursor = 0;
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
	
	public T this[uint i] {
		get {
			// Index 0 is the oldest entry: with capacity 4 after six pushes the cursor is 2, so
			// this[0] reads slot 2; before filling, the cursor equals Count and this[i] reads slot
			// i.
			uint actual = (m_SamplesCursor + i) % m_SamplesUsed; // push works in index order. 
			return m_Buffer[actual];
		}
	}
	
	public T[] Buffer {
		get {
			return m_Buffer;
		}
	}
	
	public uint Count {
		get {
			return m_SamplesUsed;
		}
	}
	
	public void Reset() {
		m_SamplesCursor = 0;
		m_SamplesUsed = 0;
	}
	
	public void Push(T a_Entry) {
		// Assumption made: Object is full, oldest sample must go, next ring buffer entry will be overwritten. 
		// m_SamplesCursor won't be more than the max capacity
		if (m_SamplesUsed < m_Capacity) {
			m_SamplesUsed++;
		}
		
		m_Buffer[m_SamplesCursor] = a_Entry;
		m_SamplesCursor++;
		// Wraps at capacity, so the cursor always names the next slot to write.
		m_SamplesCursor %= m_Capacity;
	}

	CircularBufferEnum<T> GetEnumerator()
	{
		return new CircularBufferEnum<T>(this);
	}
}
