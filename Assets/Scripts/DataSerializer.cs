/*
 * Write recurses on the declared type of each field or element to build text. Reading is recursive
 * descent: Read looks at the next non-space character and hands off to ReadString, ReadList or
 * ReadObject, or else takes a bare word, and all of them advance one shared position. Malformed
 * input throws inside the parser, and both public methods turn any exception into false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Writes an object's public fields as plain text and reads them back into the same type. A value
/// is ~ for null, "text" for a string, {field=value;...} for an object or struct (a KeyValuePair
/// as {Key=...;Value=...}), [value,...] for an array or list and [key:value,...] for a dictionary;
/// numbers, bools, enums (as numbers) and Guids are bare words. Fields missing from the text keep
/// their initial values, and fields the type lacks are skipped.
/// </summary>
public static class DataSerializer {
	/// <summary>
	/// On failure it returns false, yet whatever Write appended before the exception stays in
	/// output.
	/// </summary>
	public static bool Serialize<T>(T obj, StringBuilder output) {
		try {
			Write(obj, typeof(T), output);
			return true;
		} catch(Exception) {
			return false;
		}
	}

	public static bool Deserialize<T>(out T obj, string data) {
		obj = default(T);
		try {
			int pos = 0;
			object value = Read(typeof(T), data, ref pos);
			SkipSpace(data, ref pos);
			// Only whitespace may follow the value, so "1 2" read as an int fails.
			if(pos != data.Length)
				return false;
			obj = (T)value;
			return true;
		} catch(Exception) {
			return false;
		}
	}

	static FieldInfo[] Fields(Type type) {
		return type.GetFields(BindingFlags.Public | BindingFlags.Instance);
	}

	static bool IsKeyValuePair(Type type) {
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
	}

	static bool IsList(Type type) {
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
	}

	static bool IsDictionary(Type type) {
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>);
	}

	/// <summary>
	/// Dispatch follows the declared type, not the runtime one: a field typed object that holds a
	/// struct writes as {}, since object has no public fields.
	/// </summary>
	static void Write(object value, Type type, StringBuilder sb) {
		if(value == null) {
			sb.Append('~');
		} else if(type == typeof(string)) {
			sb.Append('"');
			foreach(char c in (string)value) {
				if(c == '"' || c == '\\')
					sb.Append('\\').Append(c);
				else if(c == '\n')
					sb.Append("\\n");
				else if(c == '\r')
					sb.Append("\\r");
				else
					sb.Append(c);
			}
			sb.Append('"');
		} else if(type.IsEnum) {
			// An enum becomes its number, so ColorationColor.Yellow writes as 5.
			sb.Append(Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture));
		} else if(type == typeof(float)) {
			// Invariant culture keeps a dot as the decimal point in every locale, so no comma
			// clashes with the separators.
			sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
		} else if(type == typeof(double)) {
			sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
		} else if(type == typeof(bool)) {
			sb.Append((bool)value ? "true" : "false");
		} else if(type.IsPrimitive || type == typeof(decimal)) {
			sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
		} else if(type == typeof(Guid)) {
			sb.Append(((Guid)value).ToString("D"));
		} else if(IsKeyValuePair(type)) {
			Type[] args = type.GetGenericArguments();
			sb.Append("{Key=");
			Write(type.GetProperty("Key").GetValue(value, null), args[0], sb);
			sb.Append(";Value=");
			Write(type.GetProperty("Value").GetValue(value, null), args[1], sb);
			sb.Append('}');
		} else if(type.IsArray || IsList(type)) {
			Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			sb.Append('[');
			bool first = true;
			foreach(object item in (IEnumerable)value) {
				if(!first)
					sb.Append(',');
				first = false;
				Write(item, element, sb);
			}
			sb.Append(']');
		} else if(IsDictionary(type)) {
			Type[] args = type.GetGenericArguments();
			sb.Append('[');
			bool first = true;
			foreach(DictionaryEntry entry in (IDictionary)value) {
				if(!first)
					sb.Append(',');
				first = false;
				Write(entry.Key, args[0], sb);
				sb.Append(':');
				Write(entry.Value, args[1], sb);
			}
			sb.Append(']');
		} else {
			sb.Append('{');
			bool first = true;
			// Fields are written in reflection order; ReadObject finds them by name, so their
			// order in the text does not matter.
			foreach(FieldInfo field in Fields(type)) {
				if(!first)
					sb.Append(';');
				first = false;
				sb.Append(field.Name).Append('=');
				Write(field.GetValue(value), field.FieldType, sb);
			}
			sb.Append('}');
		}
	}

	static void SkipSpace(string s, ref int pos) {
		while(pos < s.Length && char.IsWhiteSpace(s[pos]))
			pos++;
	}

	static void Expect(string s, ref int pos, char c) {
		SkipSpace(s, ref pos);
		// A mismatch, end of text included, throws FormatException, which Deserialize turns into
		// false.
		if(pos >= s.Length || s[pos] != c)
			throw new FormatException("'" + c + "' expected at " + pos);
		pos++;
	}

	static bool Next(string s, ref int pos, char c) {
		SkipSpace(s, ref pos);
		if(pos < s.Length && s[pos] == c) {
			pos++;
			return true;
		}
		return false;
	}

	static string ReadWord(string s, ref int pos) {
		SkipSpace(s, ref pos);
		int start = pos;
		// A word stops at whitespace or any structural character, so "12;x" yields 12 and leaves
		// the position on the semicolon.
		while(pos < s.Length && "~\",;:=[]{}".IndexOf(s[pos]) < 0 && !char.IsWhiteSpace(s[pos]))
			pos++;
		if(pos == start)
			throw new FormatException("value expected at " + pos);
		return s.Substring(start, pos - start);
	}

	static string ReadString(string s, ref int pos) {
		Expect(s, ref pos, '"');
		StringBuilder sb = new StringBuilder();
		// Text that ends before the closing quote throws IndexOutOfRangeException, which the
		// public methods also catch.
		while(s[pos] != '"') {
			char c = s[pos++];
			if(c == '\\') {
				c = s[pos++];
				if(c == 'n')
					c = '\n';
				else if(c == 'r')
					c = '\r';
			}
			sb.Append(c);
		}
		pos++;
		return sb.ToString();
	}

	static object New(Type type) {
		// Value types start zeroed. A class with a parameterless constructor, private ones
		// included, runs it so field initialisers apply; otherwise the object is made
		// uninitialised, with every field zero or null.
		if(type.IsValueType)
			return Activator.CreateInstance(type);
		if(type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
			return Activator.CreateInstance(type, true);
		return RuntimeHelpers.GetUninitializedObject(type);
	}

	/// <summary> Reads one value of the type; a null type reads and drops it. </summary>
	static object Read(Type type, string s, ref int pos) {
		SkipSpace(s, ref pos);
		if(pos >= s.Length)
			throw new FormatException("value expected at end");
		char c = s[pos];
		if(c == '~') {
			pos++;
			// Null for a value type, such as ~ for an int field, is an error rather than a
			// default.
			if(type != null && type.IsValueType)
				throw new FormatException("null for " + type.Name);
			return null;
		}
		if(c == '"') {
			string str = ReadString(s, ref pos);
			if(type != null && type != typeof(string))
				throw new FormatException("string for " + type.Name);
			return str;
		}
		if(c == '[')
			return ReadList(type, s, ref pos);
		if(c == '{')
			return ReadObject(type, s, ref pos);

		string word = ReadWord(s, ref pos);
		if(type == null)
			return null;
		if(type.IsEnum)
			return Enum.ToObject(type, long.Parse(word, CultureInfo.InvariantCulture));
		if(type == typeof(bool))
			return bool.Parse(word);
		if(type == typeof(Guid))
			return new Guid(word);
		// Numbers and other types go through Convert.ChangeType, which throws on text that does
		// not fit, for example 300 for a byte.
		return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
	}

	static object ReadList(Type type, string s, ref int pos) {
		Expect(s, ref pos, '[');
		bool dictionary = type != null && IsDictionary(type);
		Type[] args = type != null && (dictionary || IsList(type)) ? type.GetGenericArguments() : null;
		// The element type is the array's element type or the first generic argument, which for a
		// dictionary is the key type; any other type throws here.
		Type element = type == null ? null : type.IsArray ? type.GetElementType() : args != null ? args[0] : null;
		if(type != null && element == null)
			throw new FormatException("list for " + type.Name);

		// Items collect in a List even for an array, because the count is known only at the end.
		IList items = type != null && !dictionary ? (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element)) : null;
		IDictionary dict = dictionary ? (IDictionary)Activator.CreateInstance(type) : null;
		if(!Next(s, ref pos, ']')) {
			do {
				object item = Read(element, s, ref pos);
				// A colon marks a key:value entry; outside a dictionary it fails, unless the whole
				// list is being skipped.
				if(Next(s, ref pos, ':')) {
					object value = Read(dictionary ? args[1] : null, s, ref pos);
					if(dictionary)
						dict.Add(item, value);
					else if(type != null)
						throw new FormatException("dictionary for " + type.Name);
				} else if(dictionary) {
					throw new FormatException("':' expected at " + pos);
				} else if(items != null) {
					items.Add(item);
				}
			} while(Next(s, ref pos, ','));
			// A closing bracket must end the items, so [1,] fails when Read finds no value after
			// the comma.
			Expect(s, ref pos, ']');
		}

		if(type == null)
			return null;
		if(dictionary)
			return dict;
		if(type.IsArray) {
			// For example, [1,2] read into int[] fills a List of two and copies it into a new
			// int[2].
			Array array = Array.CreateInstance(element, items.Count);
			items.CopyTo(array, 0);
			return array;
		}
		return items;
	}

	static object ReadObject(Type type, string s, ref int pos) {
		Expect(s, ref pos, '{');
		bool pair = type != null && IsKeyValuePair(type);
		// A KeyValuePair cannot be set field by field, so its key and value are gathered and
		// passed to its constructor.
		object obj = type != null && !pair ? New(type) : null;
		object key = null, value = null;
		if(!Next(s, ref pos, '}')) {
			do {
				string name = ReadWord(s, ref pos);
				Expect(s, ref pos, '=');
				if(pair) {
					Type[] args = type.GetGenericArguments();
					if(name == "Key")
						key = Read(args[0], s, ref pos);
					else
						value = Read(args[1], s, ref pos);
				} else {
					// An unknown name finds no field; its value is still parsed, with a null type,
					// and dropped.
					FieldInfo field = type != null ? type.GetField(name, BindingFlags.Public | BindingFlags.Instance) : null;
					object fieldValue = Read(field != null ? field.FieldType : null, s, ref pos);
					// For a struct, obj is the boxed copy, so SetValue changes the box that is
					// returned.
					if(field != null)
						field.SetValue(obj, fieldValue);
				}
			} while(Next(s, ref pos, ';'));
			Expect(s, ref pos, '}');
		}
		if(pair)
			return Activator.CreateInstance(type, key, value);
		return obj;
	}
}
