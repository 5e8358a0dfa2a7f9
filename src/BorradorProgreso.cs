using UnityEngine;

// Borra progreso guardado desde Unity para probar la primera partida en el editor, sin
// borrar archivos a mano. Cada borrado se guarda con SistemaGuardado.GuardarAjustes.
public class BorradorProgreso : MonoBehaviour
{
	/// <summary>Luciérnagas recogidas ahora mismo, para saber qué se borra.</summary>
	public int LuciernagasRecogidas
	{
		get { return SistemaGuardado.Datos.luciernagasRecogidas.Count; }
	}

	/// <summary>Números de nivel completados.</summary>
	public int NivelesSuperados
	{
		get { return SistemaGuardado.Datos.nivelesCompletados.Count; }
	}

	/// <summary>Solo las luciérnagas: los niveles superados se quedan como están.</summary>
	public void BorrarLuciernagas()
	{
		// Only Datos is changed in memory. GuardarAjustes then writes it out.
		SistemaGuardado.Datos.luciernagasRecogidas.Clear();
		SistemaGuardado.GuardarAjustes();
		Debug.Log("[Lumi] Progreso: luciérnagas recogidas borradas.");
	}

	/// <summary>Solo los niveles completados.</summary>
	public void BorrarNiveles()
	{
		SistemaGuardado.Datos.nivelesCompletados.Clear();
		SistemaGuardado.GuardarAjustes();
		Debug.Log("[Lumi] Progreso: niveles superados borrados.");
	}

	/// <summary>Todo el progreso de juego. Los AJUSTES se quedan.</summary>
	public void BorrarProgreso()
	{
		// Both lists are cleared before a single save, so the saved data never holds just one of
		// them cleared.
		SistemaGuardado.Datos.luciernagasRecogidas.Clear();
		SistemaGuardado.Datos.nivelesCompletados.Clear();
		SistemaGuardado.GuardarAjustes();
		Debug.Log("[Lumi] Progreso completo borrado (ajustes conservados).");
	}
}

/// <summary>
/// Aplica un material gray-box de color plano al primer Renderer del objeto.
/// </summary>
public class DecoracionGrayBox : MonoBehaviour
{
	public Color color = Color.gray;

	[Tooltip("Orden de dibujo: la linterna usa 10, la niebla 30, el indicador de viento 40.")]
	public int ordenDibujo = 1;

	void Awake()
	{
		// Takes the first Renderer on this object or its children. If there is none, nothing is
		// changed.
		Renderer r = GetComponentInChildren<Renderer>();
		if (r == null)
		{
			return;
		}
		// Each object gets its own material.
		r.sharedMaterial = UtilGrayBox.CrearMaterial(color);
		r.sortingOrder = ordenDibujo;
		r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		r.receiveShadows = false;
	}
}
