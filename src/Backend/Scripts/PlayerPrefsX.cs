using UnityEngine;
using System.Text.Json;
// A string array kept in one PlayerPrefs string; a key never set gives an empty array.
public static class PlayerPrefsX {
	public static string[] GetStringArray(string key) {
		if(!PlayerPrefs.HasKey(key)) return new string[0];
		return JsonSerializer.Deserialize<string[]>(PlayerPrefs.GetString(key));
	}
	public static void SetStringArray(string key, string[] value) {
		// A null array is stored as JSON null and read back as null, not as an empty array.
		PlayerPrefs.SetString(key, JsonSerializer.Serialize(value));
	}
}
