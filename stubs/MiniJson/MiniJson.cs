// Stand-in for the MiniJSON decoder that Jalledex reads its config with: objects become Hashtable,
// arrays ArrayList, numbers double; text that is not JSON gives null.
using System.Collections;
using System.Globalization;
using System.Text;

namespace MiniJsonExtensions
{
	public static class MiniJson
	{
		public static object JsonDecode(string json)
		{
			if (json == null)
				return null;
			int index = 0;
			bool ok = true;
			object value = ParseValue(json, ref index, ref ok);
			SkipWhite(json, ref index);
			return ok && index == json.Length ? value : null;
		}

		static void SkipWhite(string json, ref int index)
		{
			while (index < json.Length && char.IsWhiteSpace(json[index]))
				index++;
		}

		static bool Take(string json, ref int index, string word)
		{
			if (string.CompareOrdinal(json, index, word, 0, word.Length) != 0)
				return false;
			index += word.Length;
			return true;
		}

		static object ParseValue(string json, ref int index, ref bool ok)
		{
			SkipWhite(json, ref index);
			if (index >= json.Length)
			{
				ok = false;
				return null;
			}
			char c = json[index];
			if (c == '{')
				return ParseObject(json, ref index, ref ok);
			if (c == '[')
				return ParseArray(json, ref index, ref ok);
			if (c == '"')
				return ParseString(json, ref index, ref ok);
			if (Take(json, ref index, "true"))
				return true;
			if (Take(json, ref index, "false"))
				return false;
			if (Take(json, ref index, "null"))
				return null;
			int start = index;
			while (index < json.Length && "+-0123456789.eE".IndexOf(json[index]) >= 0)
				index++;
			double number;
			ok = double.TryParse(json.Substring(start, index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			return number;
		}

		static Hashtable ParseObject(string json, ref int index, ref bool ok)
		{
			Hashtable table = new Hashtable();
			index++;
			SkipWhite(json, ref index);
			if (Take(json, ref index, "}"))
				return table;
			while (ok)
			{
				SkipWhite(json, ref index);
				if (index >= json.Length || json[index] != '"')
					break;
				string key = ParseString(json, ref index, ref ok);
				SkipWhite(json, ref index);
				if (!Take(json, ref index, ":"))
					break;
				table[key] = ParseValue(json, ref index, ref ok);
				SkipWhite(json, ref index);
				if (Take(json, ref index, "}"))
					return table;
				if (!Take(json, ref index, ","))
					break;
			}
			ok = false;
			return null;
		}

		static ArrayList ParseArray(string json, ref int index, ref bool ok)
		{
			ArrayList list = new ArrayList();
			index++;
			SkipWhite(json, ref index);
			if (Take(json, ref index, "]"))
				return list;
			while (ok)
			{
				list.Add(ParseValue(json, ref index, ref ok));
				SkipWhite(json, ref index);
				if (Take(json, ref index, "]"))
					return list;
				if (!Take(json, ref index, ","))
					break;
			}
			ok = false;
			return null;
		}

		static string ParseString(string json, ref int index, ref bool ok)
		{
			StringBuilder sb = new StringBuilder();
			index++;
			while (index < json.Length)
			{
				char c = json[index++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (index >= json.Length)
					break;
				char e = json[index++];
				int hex;
				if (e == 'u' && index + 4 <= json.Length && int.TryParse(json.Substring(index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex))
				{
					sb.Append((char)hex);
					index += 4;
				}
				else if ("\"\\/".IndexOf(e) >= 0)
					sb.Append(e);
				else if ("bfnrt".IndexOf(e) >= 0)
					sb.Append("\b\f\n\r\t"["bfnrt".IndexOf(e)]);
				else
					break;
			}
			ok = false;
			return null;
		}
	}
}
