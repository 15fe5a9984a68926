using System;
using System.Collections;
using System.Collections.Generic;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// List of <see cref="UsbRegistry"/> device objects.
    /// </summary>
    public class UsbRegDeviceList : IEnumerable<UsbRegistry>
    {
        private readonly List<UsbRegistry> mUsbRegistryList;

        // default ctor
        public UsbRegDeviceList()
        {
            mUsbRegistryList = new List<UsbRegistry>();
        }

        // matching ctor
        private UsbRegDeviceList(IEnumerable<UsbRegistry> usbRegDeviceList)
        {
            // The sequence is copied into a new list, so a FindAll result keeps its contents even
            // if devices are later added to the source list. Both lists still share the same
            // UsbRegistry objects.
            mUsbRegistryList = new List<UsbRegistry>(usbRegDeviceList);
        }

        /// <summary>
        /// Gets an element of the <see cref="UsbRegDeviceList"/>.
        /// </summary>
        public UsbRegistry this[int index]
        {
            get
            {
                // Valid indexes are 0 to Count - 1; anything else throws
                // ArgumentOutOfRangeException.
                return mUsbRegistryList[index];
            }
        }

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int Count
        {
            get
            {
                return mUsbRegistryList.Count;
            }
        }

        /// <summary>
        /// This explicit implementation is reached only through an IEnumerable&lt;UsbRegistry&gt;
        /// reference, for example from LINQ. Calling Add while enumerating makes the enumerator
        /// throw InvalidOperationException.
        /// </summary>
        IEnumerator<UsbRegistry> IEnumerable<UsbRegistry>.GetEnumerator()
        {
            return mUsbRegistryList.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="UsbRegDeviceList"/>.
        /// </summary>
        /// <returns>An <see cref="IEnumerator"/> for the <see cref="UsbRegDeviceList"/>.</returns>
        public IEnumerator GetEnumerator()
        {
            // foreach over this type binds to this public non-generic method, so elements arrive
            // as object and are cast to the loop variable's type. It forwards to the generic
            // implementation so both paths walk the same list.
            return ((IEnumerable<UsbRegistry>)this).GetEnumerator();
        }

        /// <summary>
        /// Search for and returns the first <see cref="UsbRegistry"/> device based on a 
        /// <see cref="UsbDeviceFinder"/> instance callback method.
        /// </summary>
        /// <param name="findUsbPredicate">
        /// A <see cref="UsbDeviceFinder"/> callback method that describes if a <see cref="UsbRegistry"/> device
        /// in the <see cref="UsbRegDeviceList"/> matches the desired device. 
        /// </param>
        /// <returns>The first <see cref="UsbRegistry"/> device that matches the 
        /// <paramref name="findUsbPredicate"/> callback function.</returns>
        public UsbRegistry Find(Predicate<UsbRegistry> findUsbPredicate)
        {
            // Returns null when no device matches, so a missing device cannot be told apart from a
            // null entry. A null predicate throws ArgumentNullException.
            return mUsbRegistryList.Find(findUsbPredicate);
        }

        /// <summary>
        /// Search for and returns a <see cref="UsbRegDeviceList"/> containing all <see cref="UsbRegistry"/>
        /// devices that match a <see cref="UsbDeviceFinder"/> callback method.
        /// </summary>
        /// <param name="findUsbPredicate">
        /// A <see cref="UsbDeviceFinder"/> callback method that describes if a <see cref="UsbRegistry"/> device
        /// in the <see cref="UsbRegDeviceList"/> matches.
        /// </param>
        /// <returns>A <see cref="UsbRegDeviceList"/> containing all <see cref="UsbRegistry"/> devices 
        /// that match the <paramref name="findUsbPredicate"/> callback function.</returns>
        public UsbRegDeviceList FindAll(Predicate<UsbRegistry> findUsbPredicate)
        {
            // The result is empty, never null, when nothing matches. A null predicate throws
            // ArgumentNullException.
            return new UsbRegDeviceList(mUsbRegistryList.FindAll(findUsbPredicate));
        }

        /// <summary>
        /// Search for and returns the last <see cref="UsbRegistry"/> device based on a 
        /// <see cref="UsbDeviceFinder"/> instance callback method.
        /// </summary>
        /// <param name="findUsbPredicate">
        /// A <see cref="UsbDeviceFinder"/> callback method that describes if a <see cref="UsbRegistry"/> device
        /// in the <see cref="UsbRegDeviceList"/> matches the desired device. 
        /// </param>
        /// <returns>The last <see cref="UsbRegistry"/> device that matches the 
        /// <paramref name="findUsbPredicate"/> callback function.</returns>
        public UsbRegistry FindLast(Predicate<UsbRegistry> findUsbPredicate)
        {
            // Returns null when no device matches. The search runs from the end, so with
            // duplicates it returns the latest added.
            return mUsbRegistryList.FindLast(findUsbPredicate);
        }

        /// <summary>
        /// Search for and returns the first <see cref="UsbRegistry"/> device based on 
        /// a <see cref="UsbDeviceFinder"/> instance callback method.
        /// </summary>
        /// <param name="usbDeviceFinder">
        /// An instance of a <see cref="UsbDeviceFinder"/> that holds the desired test parameters.
        /// </param>
        /// <returns>The first <see cref="UsbRegistry"/> device that matches the 
        /// <paramref name="usbDeviceFinder"/> instance.</returns>
        public UsbRegistry Find(UsbDeviceFinder usbDeviceFinder)
        {
            return mUsbRegistryList.Find(usbDeviceFinder.Check);
        }

        /// <summary>
        /// Search for and returns a <see cref="UsbRegDeviceList"/> containing all <see cref="UsbRegistry"/>
        /// devices that match a <see cref="UsbDeviceFinder"/> instance.
        /// </summary>
        /// <param name="usbDeviceFinder">
        /// An instance of a <see cref="UsbDeviceFinder"/> that holds the desired test parameters.
        /// </param>
        /// <returns>A <see cref="UsbRegDeviceList"/> containing all <see cref="UsbRegistry"/> devices 
        /// that match the <paramref name="usbDeviceFinder"/> instance.</returns>
        public UsbRegDeviceList FindAll(UsbDeviceFinder usbDeviceFinder)
        {
            return FindAll(usbDeviceFinder.Check);
        }

        /// <summary>
        /// Search for and returns the last <see cref="UsbRegistry"/> device based on 
        /// a <see cref="UsbDeviceFinder"/> instance callback method.
        /// </summary>
        /// <param name="usbDeviceFinder">
        /// An instance of a <see cref="UsbDeviceFinder"/> that holds the desired test parameters.
        /// </param>
        /// <returns>The last <see cref="UsbRegistry"/> device that matches the 
        /// <paramref name="usbDeviceFinder"/> instance.</returns>
        public UsbRegistry FindLast(UsbDeviceFinder usbDeviceFinder)
        {
            return mUsbRegistryList.FindLast(usbDeviceFinder.Check);
        }

        /// <summary>
        /// Determines whether a <see cref="UsbRegistry"/> device is in the <see cref="UsbRegDeviceList"/>.
        /// </summary>
        public bool Contains(UsbRegistry item)
        {
            return mUsbRegistryList.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the list to a compatible one-dimensional Array, 
        /// starting at the specified index of the target array.
        /// </summary>
        public void CopyTo(UsbRegistry[] array, int offset)
        {
            // Throws if the array has fewer than Count slots from offset onward.
            mUsbRegistryList.CopyTo(array, offset);
        }

        /// <summary>
        /// Returns the zero-based index of the first occurrence of a value in the list or array or in a 
        /// portion of it.
        /// </summary>
        public int IndexOf(UsbRegistry item)
        {
            // Returns -1 when the device is absent. Matching uses the type's default equality.
            return mUsbRegistryList.IndexOf(item);
        }

        /// <summary>
        /// Duplicates are not rejected and the result is always true. Being internal, this is the
        /// only way to fill the list.
        /// </summary>
        internal bool Add(UsbRegistry item)
        {
            mUsbRegistryList.Add(item);
            return true;
        }
    }
}
