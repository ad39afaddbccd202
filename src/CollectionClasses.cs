/*
 * Wraps the library's platforms, applications, data types, commands, location sets, fields,
 * locations, memory pages, memory blocks and update records in collection classes that can be
 * reached from COM. The read-only classes are views over a list handed in by the caller, and the
 * keyed classes index their items by name. Each class passes the generic enumerator out through
 * its COM interface as a plain IEnumerator. Each keyed class also has a COM indexer that takes an
 * object and picks between a name lookup and a position lookup from the runtime type. The page and
 * memory block classes are ordinary modifiable collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    /// <summary>
    /// Read-only list of DSP platforms; COM clients get positional access and enumeration only.
    /// </summary>
    [ComVisible(true)]
    [Guid("51FB5414-CFC2-4e32-89E8-21342D8F4D6B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DSPPlatformCollection : ReadOnlyCollection<DSPPlatform>, IDSPPlatformCollection
    {
        /// <summary>
        /// ReadOnlyCollection wraps the given list rather than copying it, so later changes to that
        /// list show through this collection.
        /// </summary>
        internal DSPPlatformCollection(List<DSPPlatform> list) : base(list) { }

        #region IDSPPlatformCollection Members

        /// <summary>
        /// Explicit interface member, so COM callers can enumerate while .NET callers keep the
        /// generic GetEnumerator.
        /// </summary>
        System.Collections.IEnumerator IDSPPlatformCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Position lookup only; an index outside 0 to Count - 1 throws ArgumentOutOfRangeException
        /// from the base class.
        /// </summary>
        DSPPlatform IDSPPlatformCollection.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("8F51311D-68FA-4ce2-8AE9-A20413B249B7")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ApplicationCollection : ReadOnlyCollection<Application>, IApplicationCollection
    {
        /// <summary>
        /// Same wrapping rule as the platform list: the application list is shared, not copied.
        /// </summary>
        internal ApplicationCollection(List<Application> list) : base(list) { }

        System.Collections.IEnumerator IApplicationCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        Application IApplicationCollection.this[int index]
        {
            get { return this[index]; }
        }
    }

    /// <summary>
    /// Data types keyed by Name. Application.LoadLabels checks Contains and then reads this indexer
    /// to resolve a label's DataType id, so the id in the XML must equal a type's Name exactly.
    /// </summary>
    [ComVisible(true)]
    [Guid("AF5E8EFB-6204-41d9-8546-6E2089565A67")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DataTypeCollection : KeyedCollection<string, DataType>, IDataTypeCollection
    {
        internal DataTypeCollection()
            : base()
        {
        }

        /// <summary>
        /// KeyedCollection reads the key when an item is added, so renaming an item after it was
        /// added does not move it to a new key.
        /// </summary>
        protected override string GetKeyForItem(DataType item)
        {
            return item.Name;
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException. The setter always throws, so an item can't
        /// be replaced by name; the collection changes only through Add and Remove.
        /// </summary>
        public DataType this[string key]
        {
            get { return base[key]; }
            set { throw new InvalidOperationException(); }
        }

        #region IDataTypeCollection Members

        /// <summary>
        /// The runtime type picks the lookup: a string such as "Hex" is a name lookup, while an int
        /// 2 or a short 2 returns the item at position 2. Null throws ArgumentNullException, and
        /// any other type, such as a long or a double, throws KeyNotFoundException.
        /// </summary>
        DataType IDataTypeCollection.this[object index]
        {
            get
            {
                if (index is string)
                    return base[(string)index];
                else if (index is int)
                    return this[Convert.ToInt32(index)];
                else if (index is short)
                    return this[Convert.ToInt16(index)];
                else if (index == null)
                    throw new ArgumentNullException();
                else
                    throw new KeyNotFoundException();
            }
        }

        System.Collections.IEnumerator IDataTypeCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Contains with a string compares against the keys, not item references, so this answers
        /// whether a name is taken.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return this.Contains(key);
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("AA5AA849-D1C2-443d-93FC-147C4E11BFFC")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CommandCollection : KeyedCollection<string, Command>, ICommandCollection
    {
        internal CommandCollection()
            : base()
        {
        }

        protected override string GetKeyForItem(Command item)
        {
            return item.Name;
        }

        public Command this[string key]
        {
            get { return base[key]; }
            set { throw new InvalidOperationException(); }
        }

        #region ICommandCollection Members

        /// <summary>
        /// Same dispatch as the data type indexer: a string gives a name lookup, an int or short
        /// gives a position, and anything else throws.
        /// </summary>
        Command ICommandCollection.this[object index]
        {
            get
            {
                if (index is string)
                    return base[(string)index];
                else if (index is int)
                    return this[Convert.ToInt32(index)];
                else if (index is short)
                    return this[Convert.ToInt16(index)];
                else if (index == null)
                    throw new ArgumentNullException();
                else
                    throw new KeyNotFoundException();
            }
        }

        System.Collections.IEnumerator ICommandCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool ContainsKey(string key)
        {
            return this.Contains(key);
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("650E4495-E363-42d3-AE77-9CE1A219A249")]
    [ClassInterface(ClassInterfaceType.None)]
    public class LocationSetCollection : KeyedCollection<string, LocationSet>, ILocationSetCollection
    {
        internal LocationSetCollection()
            : base()
        {
        }

        protected override string GetKeyForItem(LocationSet item)
        {
            return item.Name;
        }

        public LocationSet this[string key]
        {
            get { return base[key]; }
            set { throw new InvalidOperationException(); }
        }

        #region ILocationSetCollection Members

        LocationSet ILocationSetCollection.this[object index]
        {
            get
            {
                if (index is string)
                    return base[(string)index];
                else if (index is int)
                    return this[Convert.ToInt32(index)];
                else if (index is short)
                    return this[Convert.ToInt16(index)];
                else if (index == null)
                    throw new ArgumentNullException();
                else
                    throw new KeyNotFoundException();
            }
        }

        System.Collections.IEnumerator ILocationSetCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool ContainsKey(string key)
        {
            return this.Contains(key);
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("FE644A99-CA63-4b4e-A5EA-659C3DFC35B0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FieldCollection : KeyedCollection<string, Field>, IFieldCollection
    {
        internal FieldCollection()
            : base()
        {
        }

        protected override string GetKeyForItem(Field item)
        {
            return item.Name;
        }

        public Field this[string key]
        {
            get { return base[key]; }
            set { throw new InvalidOperationException(); }
        }

        #region IFieldCollection Members

        Field IFieldCollection.this[object index]
        {
            get
            {
                if (index is string)
                    return base[(string)index];
                else if (index is int)
                    return this[Convert.ToInt32(index)];
                else if (index is short)
                    return this[Convert.ToInt16(index)];
                else if (index == null)
                    throw new ArgumentNullException();
                else
                    throw new KeyNotFoundException();
            }
        }

        System.Collections.IEnumerator IFieldCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool ContainsKey(string key)
        {
            return this.Contains(key);
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("6242172D-4C05-409f-A04D-BB858AA22785")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SelectedLocationCollection : ReadOnlyCollection<Location>, ISelectedLocationCollection
    {
        internal SelectedLocationCollection(List<Location> list)
            : base(list)
        {
        }

        #region ISelectedLocationCollection Members

        System.Collections.IEnumerator ISelectedLocationCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        Location ISelectedLocationCollection.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("C01BF77A-6F37-4424-90BA-5489352E6B22")]
    [ClassInterface(ClassInterfaceType.None)]
    public class LocationCollection : KeyedCollection<string, Location>, ILocationCollection
    {
        /// <summary>
        /// The key mode is fixed when the collection is built and cannot be changed later.
        /// </summary>
        internal LocationCollection(bool useShortName)
            : base()
        {
            this.useShortName = useShortName;
        }

        private bool useShortName;

        /// <summary>
        /// With the flag false, a location named "core.gain" is stored under "core.gain". With the
        /// flag true it is stored under its ShortName instead. Lookups, ContainsKey and Remove must
        /// then use the same form of name.
        /// </summary>
        protected override string GetKeyForItem(Location item)
        {
            if (this.useShortName)
                return item.ShortName;
            else
                return item.Name;
        }

        /// <summary>
        /// The new keyword hides the base string indexer. Reads go through it, and the setter
        /// always throws, as in the other keyed collections.
        /// </summary>
        public new Location this[string key]
        {
            get { return base[key]; }
            set { throw new InvalidOperationException(); }
        }

        #region ILocationCollection Members

        Location ILocationCollection.this[object index]
        {
            get
            {
                if (index is string)
                    return base[(string)index];
                else if (index is int)
                    return this[Convert.ToInt32(index)];
                else if (index is short)
                    return this[Convert.ToInt16(index)];
                else if (index == null)
                    throw new ArgumentNullException();
                else
                    throw new KeyNotFoundException();
            }
        }

        System.Collections.IEnumerator ILocationCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool ContainsKey(string key)
        {
            return this.Contains(key);
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("21390749-0FAD-4625-9958-1BF009694CE9")]
    [ClassInterface(ClassInterfaceType.None)]
    public class EEPROMPageCollection : Collection<EEPROMPage>, IEEPROMPageCollection
    {
        internal EEPROMPageCollection()
            : base()
        {
        }

        /// <summary>
        /// Collection&lt;T&gt; wraps the given list, so changes through this collection also change
        /// that list, and the other way round.
        /// </summary>
        internal EEPROMPageCollection(IList<EEPROMPage> list) : base(list) { }

        #region IEEPROMPageCollection Members

        System.Collections.IEnumerator IEEPROMPageCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("D42DE38A-2D48-4523-9AC1-0565D4752FF5")]
    [ClassInterface(ClassInterfaceType.None)]
    public class OTPPageCollection : Collection<OTPPage>, IOTPPageCollection
    {
        internal OTPPageCollection()
            : base()
        {
        }

        /// <summary>
        /// Wraps the given list in the same way as the EEPROM page collection.
        /// </summary>
        internal OTPPageCollection(IList<OTPPage> list): base(list){}

        #region IOTPPageCollection Members

        System.Collections.IEnumerator IOTPPageCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("392B36C8-D1F4-405c-A6B7-358F28410510")]
    [ClassInterface(ClassInterfaceType.None)]
    public class MemoryBlockCollection : Collection<MemoryBlock>, IMemoryBlockCollection
    {
        /// <summary>
        /// The only constructor takes an existing list, which the collection wraps rather than
        /// copies.
        /// </summary>
        internal MemoryBlockCollection(IList<MemoryBlock> list) : base(list) { }

        #region IMemoryBlockCollection Members

        System.Collections.IEnumerator IMemoryBlockCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }

    [ComVisible(true)]
    [Guid("AC98F310-8408-45ee-B031-2FB69DDC5A88")]
    [ClassInterface(ClassInterfaceType.None)]
    public class UpdateInfoCollection : ReadOnlyCollection<IUpdateInfo>, IUpdateInfoCollection
    {
        /// <summary>
        /// Public, unlike the other constructors here, so code outside the library can build this
        /// read-only view over its own list.
        /// </summary>
        public UpdateInfoCollection(List<IUpdateInfo> list) : base(list) { }

        #region IUpdateInfoCollection Members

        System.Collections.IEnumerator IUpdateInfoCollection.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        IUpdateInfo IUpdateInfoCollection.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }
}
