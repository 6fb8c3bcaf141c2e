// Stand-in for Rotorz Reorderable List extras (Rotorz.Extras.Collections): a serializable ordered dictionary.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rotorz.Extras.Collections
{
    /// <summary>Keys and values kept in insertion order in two serialized lists (`_keys`, `_values`); lookup rebuilt lazily.</summary>
    [Serializable]
    public class OrderedDictionary<TKey, TValue>
    {
        [SerializeField] private List<TKey> _keys = new List<TKey>();
        [SerializeField] private List<TValue> _values = new List<TValue>();
        [NonSerialized] private Dictionary<TKey, int> _index;

        Dictionary<TKey, int> Index
        {
            get
            {
                if (_index == null || _index.Count != _keys.Count)
                {
                    _index = new Dictionary<TKey, int>();
                    for (int i = 0; i < _keys.Count; i++) _index[_keys[i]] = i;
                }
                return _index;
            }
        }

        public int Count => _keys.Count;
        public IList<TKey> Keys => _keys.AsReadOnly();
        public bool ContainsKey(TKey key) => Index.ContainsKey(key);

        public TValue this[TKey key]
        {
            get { return _values[Index.TryGetValue(key, out int i) ? i : throw new KeyNotFoundException(key.ToString())]; }
            set { if (Index.TryGetValue(key, out int i)) _values[i] = value; else Add(key, value); }
        }

        public void Add(TKey key, TValue value)
        {
            if (Index.ContainsKey(key)) throw new ArgumentException("Key already present: " + key);
            _keys.Add(key);
            _values.Add(value);
            _index[key] = _keys.Count - 1;
        }
    }

    /// <summary>Editor wrapper type naming a dictionary's entry editor (editor data; no runtime work).</summary>
    public class EditableEntry<T> { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EditableEntryAttribute : Attribute
    {
        public EditableEntryAttribute(Type editableEntryType) { }
    }
}
