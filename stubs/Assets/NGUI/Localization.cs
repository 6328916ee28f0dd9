// Stand-in for NGUI: Localization and UILocalize. The key table is Resources/Localization.csv beside the
// assemblies, in NGUI's CSV form: a header "KEY,<language>,...", then one "key,text,..." line per key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static partial class Localization
{
	static Dictionary<string, string[]> mDictionary;
	static string[] mLanguages = new string[0];
	static int mLanguageIndex = -1;

	public static string[] knownLanguages { get { Load(); return mLanguages; } }

	/// <summary>
	/// The selected language. Setting one that the table lacks keeps the current one, with a warning.
	/// Setting a new one re-localizes every UILocalize.
	/// </summary>
	public static string language {
		get { Load(); return mLanguageIndex >= 0 ? mLanguages[mLanguageIndex] : null; }
		set {
			Load();
			int index = Array.IndexOf(mLanguages, value);
			if (index < 0) {
				Debug.LogWarning("Localization: no language '" + value + "', keeping " + language);
				return;
			}
			if (index == mLanguageIndex) return;
			mLanguageIndex = index;
			foreach (UILocalize loc in UnityEngine.Object.FindObjectsOfType<UILocalize>()) {
				loc.OnLocalize();
			}
		}
	}

	/// <summary>
	/// The text of the key in the selected language; the key itself when the table lacks it.
	/// </summary>
	public static string Get (string key)
	{
		Load();
		string[] vals;
		if (key != null && mLanguageIndex >= 0 && mDictionary.TryGetValue(key, out vals) && mLanguageIndex < vals.Length) {
			return vals[mLanguageIndex];
		}
		Debug.LogWarning("Localization key not found: '" + key + "'");
		return key;
	}

	static void Load ()
	{
		if (mDictionary != null) return;
		mDictionary = new Dictionary<string, string[]>();
		string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization.csv");
		if (!File.Exists(path)) {
			Debug.LogError("Localization: " + path + " not found");
			return;
		}
		string[] lines = File.ReadAllLines(path);
		for (int i = 0; i < lines.Length; ++i) {
			if (lines[i].Length == 0) continue;
			List<string> cells = SplitCsv(lines[i]);
			if (mLanguages.Length == 0) {
				mLanguages = cells.GetRange(1, cells.Count - 1).ToArray();
				mLanguageIndex = mLanguages.Length > 0 ? 0 : -1;
			} else {
				mDictionary[cells[0]] = cells.GetRange(1, cells.Count - 1).ToArray();
			}
		}
	}

	/// <summary>
	/// Cells split on commas; a quoted cell may hold commas and doubled quotes, and "\n" stands for a
	/// line break.
	/// </summary>
	static List<string> SplitCsv (string line)
	{
		var cells = new List<string>();
		var sb = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; ++i) {
			char c = line[i];
			if (quoted) {
				if (c != '"') sb.Append(c);
				else if (i + 1 < line.Length && line[i + 1] == '"') sb.Append(line[++i]);
				else quoted = false;
			} else if (c == '"') {
				quoted = true;
			} else if (c == ',') {
				cells.Add(sb.ToString().Replace("\\n", "\n"));
				sb.Length = 0;
			} else {
				sb.Append(c);
			}
		}
		cells.Add(sb.ToString().Replace("\\n", "\n"));
		return cells;
	}
}

public partial class UILocalize : MonoBehaviour
{
	public string key;

	bool mStarted = false;

	/// <summary>
	/// Puts the text on the UILabel of this object.
	/// </summary>
	public string value {
		set {
			if (string.IsNullOrEmpty(value)) return;
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null) lbl.text = value;
		}
	}

	void OnEnable () { if (mStarted) OnLocalize(); }

	void Start ()
	{
		mStarted = true;
		OnLocalize();
	}

	/// <summary>
	/// Without a key, the label's text is taken as the key.
	/// </summary>
	public void OnLocalize ()
	{
		if (string.IsNullOrEmpty(key)) {
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null) key = lbl.text;
		}
		if (!string.IsNullOrEmpty(key)) value = Localization.Get(key);
	}
}
