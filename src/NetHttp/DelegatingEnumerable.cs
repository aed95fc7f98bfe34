using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObbeNia.NetHttp {
  /// <summary>
  /// Defines the <see cref="DelegatingEnumerable{T}" />.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public sealed class DelegatingEnumerable<T> : IEnumerable<T> {
    /// <summary>
    /// Both enumerators delegate here. A deferred query is therefore re-run on each enumeration.
    /// </summary>
    private IEnumerable<T> _source;

    /// <summary>
    /// Initializes a new instance of the <see cref="DelegatingEnumerable{T}"/> class.
    /// </summary>
    public DelegatingEnumerable() {
      // With no source, the wrapper enumerates as an empty sequence.
      _source = Enumerable.Empty<T>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DelegatingEnumerable{T}"/> class.
    /// </summary>
    /// <param name="source">The source<see cref="IEnumerable{T}"/>.</param>
    public DelegatingEnumerable(IEnumerable<T> source) {
      // A null source is rejected here, so _source is never null.
      if (source == null) {
        throw new ArgumentNullException("source");
      }
      _source = source;
    }

    /// <summary>
    /// The GetEnumerator.
    /// </summary>
    /// <returns>The <see cref="IEnumerator{T}"/>.</returns>
    public IEnumerator<T> GetEnumerator() {
      return _source.GetEnumerator();
    }
    /// <summary>
    /// The Add.
    /// </summary>
    /// <param name="item">The item<see cref="object"/>.</param>
    public void Add(object item) {
      // Always throws NotSupportedException, so items cannot be added through this wrapper.
      throw new NotSupportedException();
    }

    /// <summary>
    /// The GetEnumerator.
    /// </summary>
    /// <returns>The <see cref="IEnumerator"/>.</returns>
    IEnumerator IEnumerable.GetEnumerator() {
      return _source.GetEnumerator();
    }
  }
}
