/*
 * Static helpers over KeyValueStorage for typed settings: each setter stores the value and returns
 * what the storage result reads back, and getters fall back to the given default, or to false for
 * GetBool. Flush forces pending values to be saved.
 */
using MelriLor.Core.Storage;

public class PlayerSettingsStorage
{
	public static bool ToggleBool(string key)
	{
		// When the key is missing, it is treated as false and so toggled to
		// true.
		bool value;
		if (KeyValueStorage.TryGetValue<bool>(key, out value))
		{
			value = !value;
		}
		else
		{
			value = true;
		}

		// Writes the toggled value and returns it, so a stored true becomes false.
		return (bool)KeyValueStorage.SetValue(key, (Value)value).Get();
	}

	public static bool GetBool(string key)
	{
		return (bool)KeyValueStorage.GetValue(key, (Value)false);
	}

	public static bool SetBool(string key, bool v)
	{
		return (bool)KeyValueStorage.SetValue(key, (Value)v).Get();
	}

	public static int GetInt(string key, int default_value)
	{
		return (int)KeyValueStorage.GetValue(key, (Value)default_value);
	}

	public static int SetInt(string key, int v)
	{
		return (int)KeyValueStorage.SetValue(key, (Value)v).Get();
	}

	public static float GetFloat(string key, float default_value)
	{
		return (float)KeyValueStorage.GetValue(key, (Value)default_value);
	}

	public static float SetFloat(string key, float v)
	{
		return (float)KeyValueStorage.SetValue(key, (Value)v).Get();
	}

	public static void Flush()
	{
		KeyValueStorage.TempForceSave();
	}
}
