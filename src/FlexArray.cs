using UnityEngine;
using System;

/// <summary>
/// A growable array with its own count. Slots from count up to capacity may still hold old values,
/// because Clear and the removes never reset them.
/// </summary>
public class FlexArray<T> {
    T[] mData;
    Int32 mCount;
    Int32 mCapacity;
    bool mIsFixed;

    /// <summary>
    /// Leaves the backing array null with capacity 0. The first Append or InsertAt allocates 64
    /// slots.
    /// </summary>
    public FlexArray() {
    }

    public FlexArray( Int32 capacity ) {
        mData = new T[capacity];
        mCapacity = capacity;
    }

    /// <summary>
    /// Gets the count of s in this collection.
    /// </summary>
    /// <value>The count of this collection.</value>
    public Int32 count {
        get {
            return mCount;
        }
    }

    /// <summary>
    /// Gets the max length of this array.
    /// </summary>
    /// <value>The capacity.</value>
    public Int32 capacity {
        get {
            return mCapacity;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="FlexArray{T}"/> is fixed. This
    /// means you can't add / remove items, only change items.
    /// </summary>
    /// <value><c>true</c> if is fixed; otherwise, <c>false</c>.</value>
    public bool isFixed {
        get {
            return mIsFixed;
        }
        set {
            mIsFixed = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is empty.
    /// </summary>
    /// <value><c>true</c> if is empty; otherwise, <c>false</c>.</value>
    public bool isEmpty {
        get {
            return mCount == 0;
        }
    }

    /// <summary>
    /// Gets the underlying data.
    /// </summary>
    /// <value>The data.</value>
    public T[] data {
        // The backing array itself, which may be longer than count. Only the first count entries
        // are live.
        get {
            return mData;
        }
    }

    /// <summary>
    /// Gets or sets the "i" at the specified index.
    /// </summary>
    /// <param name="index">Index.</param>
    public T this[int index] {
        get {
            // The bounds are checked against count, not capacity, so stale slots past count cannot
            // be read or written here.
            if (index < 0 || index >= mCount) {
                throw new UnityException("out of bounds");
            }
            return mData[index];
        }
        set {
            if (index < 0 || index >= mCount) {
                throw new UnityException("out of bounds");
            }
            mData[index] = value;
        }
    }

    // makes an array of the next size, at least copies the current one over
    void Resize( int capacity ) {
        // isFixed is checked only here, so it stops growth but not changes made within the current
        // capacity.
        if (mIsFixed) {
            throw new UnityException("NiceArray: can't resize when fixed");
        }

        T[] newData = new T[capacity];

        for (int i = 0; i < mCount; i++) {
            newData[i] = mData[i];
        }

        mData = newData;
        mCapacity = capacity;
    }

    /// <summary>
    /// Clears out the flex array. This is just like "RemoveAll", except it 
    /// doesn't actually touch memory, so it's much faster.
    /// </summary>
    public void Clear() {
        // Old references stay in the array, so they are not released for collection until they are
        // overwritten.
        mCount = 0;
    }
    

    /// <summary>
    /// Appends an item to this collection.
    /// </summary>
    /// <param name="item">Item.</param>
    public void Append( T item ) {
        if ( mCount >= mCapacity ) {
            // Grows to at least 64, then doubles. For example, 0 becomes 64 and 64 becomes 128.
            Resize( Mathf.Max( 64, 2 * mCapacity ) );
        }
        mData[mCount] = item;
        mCount++;
    }

    /// <summary>
    /// Contains the specified item
    /// </summary>
    /// <param name="item">Item.</param>
    public bool Contains( T item ) {
        bool found = false;
        for( int i = 0; found == false && i < mCount; i++ ) {
            // The item must be non-null for reference types, since Equals is called on it.
            found = item.Equals(mData[i]);
        }
        return found;
    }

    /// <summary>
    /// Gets the index.
    /// </summary>
    /// <param name="item">Item.</param>
    public bool GetIndex( out int index, T item ) {
        for( int i = 0; i < mCount; i++ ) {
            if (item.Equals(mData[i]) == true ) {
                index = i;
                return true;
            }
        }
        index = -1;
        return false;
    }

    /// <summary>
    /// Inserts the element at the given index.
    /// </summary>
    /// <param name="index">Index.</param>
    public void InsertAt( int index, T item ) {
        // An index equal to count is allowed and appends at the end.
        if (index < 0 || index > mCount) {
            throw new UnityException("out of bounds");
        }

        // resize if needed
        if (mCount >= mCapacity) {
            Resize( Mathf.Max( 64, 2 * mCapacity ) );
        }

        // shift everything over
        for( int i = mCount; i > index; i-- ) {
            mData[i] = mData[i-1];
        }
        
        // insert new item
        mData[index] = item;
        mCount++;
    }

    /// <summary>
    /// Removes the element at the given index using a swap and pop, i.e, it might
    /// insert a different item into the spot of the removed one to preserve array positions.
    /// </summary>
    /// <param name="index">Index.</param>
    public void RemoveUnsortedAt( int index ) {
        // Swap and pop: count drops first so it indexes the last item, which is copied into the
        // hole. Removing [a,b,c] at 0 gives [c,b], and removing the last item copies it onto
        // itself.
        if (index < 0 || index >= mCount) {
            throw new UnityException("out of bounds");
        }

        // expected that there is atleast 1 object in the array
        // because it's outside bounds
        mCount--;

        // swap from end into index
        mData[index] = mData[mCount];
    }

    /// <summary>
    /// Removes the item from the array, using a swap and pop, i.e. it might
    /// insert a different item into the spot of the removed one to preserve array positions.
    /// </summary>
    /// <param name="item">The element.</param>
    public void RemoveUnsorted( T item ) {
        int index;
        if (GetIndex(out index, item)) {
            RemoveUnsortedAt(index);
        }
    }

    /// <summary>
    /// Removes the element at the given index, preserving array ordering.
    /// </summary>
    /// <param name="index">Index.</param>
    public void RemoveSortedAt( int index ) {
        // Count drops first so the shift reads up to the old last slot. Removing [a,b,c] at 0
        // gives [b,c], at O(n) cost.
        if (index < 0 || index >= mCount) {
            throw new UnityException("out of bounds");
        }

        // update occupied count, to not be out of bounds
        mCount--;

        // shift everything
        for( int i = index; i < mCount; i++ ) {
            mData[i] = mData[i+1];
        }
    }

    /// <summary>
    /// Removes the item from the array, preserving array ordering.
    /// </summary>
    /// <param name="item">The element.</param>
    public void RemoveSorted( T item ) {
        int index;
        if (GetIndex(out index, item)) {
            RemoveSortedAt(index);
        }
    }

    /// <summary>
    /// Sets a region of the array as the given item.
    /// If the region is outside the capcity of
    /// the array, it will expand the array as needed.
    /// </summary>
    /// <param name="startIndex">Start index.</param>
    /// <param name="count">Count.</param>
    public void Fill( Int32 startIndex, Int32 count, T item ) {
        // The start must lie inside the current count, so a fill can overwrite and extend from an
        // existing element but cannot begin past the end.
        if (startIndex < 0 || startIndex >= mCount || count < 0) {
            throw new UnityException("out of bounds");
        }

        if (mCount + count > mCapacity) {
            // Growth is sized from count plus fill length, which always covers startIndex plus
            // count. For example, count 40 and fill 30 give capacity 140.
            Resize( Mathf.Max( 64, 2 * (mCount + count) ) );
        }

        for( int i = 0; i < count; i++ ) {
            mData[startIndex + i] = item;
        }

        // Count grows only to the end of the filled range. For example, count 5, start 2 and fill
        // 10 give count 12.
        mCount = Mathf.Max( mCount, startIndex + count );
    }
}
