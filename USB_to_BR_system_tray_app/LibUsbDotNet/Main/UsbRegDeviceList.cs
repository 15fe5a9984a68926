using System;
using System.Collections;
using System.Collections.Generic;

namespace LibUsbDotNet.Main
{
    /// <summary>
    ///   Collection containing a list of <see cref="UsbRegistry" />.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    public class UsbRegDeviceList : IEnumerable<UsbRegistry>
    {
        /// <summary>
        /// The reference never changes. Add is the only member that modifies the contents, and
        /// nothing here removes items.
        /// </summary>
        private readonly List<UsbRegistry> mUsbRegistryList;

        /// <summary>
        ///   Constructor. Initializes an empty <see cref="UsbRegDeviceList"/>
        /// </summary>
        public UsbRegDeviceList()
        {
            mUsbRegistryList = new List<UsbRegistry>();
        }

        private UsbRegDeviceList(IEnumerable<UsbRegistry> usbRegDeviceList)
        {
            // Copies the elements into a fresh inner list, so the new instance does not share
            // storage with the sequence it was built from.
            mUsbRegistryList = new List<UsbRegistry>(usbRegDeviceList);
        }

        #region IEnumerable<UsbRegistry> Members

        /// <summary>
        ///   Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        ///   An <see cref="Generic.IEnumerator{T}" /> that can be used to iterate
        ///   through the collection.
        /// </returns>
        IEnumerator<UsbRegistry> IEnumerable<UsbRegistry>.GetEnumerator()
        {
            return mUsbRegistryList.GetEnumerator();
        }

        /// <summary>
        ///   Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        ///   An <see cref="IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // Forwards to the explicit generic implementation, so both kinds of enumeration walk
            // the inner list the same way. Calling Add while an enumeration is in progress makes
            // List's enumerator throw on its next step.
            return ((IEnumerable<UsbRegistry>)this).GetEnumerator();
        }

        #endregion

        /// <summary>
        ///   Gets the entry at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public UsbRegistry this[int index]
        {
            // An index below zero or at or above Count makes List throw
            // ArgumentOutOfRangeException.
            get { return mUsbRegistryList[index]; }
        }

        /// <summary>
        ///   Number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return mUsbRegistryList.Count; }
        }

        /// <summary>
        ///   Searches for an element that matches the conditions defined by
        ///   the specified predicate, and returns the first occurrence within
        ///   the entire <see cref="UsbRegDeviceList"></see>.
        /// </summary>
        /// <param name = "findUsbPredicate">The <see cref = "Predicate{T}"></see> delegate that defines the conditions of the element to
        ///   search for.</param>
        /// <returns>
        ///   The first element that matches the conditions defined by
        ///   the specified predicate, if found; otherwise, <see langword = "null">
        ///                                                 </see>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <c>findUsbPredicate </c> is null.
        /// </exception>
        public UsbRegistry Find(Predicate<UsbRegistry> findUsbPredicate)
        {
            // Returns null when nothing matches; the predicate is called for each element in order
            // until the first match.
            return mUsbRegistryList.Find(findUsbPredicate);
        }

        /// <summary>
        ///   Retrieves all the elements that match the conditions defined by
        ///   the specified predicate.
        /// </summary>
        /// <param name = "findUsbPredicate">The <see cref = "Predicate{T}"></see> delegate that defines the conditions of the elements to
        ///   search for.</param>
        /// <returns>
        ///   A <see cref = "UsbRegDeviceList"></see> containing all the elements that match
        ///   the conditions defined by the specified predicate, if found; otherwise,
        ///   <see langword = "null">
        ///   </see>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <c>findUsbPredicate </c> is null.
        /// </exception>
        public UsbRegDeviceList FindAll(Predicate<UsbRegistry> findUsbPredicate)
        {
            // Always returns a new list, never null: when nothing matches, List.FindAll yields an
            // empty list, so the result is an empty UsbRegDeviceList. The matches keep their
            // original order.
            return new UsbRegDeviceList(mUsbRegistryList.FindAll(findUsbPredicate));
        }

        /// <summary>
        ///   Searches for an element that matches the conditions defined by the
        ///   specified predicate, and returns the last occurrence within the entire
        ///   <see cref = "UsbRegDeviceList"></see>.
        /// </summary>
        /// <param name = "findUsbPredicate">The <see cref = "Predicate{T}"></see> delegate that defines the conditions of the element to
        ///   search for.</param>
        /// <returns>
        ///   The last element that matches the conditions defined by the specified
        ///   predicate, if found; otherwise, <see langword = "null"></see>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <c>findUsbPredicate </c> is null.
        /// </exception>
        public UsbRegistry FindLast(Predicate<UsbRegistry> findUsbPredicate)
        {
            return mUsbRegistryList.FindLast(findUsbPredicate);
        }

        /// <summary>
        ///   Searches for an element that matches the conditions defined by the
        ///   specified <see cref="UsbDeviceFinder"/>, and returns the first occurrence within the entire
        ///   <see cref = "UsbRegDeviceList"></see>.
        /// </summary>
        /// <param name = "usbDeviceFinder">The <see cref = "usbDeviceFinder"></see>
        ///   that defines the conditions of the element to search for.</param>
        /// <returns>
        ///   The first element that matches the conditions defined by the specified
        ///   <see cref="UsbDeviceFinder"/>, if found; otherwise, <see langword = "null"></see>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <c>findUsbPredicate </c> is null.
        /// </exception>
        public UsbRegistry Find(UsbDeviceFinder usbDeviceFinder)
        {
            // The finder's Check method is turned into a Predicate<UsbRegistry> bound to that
            // finder instance, so it must keep a matching signature.
            return mUsbRegistryList.Find(usbDeviceFinder.Check);
        }

        /// <summary>
        ///   Retrieves all the elements that match the conditions defined by
        ///   the specified <see cref="UsbDeviceFinder"/>.
        /// </summary>
        /// <param name = "usbDeviceFinder">The <see cref = "usbDeviceFinder"></see>
        ///   that defines the conditions of the elements to
        ///   search for.</param>
        /// <returns>
        ///   A <see cref = "UsbRegDeviceList"></see> containing all the elements that match
        ///   the conditions defined by the specified predicate, if found; otherwise,
        ///   an empty <see cref = "UsbRegDeviceList"></see>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <c>findUsbPredicate </c> is null.
        /// </exception>
        public UsbRegDeviceList FindAll(UsbDeviceFinder usbDeviceFinder)
        {
            // Delegates to the predicate overload, so this also returns an empty list rather than
            // null when there is no match.
            return FindAll(usbDeviceFinder.Check);
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified
        ///   <see cref="UsbDeviceFinder"/>, and returns the last occurrence within the entire
        ///   <see cref="UsbRegDeviceList"></see>.
        /// </summary>
        /// <param name = "usbDeviceFinder">The <see cref = "usbDeviceFinder"></see>
        ///   that defines the conditions of the element to search for.</param>
        /// <returns>
        ///   The last element that matches the conditions defined by the specified
        ///   <see cref = "usbDeviceFinder"></see>, if found; otherwise, <see langword = "null"></see>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <c>usbDeviceFinder </c> is null.
        /// </exception>
        public UsbRegistry FindLast(UsbDeviceFinder usbDeviceFinder)
        {
            // The search runs from the end, so when several entries match, the one added last is
            // returned.
            return mUsbRegistryList.FindLast(usbDeviceFinder.Check);
        }

        /// <summary>
        ///   Determines whether an element is in the <see cref="UsbRegDeviceList" />.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="UsbRegDeviceList" />.</param>
        /// <returns><c>true </c> if <c>item</c> is found in the
        ///   <see cref="UsbRegDeviceList" />; otherwise, <c>false</c>.</returns>
        public bool Contains(UsbRegistry item)
        {
            // Uses the same equality as IndexOf, so it is true exactly when IndexOf would return
            // zero or more.
            return mUsbRegistryList.Contains(item);
        }

        /// <summary>
        ///   Copies the elements of the <see cref = "UsbRegDeviceList"></see>
        ///   to an <see cref = "Array"></see>, starting at a particular <see cref = "Array"></see>
        ///   index.
        /// </summary>
        /// <param name = "array">The one-dimensional <see cref = "Array"></see> that is the destination of
        ///   the elements copied from <see cref = "UsbRegDeviceList"></see>.
        ///   The <see cref = "Array"></see> must have zero-based indexing.</param>
        /// <param name = "offset">The zero-based index in array at which copying begins.</param>
        public void CopyTo(UsbRegistry[] array, int offset)
        {
            // Throws if array is null, if offset is negative, or if the space from offset to the
            // end of array is smaller than Count.
            mUsbRegistryList.CopyTo(array, offset);
        }

        /// <summary>
        ///   Searches for the specified object and returns the zero-based index
        ///   of the first occurrence within the entire <see cref = "UsbRegDeviceList"></see>.
        /// </summary>
        /// <param name = "item">The <see cref = "UsbRegistry"></see> to locate in the
        ///   <see cref = "UsbRegDeviceList"></see>.</param>
        /// <returns>
        ///   The zero-based index of the first occurrence of
        ///   <c>item</c> within the <see cref="UsbRegDeviceList" />;
        ///   otherwise, –1.
        /// </returns>
        public int IndexOf(UsbRegistry item)
        {
            // Matching uses the default equality comparer for UsbRegistry. For example, with three
            // entries where the item sits second, the result is 1; if it is absent, the result is
            // -1.
            return mUsbRegistryList.IndexOf(item);
        }

        /// <summary>
        /// Accepts duplicates and null without checking, and always reports true. Being internal,
        /// only this assembly can fill the list; outside callers see a read-only view.
        /// </summary>
        internal bool Add(UsbRegistry item)
        {
            mUsbRegistryList.Add(item);
            return true;
        }

    } // class UsbRegDeviceList
}
