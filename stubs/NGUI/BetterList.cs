// Stand-in for the NGUI widget library: BetterList<T>, NGUI's list with a public buffer and size.
public class BetterList<T>
{
	public T[] buffer;
	public int size = 0;

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length)
		{
			T[] newList = new T[(buffer == null) ? 32 : buffer.Length << 1];
			if (buffer != null && size > 0)
			{
				buffer.CopyTo(newList, 0);
			}
			buffer = newList;
		}
		buffer[size++] = item;
	}
}
