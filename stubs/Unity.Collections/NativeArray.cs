// Stand-in for Unity.Collections.NativeArray<T>, Allocator and NativeArrayOptions: a fixed-length buffer over a managed T[].
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
	public enum Allocator
	{
		Invalid = 0,
		None = 1,
		Temp = 2,
		TempJob = 3,
		Persistent = 4,
	}

	public enum NativeArrayOptions
	{
		UninitializedMemory = 0,
		ClearMemory = 1,
	}

	public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
	{
		T[] m_Buffer;

		/// <summary>
		/// Both the allocator and the options are ignored, so the buffer is always zeroed, even
		/// with UninitializedMemory, where Unity leaves the contents undefined.
		/// </summary>
		public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) {
			if (length < 0) throw new ArgumentOutOfRangeException();
			m_Buffer = new T[length];
		}

		public NativeArray(T[] array, Allocator allocator) {
			if (array == null) throw new ArgumentNullException(nameof(array));
			m_Buffer = (T[])array.Clone();
		}

		public NativeArray(NativeArray<T> array, Allocator allocator) {
			m_Buffer = (T[])array.Buffer.Clone();
		}

		T[] Buffer => m_Buffer ?? throw new InvalidOperationException();

		public int Length => m_Buffer?.Length ?? 0;

		public T this[int index] {
			get => Buffer[index];
			set => Buffer[index] = value;
		}

		public void Dispose() { m_Buffer = null; }

		internal T[] ToArray() => (T[])Buffer.Clone();
		IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)Buffer).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => Buffer.GetEnumerator();

		public bool Equals(NativeArray<T> other) => ReferenceEquals(m_Buffer, other.m_Buffer);
		public override bool Equals(object obj) => obj is NativeArray<T> other && Equals(other);
		public override int GetHashCode() => m_Buffer?.GetHashCode() ?? 0;
	}
}
