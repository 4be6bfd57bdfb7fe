/*
 * Maps keys to values through WeakReference, so the dictionary does not keep values alive. A key
 * stays until Remove or Clear, even after its value is collected.
 */
using System;
using System.Collections.Generic;

namespace Jalledex
{
/// <summary>
/// 弱引用字典
/// </summary>
/// <typeparam name="K">键类型</typeparam>
/// <typeparam name="V">值类型</typeparam>
public  class WeakDictionary<K, V>
{
	private Dictionary<K, WeakReference> _dict = new Dictionary<K, WeakReference>();

	public V this[K key]
	{
		get
		{
			// A missing key throws KeyNotFoundException; a collected value reads as default(V).
			WeakReference wr = _dict[key];
			if (wr.IsAlive)
				return (V)wr.Target;
			else
				return default(V);
		}
		// Unlike Add, the indexer replaces a live value.
		set { _dict[key] = new WeakReference(value); }
	}
	public ICollection<K> Keys
	{
		get { return _dict.Keys; }
	}
	public ICollection<WeakReference> ReferenceValues
	{
		get
		{
			return _dict.Values;
		}
	}

	/// <summary>
	/// Holds one entry per key, collected values included, read straight from each target.
	/// </summary>
	public List<V> Values
	{
		get
		{
			List<V> list = new List<V>();

			foreach (K key in _dict.Keys)
			{
				list.Add((V)_dict[key].Target);
			}

			return list;
		}
	}

	/// <summary>
	/// A key whose value is still alive is not replaced: an error is logged and the old value
	/// stays. A key whose value was collected reuses its WeakReference.
	/// </summary>
	public void Add(K key, V value)
	{
		if (_dict.ContainsKey(key))
		{
			if (_dict[key].IsAlive)
			{
				Debugger.Error("key exists");
			}
			else
			{
				_dict[key].Target = value;
			}
		}
		else
		{
			WeakReference wr = new WeakReference(value);
			_dict.Add(key, wr);
		}
	}

	public bool ContainsKey(K key)
	{
		return _dict.ContainsKey(key);
	}

	public bool Remove(K key)
	{
		return _dict.Remove(key);
	}

	public void Clear()
	{
		_dict.Clear();
	}

	/// <summary>
	/// Returns true for any key that is present, even when its value has been collected.
	/// </summary>
	public bool TryGetValue(K key, out V value)
	{
		WeakReference wr;
		if (_dict.TryGetValue(key, out wr))
		{
			value = (V)wr.Target;
			return true;
		}
		else
		{
			value = default(V);
			return false;
		}
	}
}

}
