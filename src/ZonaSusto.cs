using System.Collections.Generic;
using UnityEngine;

// Zona de zarza espinosa. Se registra en una lista estática y, en los niveles de la
// mecánica del rayo, se puede quemar (ver ZarzaArdiente).
public class ZonaSusto : MonoBehaviour
{
	// Número de puntas del disco gray-box.
	const int SEGMENTOS = 20;
	// Las zarzas que hay en escena: se registran al activarse en vez de buscarlas todas
	// en cada comprobación.
	public static readonly List<ZonaSusto> Instancias = new List<ZonaSusto>();
	[Tooltip("Radio de la zarza en unidades LOCALES: se multiplica por la escala del objeto (Quararel, 2-sep: al escalar la zarza en el editor el circulo escala con ella). El boton 'Ajustar radio al dibujo' lo mide sobre los pixeles opacos del sprite Visual.")]
	public float radio = 0.6f;

	[Tooltip("Se puede QUEMAR con el haz concentrado (mecánica del N14 en adelante; ver ZarzaArdiente). Desmarcar para una zarza concreta que deba quedarse sí o sí.")]
	public bool quemable = true;

	[Tooltip("Arde aunque el nivel sea anterior al 14 (Quararel, 9-dic: la zarza del N11 tiene que quemarse). Solo cuenta si 'quemable' está marcado.")]
	public bool ardeSiempre;

	[Tooltip("Orden de capa (Order in Layer) del dibujo de la zarza. Se aplica a su hijo Visual. 6 = bajo el círculo de la linterna (10). Más alto = por delante de más cosas.")]
	public int ordenDeCapa = 6;

	[Tooltip("Color gray-box de la zarza (granate espinoso).")]
	public Color color = new Color(0.55f, 0.16f, 0.25f, 0.85f);

	// La primera vez que el componente aparece en un objeto se lee el orden que ya lleva el
	// dibujo, para no machacar el elegido a mano en el editor.
	[SerializeField, HideInInspector] private bool _ordenLeido;
	/// <summary>Radio real en mundo, teniendo en cuenta el escalado del objeto.</summary>
	public float RadioMundo
	{
		// Uses the larger scale axis so the circle covers the wider side. A radio of 0.6 at scale
		// (2, 1) gives 1.2.
		get { return radio * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y)); }
	}

	void OnValidate()
	{
		// Only in edit mode. At runtime the sprite order is left alone.
		if (Application.isPlaying)
		{
			return;
		}
		SpriteRenderer[] capas = GetComponentsInChildren<SpriteRenderer>(true);
		// On the first validate the current drawing order is adopted and nothing is written. After
		// that, ordenDeCapa is pushed to every child sprite, including inactive ones.
		if (!_ordenLeido)
		{
			// Primera vez que el componente aparece en ESTE objeto: adoptamos el orden que
			// ya lleva el dibujo.
			if (capas.Length > 0)
			{
				ordenDeCapa = capas[0].sortingOrder;
			}
			_ordenLeido = true;
			return;
		}
		foreach (SpriteRenderer sr in capas)
		{
			if (sr.sortingOrder != ordenDeCapa)
			{
				sr.sortingOrder = ordenDeCapa;
			}
		}
	}

	void OnEnable()
	{
		// Every enabled zone is listed, and disabling removes it, so destroyed zones leave the
		// list.
		Instancias.Add(this);
	}

	void OnDisable()
	{
		Instancias.Remove(this);
	}

	void Start()
	{
		// Solo en los niveles de la mecánica del rayo (o si se fuerza con ardeSiempre) las
		// zarzas quemables reciben su ZarzaArdiente.
		if (quemable && Application.isPlaying && (ardeSiempre || ZarzaArdiente.NivelActual() >= ZarzaArdiente.DesdeNivel) && GetComponent<ZarzaArdiente>() == null)
		{
			// Scenes whose names have no digits count as level 0, so there only ardeSiempre makes
			// a bush burnable.
			gameObject.AddComponent<ZarzaArdiente>();
		}
		MeshFilter mf = GetComponent<MeshFilter>();
		MeshRenderer mr = GetComponent<MeshRenderer>();
		if (mf == null || mr == null)
		{
			return;
		}

		mf.sharedMesh = ConstruirDisco();
		// Material propio (no el sharedMaterial del prefab), color del componente.
		mr.sharedMaterial = UtilGrayBox.CrearMaterial(color);
		mr.sortingOrder = 6; // bajo el cabezón (10) y encima del fondo
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		mr.receiveShadows = false;
	}

	// ¿Está este punto dentro de la zarza?
	public bool Contiene(Vector2 punto)
	{
		return Vector2.Distance(punto, transform.position) <= RadioMundo;
	}

	// ¿Hay alguna zarza en este punto? El margen amplía un pelín el radio.
	public static bool PuntoEnZarza(Vector2 punto, float margen = 0f)
	{
		for (int i = 0; i < Instancias.Count; i++)
		{
			ZonaSusto z = Instancias[i];
			if (Vector2.Distance(punto, z.transform.position) <= z.RadioMundo + margen)
			{
				return true;
			}
		}
		return false;
	}

	// La primera zarza que cruza el rayo, buscada entre las que están en escena sin meter un
	// collider en el prefab. Devuelve en distancia la entrada por el borde más cercano, o el
	// largo del rayo (y null) si no hay ninguna.
	public static ZonaSusto PrimeraEnElRayo(Vector2 origen, Vector2 direccion, float largo,
		out float distancia)
	{
		// Assumes direccion is normalized, since the quadratic is solved with a leading term of 1.
		distancia = largo;
		ZonaSusto mejor = null;
		for (int i = 0; i < Instancias.Count; i++)
		{
			ZonaSusto z = Instancias[i];
			if (z == null || !z.isActiveAndEnabled)
			{
				continue;
			}
			float r = z.RadioMundo;
			Vector2 oc = origen - (Vector2)z.transform.position;
			float c = oc.sqrMagnitude - r * r;
			// An origin on the edge also counts as inside.
			if (c <= 0f)
			{
				continue; // el origen ya está dentro de la zarza
			}
			float b = Vector2.Dot(oc, direccion);
			float disc = b * b - c;
			if (disc < 0f)
			{
				continue; // el rayo pasa de largo
			}
			// The nearer of the two hits, meaning the entry point. With the origin 5 units from
			// the centre, r = 1 and aim at the centre, t = 4.
			float t = -b - Mathf.Sqrt(disc);
			// Only a hit closer than the best so far replaces it.
			if (t < 0f || t > distancia)
			{
				continue;
			}
			distancia = t;
			mejor = z;
		}
		return mejor;
	}

	// Abanico de triángulos alrededor del punto central, borde alterno para el dibujo espinoso.
	private Mesh ConstruirDisco()
	{
		Vector3[] vertices = new Vector3[SEGMENTOS + 1];
		Color[] colores = new Color[vertices.Length];
		int[] triangulos = new int[SEGMENTOS * 3];

		vertices[0] = Vector3.zero;
		colores[0] = Color.white;
		for (int i = 0; i < SEGMENTOS; i++)
		{
			float angulo = (float)i / SEGMENTOS * Mathf.PI * 2f;
			// Even vertices sit at the full radius and odd ones at 78%, giving 10 spikes.
			float r = i % 2 == 0 ? radio : radio * 0.78f;
			vertices[i + 1] = new Vector3(Mathf.Cos(angulo), Mathf.Sin(angulo), 0f) * r;
			colores[i + 1] = new Color(1f, 1f, 1f, 0.75f); // el borde algo transparente
		}
		for (int i = 0; i < SEGMENTOS; i++)
		{
			triangulos[i * 3] = 0;
			triangulos[i * 3 + 1] = 1 + i;
			// The modulo closes the fan back onto vertex 1.
			triangulos[i * 3 + 2] = 1 + (i + 1) % SEGMENTOS;
		}

		Mesh malla = new Mesh { name = "Zarza", vertices = vertices, colors = colores, triangles = triangulos };
		malla.RecalculateBounds();
		return malla;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = new Color(0.8f, 0.25f, 0.35f, 0.7f);
		Gizmos.DrawWireSphere(transform.position, RadioMundo);
	}
}
