/*
 * Holds a set of typed values keyed by integer ID, and writes them to or reads them from a stream
 * through StreamHelper. Each Set method stores one Element in the hashtable and replaces any
 * element with the same ID. The Get methods look an element up by its ID. Encode walks the table
 * and writes each element as its ID, a type byte and its value, with the element count first if
 * asked. Decode reads that layout back into the table, and ComputeEncodedSize predicts how many
 * bytes Encode will write. Decode adds to whatever the bag already holds, so an ID that is already
 * present makes decoding fail partway through.
 */
using System;
using System.Collections;
using System.Text;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Keeps a set of typed message elements keyed by ID and encodes/decodes them to a stream.
    /// </summary>
    public class PropertyBag
    {
        /// <summary>
        /// Type of a message element
        /// </summary>
        public enum ElementType : short
        {
            /// <summary>
            /// Encode writes each value as a single byte. No element stored by the Set methods or
            /// by Decode has Unknown (999), so only the codes 1 to 7 ever reach the stream.
            /// </summary>
            eElementType_Short = 1,
            eElementType_Integer = 2,
            eElementType_Long = 3,
            eElementType_String = 4,
            eElementType_Binary = 5,
            eElementType_Boolean = 6,
            eElementType_DateTime = 7,
            eElementType_Unknown = 999
        }

        /// <summary>
        /// Internal class to keep track of a message element and its value and type
        /// </summary>
        private class Element
        {
            /// <summary>
            /// Only the field that matches _type carries meaning; the other fields stay at their
            /// defaults.
            /// </summary>
            public int _ID;
            public ElementType _type = ElementType.eElementType_Unknown;
            public string _stringVal;
            public int _intVal;
            public long _longVal;
            public short _shortVal;
            public byte[] _binaryVal;
            public bool _booleanVal;
            public DateTime _dateTimeVal;
        }

        /// <summary>
        /// Maps the boxed int ID to its Element, so each ID appears at most once. Hashtable
        /// enumeration order is unspecified, so the order of encoded elements need not follow the
        /// order in which they were set.
        /// </summary>
        private Hashtable _elementList = new Hashtable();

        /// <summary>
        /// Pass bIncludeNumElements as true when the reader will call the one-argument Decode,
        /// because that overload reads the count first.
        /// </summary>
        public void Encode(System.IO.Stream stream, bool bIncludeNumElements)
        {
            // no exceptions to catch here - just let them bubble up...
            {
                StreamHelper helper = new StreamHelper(stream);

                if (bIncludeNumElements)
                    helper.PutInt(_elementList.Count);

                IDictionaryEnumerator properties = _elementList.GetEnumerator();

                while (properties.MoveNext())
                {
                    /*
						* All fields are encoded as follows:
						* ID (int)
						* Type (byte)
						* Value (variable length - see below)
						*/

                    DictionaryEntry entry = (DictionaryEntry)properties.Current;
                    Element element = (Element)entry.Value;

                    // Field ID
                    helper.PutInt(element._ID);

                    // Field Type

                    byte type = (byte)element._type;
                    helper.PutByte(type);

                    // Field Value --> different data type depending on Field type

                    switch (element._type)
                    {
                        // There is no default case, but every stored element has a type from 1 to
                        // 7, so one of these cases always writes the value.
                        case ElementType.eElementType_Short:
                            helper.PutShort(element._shortVal);
                            break;
                        case ElementType.eElementType_Integer:
                            helper.PutInt(element._intVal);
                            break;
                        case ElementType.eElementType_Long:
                            helper.PutLong(element._longVal);
                            break;
                        case ElementType.eElementType_String:
                            // Strings are written as UTF-8 bytes through PutBinary, and
                            // ComputeEncodedSize counts them as a 4-byte length plus those bytes.
                            // A null string makes GetBytes throw ArgumentNullException.
                            byte[] stringBytes = Encoding.UTF8.GetBytes(element._stringVal);
                            helper.PutBinary(stringBytes);
                            break;
                        case ElementType.eElementType_Binary:
                            helper.PutBinary(element._binaryVal);
                            break;
                        case ElementType.eElementType_Boolean:
                            // True is written as 1 and false as 0; Decode reads only 1 as true.
                            if (element._booleanVal)
                                helper.PutByte(1);
                            else
                                helper.PutByte(0);
                            break;
                        case ElementType.eElementType_DateTime:
                            // Six shorts carry the year through the second. Milliseconds and
                            // DateTimeKind are not written, so a value that has milliseconds
                            // decodes without them.
                            helper.PutShort((short)element._dateTimeVal.Year);
                            helper.PutShort((short)element._dateTimeVal.Month);
                            helper.PutShort((short)element._dateTimeVal.Day);
                            helper.PutShort((short)element._dateTimeVal.Hour);
                            helper.PutShort((short)element._dateTimeVal.Minute);
                            helper.PutShort((short)element._dateTimeVal.Second);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Use this overload for streams written by Encode(stream, true); passing -1 makes the
        /// other overload read the count from the stream first.
        /// </summary>
        public void Decode(System.IO.Stream inStream)
        {
            Decode(inStream, -1);
        }

        /// <summary>
        /// A numElements of -1 means the count is read from the stream. Any other value is used as
        /// the count directly, so zero, or a negative value other than -1, reads nothing.
        /// </summary>
        public void Decode(System.IO.Stream inStream, int numElements)
        {
            StreamHelper helper = new StreamHelper(inStream);

            // If this is a full fledged Propertybag instance, then we need to read
            // the number of elements that is encoded in it otherwise if we invoke
            // this method from a derived class constructor then the second form will
            // be used where we specify the number of elements to read.

            if(numElements == -1)
                numElements =  helper.ReadInt();

                for (int i = 0; i < numElements; i++)
                    {
                    /*
						* All elements must be encoded in this way:
						* ID (int)
						* Type (byte)
						* Value (variable length - see below)
						*/
                    Element element = new Element();

                    element._ID = helper.ReadInt();

                    // The byte is cast straight to ElementType. A byte outside 1 to 7 matches no
                    // case and reaches the default throw, which stops decoding with the earlier
                    // elements already in the bag.
                    element._type = (ElementType)helper.ReadByte();

                    switch (element._type)
                    {
                        case ElementType.eElementType_Short:
                            element._shortVal = helper.ReadShort();
                            break;
                        case ElementType.eElementType_Integer:
                            element._intVal = helper.ReadInt();
                            break;
                        case ElementType.eElementType_Long:
                            element._longVal = helper.ReadLong();
                            break;
                        case ElementType.eElementType_String:
                            element._stringVal = helper.ReadString();
                            break;
                        case ElementType.eElementType_Binary:
                            element._binaryVal = helper.ReadBinary();
                            break;
                        case ElementType.eElementType_Boolean:
                            // Any byte other than 1, for example 2 or 255, decodes as false.
                            element._booleanVal = (helper.ReadByte() == 1);
                            break;
                        case ElementType.eElementType_DateTime:
                            short year = helper.ReadShort();
                            short month = helper.ReadShort();
                            short day = helper.ReadShort();
                            short hour = helper.ReadShort();
                            short minute = helper.ReadShort();
                            short second = helper.ReadShort();
                            // The DateTime constructor throws ArgumentOutOfRangeException if the
                            // six fields do not form a valid date and time, for example a month of
                            // 13.
                            element._dateTimeVal = new DateTime(year, month, day, hour, minute, second);
                            break;
                        default:
                            throw new ElementException("Element with unknown data type", element._ID);
                    }

                    // Hashtable.Add throws ArgumentException if this ID is already in the bag.
                    // That can come from an earlier element in the same stream or from a prior Set
                    // or Decode.
                    _elementList.Add(element._ID, element); // Add to dictionary
                }
        }

        /// <summary>
        /// This is the value Encode writes first when it is asked to include the element count.
        /// </summary>
        public int NumElements
        {
            get { return _elementList.Count; }
        }

        /// <summary>
        /// Follows Encode's layout without writing anything. It counts 4 bytes for the optional
        /// count, then for each element 4 bytes for the ID, 1 for the type and the size of the
        /// value. Example: with the count, an int element and the string "abc" give 4 + (4+1+4) +
        /// (4+1+4+3) = 25.
        /// </summary>
        public long ComputeEncodedSize(bool bIncludeNumElements)
        {
            long totalSize = 0;

            if (bIncludeNumElements)
                totalSize += 4; // for num elements

            IDictionaryEnumerator properties = _elementList.GetEnumerator();

            while (properties.MoveNext())
            {
                /*
					* All fields are encoded as follows:
					* ID (int)
					* Type (byte)
					* Value (variable length - see below)
					*/

                DictionaryEntry entry = (DictionaryEntry)properties.Current;
                Element element = (Element)entry.Value;

                // add 4 bytes for element ID
                totalSize += 4;

                // Add 1 byte for element type (length and value are added below)
                totalSize++;

                // Field Value --> different data type depending on Field type

                switch (element._type)
                {
                    case ElementType.eElementType_Short:
                        totalSize += 2; // for value
                        break;
                    case ElementType.eElementType_Integer:
                        totalSize += 4; // for value
                        break;
                    case ElementType.eElementType_Long:
                        totalSize += 8; // for value
                        break;
                    case ElementType.eElementType_String:
                        // add 4 bytes for length of string plus number of bytes in encoded string
                        // ASSUMPTION: 4 bytes are enough for string length - don't encode strings > 4,000,000,000
                        totalSize += 4;
                        // The UTF-8 byte count is added, not the character count, so "é" adds 2
                        // bytes. A null string throws here, as it does in Encode.
                        totalSize += System.Text.Encoding.UTF8.GetBytes(element._stringVal).Length;
                        break;
                    case ElementType.eElementType_Binary:
                        // add 4 bytes for length of data field plus number of bytes in data field
                        // ASSUMPTION: 4 bytes are enough for binary data length - don't encode data buffer > 4,000,000,000
                        totalSize += 4;
                        // A null binary value throws NullReferenceException here.
                        totalSize += element._binaryVal.Length;
                        break;
                    case ElementType.eElementType_Boolean:
                        totalSize++; // for value
                        break;
                    case ElementType.eElementType_DateTime:
                        // Two bytes for each of the six shorts that Encode writes.
                        totalSize += 6 * 2; // for year, month, day, hour, minute, second = 6 shorts = 12 bytes
                        break;
                    default:
                        // No element made by the Set methods or by Decode reaches this case, since
                        // all of them carry types 1 to 7.
                        throw (new ElementException("Invalid element type" + (short)element._type));
                }
            }
            return totalSize;
        }

        public void SetElementString(int elementID, string theValue)
        {
            // Hashtable.Add throws on an existing key, so any element with this ID is removed
            // first; Remove on a missing ID does nothing. The new element therefore replaces the
            // old one even if its type was different. Every Set method below follows the same
            // pattern.
            _elementList.Remove(elementID);
            Element elem = new Element();
            elem._ID = elementID;
            elem._type = ElementType.eElementType_String;
            elem._stringVal = theValue;
            _elementList.Add(elementID, elem);
        }

        public void SetElementInt(int elementID, int theValue)
        {
            _elementList.Remove(elementID);
            Element elem = new Element();
            elem._ID = elementID;
            elem._type = ElementType.eElementType_Integer;
            elem._intVal = theValue;
            _elementList.Add(elementID, elem);
        }

        public void SetElementLong(int elementID, long theValue)
        {
            _elementList.Remove(elementID);
            Element elem = new Element();
            elem._ID = elementID;
            elem._type = ElementType.eElementType_Long;
            elem._longVal = theValue;
            _elementList.Add(elementID, elem);
        }

        public void SetElementShort(int elementID, short theValue)
        {
            _elementList.Remove(elementID);
            Element elem = new Element();
            elem._ID = elementID;
            elem._type = ElementType.eElementType_Short;
            elem._shortVal = theValue;
            _elementList.Add(elementID, elem);
        }

        public void SetElementBinary(int elementID, byte[] theValue)
        {
            _elementList.Remove(elementID);
            Element elem = new Element();
            elem._ID = elementID;
            elem._type = ElementType.eElementType_Binary;
            // The array reference is stored, not copied, so later changes to the caller's array
            // change what Encode writes.
            elem._binaryVal = theValue;
            _elementList.Add(elementID, elem);
        }

        public void SetElementBoolean(int elementID, bool theValue)
        {
            _elementList.Remove(elementID);
            Element elem = new Element();
            elem._ID = elementID;
            elem._type = ElementType.eElementType_Boolean;
            elem._booleanVal = theValue;
            _elementList.Add(elementID, elem);
        }

        public void SetElementDateTime(int elementID, DateTime theValue)
        {
            _elementList.Remove(elementID);
            Element elem = new Element();
            elem._ID = elementID;
            elem._type = ElementType.eElementType_DateTime;
            // The full DateTime is kept in the bag, but a round trip through Encode and Decode
            // loses its milliseconds.
            elem._dateTimeVal = theValue;
            _elementList.Add(elementID, elem);
        }

        public void RemoveElement(int elementID)
        {
            // Removing an ID that is not present does nothing.
            _elementList.Remove(elementID);
        }

        public string GetElementString(int elementID)
        {
            // The Hashtable indexer returns null for a missing ID, and that becomes an
            // ElementException. The stored type is not checked, so reading through the wrong
            // getter returns that getter's field default; for example, this method returns null
            // for an Integer element.
            Element elem = (Element)_elementList[elementID];
            if (elem == null)
                throw new ElementException("Element not found", elementID);
            return elem._stringVal;
        }

        public short GetElementShort(int elementID)
        {
            Element elem = (Element)_elementList[elementID];
            if (elem == null)
                throw new ElementException("Element not found", elementID);
            // An element stored as another type returns 0 here, because _shortVal was never set.
            return elem._shortVal;
        }

        public int GetElementInt(int elementID)
        {
            Element elem = (Element)_elementList[elementID];
            if (elem == null)
                throw new ElementException("Element not found", elementID);
            return elem._intVal;
        }

        public long GetElementLong(int elementID)
        {
            Element elem = (Element)_elementList[elementID];
            if (elem == null)
                throw new ElementException("Element not found", elementID);
            return elem._longVal;
        }

        public byte[] GetElementBinary(int elementID)
        {
            Element elem = (Element)_elementList[elementID];
            if (elem == null)
                throw new ElementException("Element not found", elementID);
            return elem._binaryVal;
        }

        public bool GetElementBoolean(int elementID)
        {
            Element elem = (Element)_elementList[elementID];
            if (elem == null)
                throw new ElementException("Element not found", elementID);
            return elem._booleanVal;
        }

        public DateTime GetElementDateTime(int elementID)
        {
            Element elem = (Element)_elementList[elementID];
            if (elem == null)
                throw new ElementException("Element not found", elementID);
            return elem._dateTimeVal;
        }

        /// <summary>
        /// Returns true for an element of any type, so it does not tell which getter holds a
        /// meaningful value.
        /// </summary>
        public bool ElementExists(int elementID)
        {
            return (Element)_elementList[elementID] != null;
        }
    }
}
