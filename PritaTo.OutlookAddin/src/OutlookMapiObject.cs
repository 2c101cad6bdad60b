/*
 * Reads, writes and deletes MAPI properties on an Outlook item's underlying MAPI object, behind
 * Outlook's property accessor interface so it can stand in where that interface is expected. Each
 * call turns a schema name into a property tag in GetPropTag, then hands the tag to a MapiNet
 * routine on the stored object. A nonzero MapiNet result counts as failure: reads return null,
 * while deletes, saves and tag lookups throw. Writes and deletes are committed at once through
 * SaveChanges when the accessor was built with save-on-change set.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
	internal static class OutlookMailItemExtensions
	{
		/// <summary>
		/// Builds a new accessor on every call, with save-on-change off.
		/// </summary>
		public static MapiPropertyAccessor GetNativeMapiPropertyAccessor(this _MailItem mailItem)
		{
			return new MapiPropertyAccessor(mailItem);
		}
	}

	internal class MapiPropertyAccessor : _PropertyAccessor
	{
		private const int MAX_LOGGED_VALUE_LENGTH = 256;
		private readonly stdole.IUnknown _mapiObject;
		/// <summary>
		/// When true, each successful write or delete is followed by SaveChanges; the mail and post
		/// constructors set it false, attachments and address entries true.
		/// </summary>
		private readonly bool _saveOnChange;

		public MapiPropertyAccessor(_MailItem mailItem)
		{
			_mapiObject = (stdole.IUnknown)mailItem.MAPIOBJECT;
			_saveOnChange = false; // unlike other MAPI objects, just changing the schema values of a MailItem writes through, there's no need to Save
		}

		public MapiPropertyAccessor(_PostItem postItem)
		{
			_mapiObject = (stdole.IUnknown)postItem.MAPIOBJECT;
			_saveOnChange = false; // unlike other MAPI objects, just changing the schema values of a PostItem writes through, there's no need to Save
		}

		public MapiPropertyAccessor(Attachment attachment)
		{
			_mapiObject = (stdole.IUnknown)attachment.MAPIOBJECT;
			_saveOnChange = true;
		}

		public MapiPropertyAccessor(AddressEntry addressEntry)
		{
			_mapiObject = (stdole.IUnknown)addressEntry.MAPIOBJECT;
			_saveOnChange = true;
		}

		public MapiPropertyAccessor(stdole.IUnknown mapiObject, bool saveOnChange)
		{
			_mapiObject = mapiObject;
			_saveOnChange = saveOnChange;
		}

		public void SaveChanges()
		{
			int result = MapiNet.MapiSaveChanges(_mapiObject);
			if (result != 0)
			{
				// The MAPI code becomes the inner Win32Exception, so callers can still read it.
				throw NewExceptionWithErrorCode(result, "Failed saving changes.");
			}
		}

		public Application Application => ApplicationWrapper.Current.Outlook;

		public string BinaryToString(object Value)
		{
			throw new NotSupportedException();
		}

		public OlObjectClass Class => OlObjectClass.olPropertyAccessor;

		public object DeleteProperties(ref dynamic SchemaNames)
		{
			// A failure stops the loop, and properties deleted before it stay deleted.
			foreach (string schemaName in SchemaNames)
			{
				DeleteProperty(schemaName);
			}
			return null;
		}

		public void DeleteProperty(string SchemaName)
		{
			ErrorHandling.LogIfMapi("MapiDeleteProp: " + SchemaName, true);

			// No value is given here, so GetPropTag looks the type up from the schema name.
			uint propTag = GetPropTag(SchemaName);
			int result = MapiNet.MapiDeleteProp(_mapiObject, propTag);
			if (result != 0)
			{
				throw NewExceptionWithErrorCode(result, "Failed deleting property value for property " + SchemaName);
			}

			if (_saveOnChange)
			{
				SaveChanges();
			}
		}

		public object GetProperties(object SchemaNames)
		{
			List<object> ret = new List<object>();

			// Results keep the order of the names; a name whose read throws gets the exception
			// object in its slot, so one bad name does not abort the batch.
			foreach (string schemaName in (System.Collections.IEnumerable)SchemaNames)
			{
				try
				{
					object val = GetProperty(schemaName);
					ret.Add(val);
				}
				catch(System.Exception ex)
				{
					ret.Add(ex);
				}
			}

			return ret.ToArray();
		}

		public dynamic GetProperty(string SchemaName)
		{
			uint propTag = GetPropTag(SchemaName);
			object val;
			int result = MapiNet.MapiGetOneProp(_mapiObject, propTag, out val);
			// A failed read returns null and logs its code only with advanced logging on, so a
			// missing property and a failed read look the same to callers.
			if (result != 0)
			{
				if (PritaToSettings.CurrentUser.AdvancedLogging)
				{
					ErrorHandling.Log($"MapiGetProp: {SchemaName} -> error 0x{result:X}", false);
				}
				return null;
			}
			ErrorHandling.LogIfMapi($"MapiGetProp: {SchemaName} = {FormatForLog(val)}", true);
			return val;
		}

		private static string FormatForLog(object value)
		{
			if (value == null)
				return "(null)";
			var str = value.ToString();
			// Example: a 300-character value logs as its first 256 characters followed by "...
			// (300 chars total)".
			if (str.Length <= MAX_LOGGED_VALUE_LENGTH)
				return str;
			return str.Substring(0, MAX_LOGGED_VALUE_LENGTH) + "... (" + str.Length + " chars total)";
		}

		public DateTime LocalTimeToUTC(DateTime Value)
		{
			throw new NotSupportedException();
		}

		public object Parent => throw new NotSupportedException();

		public NameSpace Session => throw new NotSupportedException();

		public object SetProperties(dynamic SchemaNames, dynamic Values)
		{
			int i = 0;
			// Values is read by position, so the i-th name gets the i-th value and Values needs at
			// least as many entries.
			foreach (string schemaName in SchemaNames)
			{
				SetProperty(schemaName, Values[i]);
				++i;
			}
			return null;
		}

		// Set one property. 
		public void SetProperty(string SchemaName, object Value)
		{
			// Null is refused first because the log line and the type dispatch both need Value's
			// runtime type.
			if (Value == null)
			{
				throw new ArgumentNullException("Value");
			}

			ErrorHandling.LogIfMapi($"MapiSetProp: {SchemaName} ({Value.GetType().Name}) = {Value}", true);

			// The .NET type of Value picks the MAPI type used to resolve the tag, so a named
			// property is looked up with the type being written; other types are refused.
			if (Value is string)
			{
				uint propTag = GetPropTag(SchemaName, MapiNet.PropType.PT_UNICODE);
				MapiNet.MapiSetOnePropString(_mapiObject, propTag, (string)Value);
			}
			else if (Value is int)
			{
				uint propTag = GetPropTag(SchemaName, MapiNet.PropType.PT_LONG);
				MapiNet.MapiSetOnePropLong(_mapiObject, propTag, (int)Value);
			}
			else if (Value is bool)
			{
				uint propTag = GetPropTag(SchemaName, MapiNet.PropType.PT_BOOLEAN);
				MapiNet.MapiSetOnePropBool(_mapiObject, propTag, (bool)Value);
			}
			else if (Value is byte[])
			{
				uint propTag = GetPropTag(SchemaName, MapiNet.PropType.PT_BINARY);
				MapiNet.MapiSetOnePropBinary(_mapiObject, propTag, (byte[])Value);
			}
			else if (Value is DateTime)
			{
				uint propTag = GetPropTag(SchemaName, MapiNet.PropType.PT_SYSTIME);
				MapiNet.MapiSetOnePropSysTime(_mapiObject, propTag, (DateTime)Value);
			}
			else
			{
				throw new ArgumentException("Don't know how to set property of type " + Value.GetType(), "Value");
			}

			if (_saveOnChange)
			{
				SaveChanges();
			}
		}

		public object StringToBinary(string Value)
		{
			throw new NotSupportedException();
		}

		public DateTime UTCToLocalTime(DateTime Value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// These explicit members throw, so calls made through _PropertyAccessor get
		/// NotSupportedException while calls on the class get the values above.
		/// </summary>
		Application _PropertyAccessor.Application => throw new NotSupportedException();
		OlObjectClass _PropertyAccessor.Class => throw new NotSupportedException();
		NameSpace _PropertyAccessor.Session => throw new NotSupportedException();

		/// <summary>
		/// For canonical custom schema identifiers - commonly known as non-const MAPI props - the property can be computed
		/// based on the schema name.
		/// </summary>
		private uint GetPropTag(string schemaName, MapiNet.PropType propType = MapiNet.PropType.PT_UNSPECIFIED)
		{
			// Names outside the MAPI schema root throw before any MAPI call.
			if (!schemaName.StartsWith("http://schemas.microsoft.com/mapi/"))
				throw new ArgumentException("schemaName must start with http://schemas.microsoft.com/mapi/");
			// The type only affects the string family; proptag names are parsed as given.
			if (propType == MapiNet.PropType.PT_UNSPECIFIED)
				propType = MapiProps.GetPropertyType(schemaName);

			string[] schemaSegments = schemaName.Substring("http://schemas.microsoft.com/mapi/".Length).Split('/');
			string schemaFamily = schemaSegments[0];
			switch (schemaFamily)
			{
				case "proptag":
					string idWithPrefix = schemaSegments[1];
					if (!idWithPrefix.StartsWith("0x"))
						throw new ArgumentException("proptag must be start with 0x");
					// Example: ".../proptag/0x1234ABCD" parses 1234ABCD as hex, giving tag
					// 0x1234ABCD.
					return uint.Parse(idWithPrefix.Substring(2), System.Globalization.NumberStyles.HexNumber);
				case "string":
					Guid guid = Guid.Parse(schemaSegments[1]);
					string name = schemaSegments[2];
					uint tag;
					// The tag is asked of the MAPI object from the GUID, name and type rather than
					// computed locally.
					int lpResult = MapiNet.MapiGetIDFromName(_mapiObject, guid, name, propType, out tag);
					if (lpResult != 0)
						throw NewExceptionWithErrorCode(lpResult, "Failed getting property tag for property " + schemaName);
					ErrorHandling.LogIfMapi($"MapiPropTag: {schemaName} -> 0x{tag:X8}", true);
					return tag;
				default:
					throw new ArgumentException("Unknown schemaName format: " + schemaName);
			}

		}

		private System.Exception NewExceptionWithErrorCode(int err, string msg)
		{
			return new InvalidOperationException(msg, new Win32Exception(err));
		}
	}

	internal static class PropertyAccessorExtensions
	{
		public static void SaveChanges(this MapiPropertyAccessor propertyAccessor)
		{
			propertyAccessor.SaveChanges();
		}
	}
}
