using System.Collections;
using System.Collections.Generic;

namespace Autodesk.GeometryUtilities.BRepAPI
{
    /// <summary>
    /// Represents a TopologicalCollection, which is collection of complex 
    /// <see cref="TopologicalEntity"/>.
    /// </summary>
    /// <typeparam name="T">Type of TopologicalEntity list.</typeparam>
    public class TopologyCollection<T> : IEnumerable<T> where T : TopologicalEntity
    {
        /// <summary>
        /// Order is kept, and IndexOf and the indexer depend on it.
        /// </summary>
        private readonly List<T> _collection = [];

        /// <summary>
        /// Constructor.
        /// </summary>
        internal TopologyCollection() { }

        /// <summary>
        /// Add one <see cref="TopologicalEntity"/> to the collection.
        /// </summary>
        internal void Add(T entity)
        {
            // Duplicates are found with List.Contains, which uses Equals and scans the list, so
            // each Add costs O(n).
            if (_collection.Contains(entity))
                throw new DuplicateEntityException("Collection already contains the entity.");
            _collection.Add(entity);
        }

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        public int Count => _collection.Count;

        /// <summary>
        /// Clear the collection.
        /// </summary>
        public void Clear() => _collection.Clear();

        /// <summary>
        /// Checks if collection contains specific <see cref="TopologicalEntity"/>.
        /// </summary>
        public bool Contains(T entity) => _collection.Contains(entity);

        /// <summary>
        /// Get the index of specific <see cref="TopologicalEntity"/> in the collection.
        /// </summary>
        public int IndexOf(T entity) => _collection.IndexOf(entity);

        /// <summary>
        /// Returns a TopologyCollectionEnumerator object that can be used to 
        /// iterate through the specific type of (T) collection.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // This iterates the live list. Adding to or removing from the collection during a
            // foreach makes the List enumerator throw InvalidOperationException.
            foreach (var entity in _collection)
                yield return entity;
        }

        /// <summary>
        /// Returns a TopologyCollectionEnumerator object that can be used to 
        /// iterate through the collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Remove a <see cref="TopologicalEntity"/> from the collection.
        /// </summary>
        public void Remove(T entity)
        {
            // A missing entity throws instead of being ignored, unlike List.Remove.
            if (!_collection.Contains(entity))
                throw new EntityNotFoundException("Entity was not found.");
            _collection.Remove(entity);
        }

        /// <summary>
        /// Gets the <see cref="TopologicalEntity"/> at the specific index in the collection.
        /// </summary>
        /// <param name="index">Index must >= 0 and &lt; Count.</param>
        /// <returns>The <see cref="TopologicalEntity"/> at the specified index.</returns>
        /// <exception cref="System.IndexOutOfRangeException">Index was out of range.</exception>
        public T this[int index]
        {
            get
            {
                // The bounds are checked here so that out-of-range access throws
                // IndexOutOfRangeException, as documented, and not List's
                // ArgumentOutOfRangeException.
                if (index < 0 || index >= _collection.Count)
                    throw new System.IndexOutOfRangeException("Index was out of range.");
                return _collection[index];
            }
        }
    }
}
