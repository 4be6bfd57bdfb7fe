/*
 * Stores items through WeakReference, so the list does not keep them alive; a collected item reads
 * as default(V) but keeps its slot and its place in Count until RemoveAt or Clear.
 */
using System;
using System.Collections.Generic;

namespace Jalledex
{
/// <summary>
/// 弱引用list
/// </summary>
public class WeakList<V>
{
	private List<WeakReference> list = new List<WeakReference>();

	public V this[int index]
	{
		get
		{
			WeakReference wr = list[index];
			if (wr.IsAlive)
				return (V)wr.Target;
			else
				return default(V);
		}
		set { Set(index, value); }
	}

	public int Count
	{
		get { return list.Count; }
	}

	public void Add(V value)
	{
		list.Add(new WeakReference(value));
	}

	public void RemoveAt(int index)
	{
		list.RemoveAt(index);
	}

	/// <summary>
	/// Retargets the existing slot; the index must already exist.
	/// </summary>
	public void Set(int index, V value)
	{
		list[index].Target = value;
	}

	public void Clear()
	{
		list.Clear();
	}
}

}
