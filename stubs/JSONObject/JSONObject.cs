// Stand-in for the JSONObject asset (a small JSON DOM). Parsing is a small parser of its own that
// keeps a string's text as written, escapes included (callers run Regex.Unescape on .str);
// numbers are read into n; unreadable text gives an object of type NULL. ToString writes JSON back.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
	/// <summary>
	/// The JSONObject asset's Type enum also has a BAKED member for text that is written out as it
	/// stands; this stub has none, so code that names Type.BAKED does not compile against it.
	/// </summary>
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	/// <summary>A string's text as written in the JSON, escapes kept; null for other types.</summary>
	public string str;
	public float n;
	public bool b;

	public JSONObject() { }

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY || t == Type.OBJECT) { list = new List<JSONObject>(); }
		if (t == Type.OBJECT) { keys = new List<string>(); }
	}

	public JSONObject(string text)
	{
		if (string.IsNullOrEmpty(text)) { return; }
		int at = 0;
		JSONObject parsed;
		try
		{
			parsed = Parse(text, ref at);
			SkipSpace(text, ref at);
			if (at != text.Length) { parsed = null; }
		}
		catch (System.FormatException) { parsed = null; }
		catch (System.ArgumentOutOfRangeException) { parsed = null; }
		catch (System.IndexOutOfRangeException) { parsed = null; }
		if (parsed == null) { return; }
		type = parsed.type; list = parsed.list; keys = parsed.keys; str = parsed.str; n = parsed.n; b = parsed.b;
	}

	public static JSONObject Create(Type t) { return new JSONObject(t); }

	public bool IsNull { get { return type == Type.NULL; } }

	public int Count { get { return list == null ? -1 : list.Count; } }

	/// <summary>The field's value, or null when absent (or when this is not an object).</summary>
	public JSONObject this[string key]
	{
		get
		{
			if (type != Type.OBJECT) { return null; }
			int i = keys.IndexOf(key);
			return i < 0 ? null : list[i];
		}
	}

	/// <summary>The element, or null past the end.</summary>
	public JSONObject this[int index]
	{
		get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
	}

	public bool HasField(string key) { return this[key] != null; }

	public static implicit operator bool(JSONObject o) { return o != null; }

	public void Add(JSONObject obj)
	{
		if (type != Type.ARRAY && type != Type.OBJECT) { type = Type.ARRAY; list = new List<JSONObject>(); }
		if (type == Type.OBJECT) { keys.Add(list.Count.ToString()); }
		list.Add(obj);
	}

	public void AddField(string name, JSONObject obj)
	{
		if (type != Type.OBJECT) { type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>(); }
		keys.Add(name);
		list.Add(obj);
	}

	public void AddField(string name, string val) { AddField(name, val == null ? new JSONObject() : new JSONObject(Type.STRING) { str = Escape(val) }); }

	public void AddField(string name, int val) { AddField(name, new JSONObject(Type.NUMBER) { n = val }); }

	static string Escape(string s)
	{
		var sb = new StringBuilder();
		foreach (char c in s)
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < 0x20) { sb.Append("\\u").Append(((int)c).ToString("x4")); } else { sb.Append(c); }
					break;
			}
		}
		return sb.ToString();
	}

	public override string ToString()
	{
		var sb = new StringBuilder();
		Write(sb);
		return sb.ToString();
	}

	void Write(StringBuilder sb)
	{
		switch (type)
		{
			case Type.STRING: sb.Append('"').Append(str).Append('"'); break;
			case Type.NUMBER: sb.Append(n.ToString("R", CultureInfo.InvariantCulture)); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.ARRAY:
				sb.Append('[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0) { sb.Append(','); }
					list[i].Write(sb);
				}
				sb.Append(']');
				break;
			case Type.OBJECT:
				sb.Append('{');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0) { sb.Append(','); }
					sb.Append('"').Append(keys[i]).Append("\":");
					list[i].Write(sb);
				}
				sb.Append('}');
				break;
			default: sb.Append("null"); break;
		}
	}

	static void SkipSpace(string s, ref int at)
	{
		while (at < s.Length && char.IsWhiteSpace(s[at])) { at++; }
	}

	static JSONObject Parse(string s, ref int at)
	{
		SkipSpace(s, ref at);
		char c = s[at];
		if (c == '{')
		{
			var obj = new JSONObject(Type.OBJECT);
			at++;
			SkipSpace(s, ref at);
			if (s[at] == '}') { at++; return obj; }
			while (true)
			{
				SkipSpace(s, ref at);
				string key = ReadString(s, ref at);
				SkipSpace(s, ref at);
				if (s[at++] != ':') { throw new System.FormatException(); }
				obj.keys.Add(key);
				obj.list.Add(Parse(s, ref at));
				SkipSpace(s, ref at);
				char sep = s[at++];
				if (sep == '}') { return obj; }
				if (sep != ',') { throw new System.FormatException(); }
			}
		}
		if (c == '[')
		{
			var arr = new JSONObject(Type.ARRAY);
			at++;
			SkipSpace(s, ref at);
			if (s[at] == ']') { at++; return arr; }
			while (true)
			{
				arr.list.Add(Parse(s, ref at));
				SkipSpace(s, ref at);
				char sep = s[at++];
				if (sep == ']') { return arr; }
				if (sep != ',') { throw new System.FormatException(); }
			}
		}
		if (c == '"') { return new JSONObject(Type.STRING) { str = ReadString(s, ref at) }; }
		if (Word(s, ref at, "true")) { return new JSONObject(Type.BOOL) { b = true }; }
		if (Word(s, ref at, "false")) { return new JSONObject(Type.BOOL) { b = false }; }
		if (Word(s, ref at, "null")) { return new JSONObject(); }
		int start = at;
		while (at < s.Length && "+-0123456789.eE".IndexOf(s[at]) >= 0) { at++; }
		return new JSONObject(Type.NUMBER) { n = float.Parse(s.Substring(start, at - start), NumberStyles.Float, CultureInfo.InvariantCulture) };
	}

	static bool Word(string s, ref int at, string word)
	{
		if (string.CompareOrdinal(s, at, word, 0, word.Length) != 0) { return false; }
		at += word.Length;
		return true;
	}

	/// <summary>The text between the quotes, as written.</summary>
	static string ReadString(string s, ref int at)
	{
		if (s[at] != '"') { throw new System.FormatException(); }
		int start = ++at;
		while (s[at] != '"') { at += s[at] == '\\' ? 2 : 1; }
		return s.Substring(start, at++ - start);
	}
}
