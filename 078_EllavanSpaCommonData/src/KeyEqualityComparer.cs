using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Реализует сравнение двух отдельных объектов определенного типа на равенство по ключу объекта.
	/// </summary>
	/// <typeparam name="T">Сравниваемый объект.</typeparam>
	/// <typeparam name="TKey">Тип ключа объекта.</typeparam>
	public class KeyEqualityComparer<T, TKey> : IComparer<T> where T : class where TKey : IComparable
	{
		/// <summary>
		/// Создает экземпляр <see cref="KeyEqualityComparer{T,TKey}"/>.
		/// </summary>
		/// <param name="keyExtractor">Метод извлечения ключа объекта.</param>
		public KeyEqualityComparer(Func<T, TKey> keyExtractor)
		{
			_keyExtractor = keyExtractor; 
		}

		/// <inheritdoc/>
		public int Compare(T x, T y)
		{
			// Nulls sort first: two nulls are equal, and null is less than any object.
			if (x == null)
			{
				if (y != null) return -1;
				return 0;
			}

			if (y == null) return 1;

			// Keys are compared by their own CompareTo; a null key from x throws
			// NullReferenceException.
			return _keyExtractor(x).CompareTo(_keyExtractor(y));
		}

		private readonly Func<T, TKey> _keyExtractor;
	}
}
