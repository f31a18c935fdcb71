using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The texts of the device's language, read once from "local/{language}" in lines "key=text". A key
/// missing there comes from the English texts, and a key that no file holds is shown as it is.
/// </summary>
public class Local {
    private static Local instance;

    private Dictionary<string, string> texts;
    private Dictionary<string, string> english;

    public static Local getInstance() {
        if (instance == null) {
            instance = new Local();
        }
        return instance;
    }

    private Local() {
        english = Read(SystemLanguage.English);
        texts = Read(Application.systemLanguage);
    }

    private static Dictionary<string, string> Read(SystemLanguage language) {
        Dictionary<string, string> result = new Dictionary<string, string>();
        TextAsset txt = (TextAsset) Resources.Load("local/" + language, typeof(TextAsset));
        if (txt != null) {
            foreach (string line in txt.text.Split('\n')) {
                int at = line.IndexOf('=');
                if (at > 0) {
                    result[line.Substring(0, at)] = line.Substring(at + 1).TrimEnd('\r');
                }
            }
        }
        return result;
    }

    public string getText(string key) {
        string text;
        if (texts.TryGetValue(key, out text) || english.TryGetValue(key, out text)) {
            return text;
        }
        return key;
    }

    /// <summary>
    /// Writes the class Keys, a constant for each key of the English texts, to Keys.cs in
    /// Application.dataPath.
    /// </summary>
    public void generateKeys() {
        StringBuilder code = new StringBuilder();
        code.Append("// Written by Local.generateKeys from the keys of local/English.\n");
        code.Append("public static class Keys {\n");
        foreach (string key in english.Keys) {
            code.Append("    public const string " + key + " = \"" + key + "\";\n");
        }
        code.Append("}\n");
        string path = Path.Combine(Application.dataPath, "Keys.cs");
        File.WriteAllText(path, code.ToString());
        Debug.Log("Keys written to " + path);
    }
}
