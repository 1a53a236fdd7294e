// Stand-in for Unity: ReadOnlyArray<TValue>, a read-only view of (part of) an array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;
        readonly int start;
        readonly int length;

        public ReadOnlyArray(TValue[] array)
        {
            this.array = array;
            start = 0;
            length = array != null ? array.Length : 0;
        }

        public ReadOnlyArray(TValue[] array, int index, int length)
        {
            this.array = array;
            start = index;
            this.length = length;
        }

        public int Count => length;

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= length)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return array[start + index];
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < length; i++)
            {
                yield return array[start + i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
    }
}
