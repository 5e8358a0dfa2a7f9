/*
 * Keeps the save JSON under one PlayerPrefs key; writing saves PlayerPrefs, then calls
 * FsSaveDataPlayerPrefs when an instance exists.
 */
using UnityEngine;
public class AlmacenamientoPlayerPrefsSwitch : IProveedorAlmacenamiento
{
	const string Clave = "lumi_guardado";
	public string Leer()
	{
		string json = PlayerPrefs.GetString(Clave, "");
		// A missing key and a stored empty string both come back as null.
		return string.IsNullOrEmpty(json) ? null : json;
	}

	public void Escribir(string json)
	{
		PlayerPrefs.SetString(Clave, json);
		PlayerPrefs.Save();
		if (FsSaveDataPlayerPrefs.instance != null)
		{
			FsSaveDataPlayerPrefs.instance.SavePlayerPrefs();
		}
	}
}
