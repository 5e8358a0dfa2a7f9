using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.Text.RegularExpressions;

// =====================================================================================
// ZARZA QUE SE QUEMA
// Con el haz CONCENTRADO, unos segundos de luz la consumen.
//
// Como funciona el medidor: LightSensitive cuenta el tiempo de exposicion y se marca como
// PERMANENTE: una vez quemada, la zarza ya queda quemada. Mientras no llega al final, la
// carga sube con la luz y baja al apartarla.
//
// Que hace al prenderse:
//  - desactiva ZonaSusto y AnimacionZarza;
//  - la barra sobre ella (gray-box): un rectangulo de fondo, el relleno que se vacia y los
//    segundos en numeros;
//  - el chisporroteo de GestorAudio.Chisporroteo mientras la luz la toca y, al quemarse, el
//    fogonazo y el crujido de vibracion.
// =====================================================================================
public class ZarzaArdiente : MonoBehaviour
{
	[Tooltip("Segundos que tarda en consumirse: se sortea entre estos dos al arrancar.")]
	public Vector2 segundosMinMax = new Vector2(3f, 6f);

	[Tooltip("Intensidad de luz que pide para prender. La luz amplia da 0,55 y la concentrada 1,3: con 0,8 solo prende con el haz concentrado.")]
	public float luzQuePrende = 0.8f;

	[Tooltip("Cuánto se enfría por segundo al apartar la luz (1 = pierde un segundo de carga por segundo).")]
	public float enfriamiento = 0.8f;

	[Header("Barra de tiempo")]
	public Color colorBarraLlena = new Color(1f, 0.72f, 0.28f);
	public Color colorBarraVacia = new Color(1f, 0.3f, 0.1f);
	public float anchoBarra = 1.6f; 
	public float altoBarra = 0.14f;

	// Primer nivel en el que las zarzas marcadas como quemables arden.
	public static int DesdeNivel = 14;

	private LightSensitive _sensor;
	private ZonaSusto _zarza;
	private SpriteRenderer _visual;
	private AnimacionZarza _animacion;
	private Transform _barra;
	private SpriteRenderer _relleno;
	private SpriteRenderer _fondo;
	private TextMeshPro _numero;
	private float _segundos;
	private bool _consumida;

	private static Sprite _pixel;

	// Cuánto le queda: decrece a medida que la luz le entra.
	public float SegundosRestantes
	{
		// Seconds left scale with the unexposed fraction. For example, 4 s drawn with exposure at
		// 0.25 gives 4 × 0.75 = 3.0 s. It reads 0 when there is no sensor.
		get { return _sensor == null ? 0f : _segundos * (1f - _sensor.Exposicion01); }
	}

	public static int NivelActual()
	{
		// Takes the first run of digits in the scene name, so "Nivel14b" gives 14. A name without
		// digits gives 0, which stays below DesdeNivel.
		Match m = Regex.Match(SceneManager.GetActiveScene().name, @"\d+");
		return m.Success ? int.Parse(m.Value) : 0;
	}

	void Start()
	{
		_zarza = GetComponent<ZonaSusto>();
		_visual = GetComponentInChildren<SpriteRenderer>();
		_animacion = GetComponentInChildren<AnimacionZarza>();
		// Drawn once per bush, so each bush burns at its own pace. The same value drives the
		// sensor and the countdown, so the displayed seconds match the real burn time.
		_segundos = Random.Range(segundosMinMax.x, segundosMinMax.y);

		// Todos los valores del sensor se ponen por código.
		_sensor = GetComponent<LightSensitive>();
		if (_sensor == null)
		{
			_sensor = gameObject.AddComponent<LightSensitive>();
		}
		// Any value set on LightSensitive in the inspector is overwritten here.
		_sensor.tiempoActivacion = _segundos;
		_sensor.intensidadMinima = luzQuePrende;
		_sensor.velocidadDecaimiento = enfriamiento;
		_sensor.permanente = true;

		// World radius, so a scaled bush is lit across its drawn size. It is 0 when there is no
		// ZonaSusto.
		_sensor.radioObjeto = _zarza != null ? _zarza.RadioMundo : 0f;
		// A sensor added by code may have no event instance, and AddListener on a null event would
		// throw.
		if (_sensor.alActivar == null)
		{
			_sensor.alActivar = new UnityEngine.Events.UnityEvent();
		}
		if (_sensor.alDesactivar == null)
		{
			_sensor.alDesactivar = new UnityEngine.Events.UnityEvent();
		}
		// Consumirse has its own _consumida guard, so the sensor firing more than once does no
		// harm.
		_sensor.alActivar.AddListener(Consumirse);

		LlamaAnclaje ancla = GetComponent<LlamaAnclaje>();
		if (ancla == null)
		{
			ancla = gameObject.AddComponent<LlamaAnclaje>();
		}
		if (_zarza != null)
		{
			// The anchor size never drops below 0.5. It uses the local radius, not RadioMundo.
			ancla.tamano = Mathf.Max(0.5f, _zarza.radio);
		}

		MontarBarra();
	}

	void Update()
	{
		if (_consumida || _sensor == null)
		{
			return;
		}

		float carga = _sensor.Exposicion01;
		// Burning means some charge has built up but the sensor has not fired yet. Once it fires,
		// Consumirse takes over the bar.
		bool quema = carga > 0f && !_sensor.Activado;

		// La barra solo aparece mientras se está quemando: quieta, la zarza es
		// solo una zarza.
		if (_barra.gameObject.activeSelf != quema)
		{
			_barra.gameObject.SetActive(quema);
		}
		if (!quema)
		{
			return;
		}

		// El relleno se pega a la izquierda (vacío a derecha) y cambia de color.
		float queda = 1f - carga;
		// The fill width follows the remaining fraction, and the shift keeps its left edge fixed.
		// With anchoBarra 1.6 and queda 0.25, the width is 0.4, the centre is at -0.6 and the left
		// edge stays at -0.8.
		_relleno.transform.localScale = new Vector3(anchoBarra * queda, altoBarra, 1f);
		_relleno.transform.localPosition = new Vector3(-anchoBarra * 0.5f * (1f - queda), 0f, 0f);
		_relleno.color = Color.Lerp(colorBarraVacia, colorBarraLlena, queda);
		_numero.text = SegundosRestantes.ToString("0.0");

		// Chisporroteo mientras la luz la toca.
		if (_sensor.IluminadoAhora)
		{
			GestorAudio.Chisporroteo(carga);
		}

		// Se vuelve ceniza: marrón rojizo.
		if (_visual != null)
		{
			// The tint goes at most 80% of the way to ash, reached at full charge.
			_visual.color = Color.Lerp(Color.white, new Color(0.45f, 0.35f, 0.32f), carga * 0.8f);
		}
	}

	void Consumirse()
	{
		if (_consumida)
		{
			return;
		}
		// This is set before any effect so that a repeated call returns early and Update stops.
		_consumida = true;

		GestorAudio.Fogonazo();
		GestorVibracion.Crujido();
		_barra.gameObject.SetActive(false);
		if (_zarza != null)
		{
			_zarza.enabled = false; // deja de hacerle daño
		}
		if (_animacion != null)
		{
			_animacion.enabled = false; // se queda quieta: en ceniza no hay vaivén
		}
		StartCoroutine(Cenizas());
	}

	// El chisporroteo final: la zarza se viene abajo en nada, algunas ascuas suben.
	IEnumerator Cenizas()
	{
		const int numeroAscuas = 7;
		Transform[] ascuas = new Transform[numeroAscuas];
		Vector2[] rumbos = new Vector2[numeroAscuas];
		for (int i = 0; i < numeroAscuas; i++)
		{
			GameObject obj = new GameObject("Ascua", typeof(SpriteRenderer));
			obj.transform.SetParent(transform, false);
			obj.transform.localPosition = Random.insideUnitCircle
				* (_zarza != null ? _zarza.radio * 0.6f : 0.4f);
			obj.transform.localScale = Vector3.one * Random.Range(0.06f, 0.11f);
			SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
			sr.sprite = Pixel();
			sr.color = new Color(1f, 0.6f, 0.2f);
			sr.sortingOrder = (_visual != null ? _visual.sortingOrder : 6) + 2;
			ascuas[i] = obj.transform;
			rumbos[i] = new Vector2(Random.Range(-0.4f, 0.4f), Random.Range(0.8f, 1.6f));
		}

		Vector3 escala = _visual != null ? _visual.transform.localScale : Vector3.one;
		const float duracion = 1.1f;
		// Driven by deltaTime, so the collapse lasts about 1.1 s whatever the frame rate.
		for (float t = 0f; t < duracion; t += Time.deltaTime)
		{
			float p = t / duracion;
			if (_visual != null)
			{
				// Se acaba de sumir: cae y se apaga.
				_visual.color = Color.Lerp(new Color(0.45f, 0.35f, 0.32f),
					new Color(0.3f, 0.3f, 0.32f, 0f), p);
				_visual.transform.localScale = new Vector3(
					escala.x * (1f + 0.15f * p), escala.y * (1f - 0.7f * p), escala.z);
			}
			for (int i = 0; i < numeroAscuas; i++)
			{
				ascuas[i].localPosition += (Vector3)(rumbos[i] * Time.deltaTime);
				SpriteRenderer sr = ascuas[i].GetComponent<SpriteRenderer>();
				Color c = sr.color;
				// Alpha is 1 - p², so the embers fade slowly at first and then fast. At p = 0.5
				// the alpha is 0.75.
				c.a = 1f - p * p;
				sr.color = c;
			}
			yield return null;
		}
		// The embers and the bar are children, so they go with the bush.
		Destroy(gameObject);
	}

	// La barra sobre la zarza: un cuadrado de fondo, el relleno y los segundos en números.
	private void MontarBarra()
	{
		GameObject raiz = new GameObject("BarraTiempo");
		_barra = raiz.transform;
		_barra.SetParent(transform, false);
		// Compensamos la escala de la zarza: así la barra mide lo mismo aunque la zarza
		// esté escalada.
		Vector3 escala = transform.lossyScale;
		// A zero scale is treated as 1 to avoid dividing by zero. Abs keeps a flipped bush from
		// mirroring the bar. A lossyScale of 2 gives a local scale of 0.5.
		float sx = Mathf.Approximately(escala.x, 0f) ? 1f : Mathf.Abs(escala.x);
		float sy = Mathf.Approximately(escala.y, 0f) ? 1f : Mathf.Abs(escala.y);
		_barra.localScale = new Vector3(1f / sx, 1f / sy, 1f);
		// World rotation is reset so the bar stays level on a rotated bush.
		_barra.rotation = Quaternion.identity;
		float radioMundo = _zarza != null ? _zarza.RadioMundo : 0.9f;
		_barra.position = new Vector3(transform.position.x,
			transform.position.y + radioMundo + 0.05f, transform.position.z);

		// The background sits at capa, the fill at capa + 1 and the text at capa + 2, all above
		// the bush drawing.
		int capa = (_visual != null ? _visual.sortingOrder : 6) + 3;
		_fondo = Pieza("Fondo", new Color(0.02f, 0.02f, 0.06f, 0.75f), capa);
		// The background is 0.06 larger than the fill, leaving a 0.03 border on each side.
		_fondo.transform.localScale = new Vector3(anchoBarra + 0.06f, altoBarra + 0.06f, 1f);
		_relleno = Pieza("Relleno", colorBarraLlena, capa + 1);
		_relleno.transform.localScale = new Vector3(anchoBarra, altoBarra, 1f);

		GameObject txt = new GameObject("Segundos", typeof(TextMeshPro));
		txt.transform.SetParent(_barra, false);
		txt.transform.localPosition = new Vector3(0f, altoBarra + 0.22f, 0f);
		_numero = txt.GetComponent<TextMeshPro>();
		TipografiaLumi.Aplicar(_numero);
		_numero.fontSize = 3.2f;
		_numero.alignment = TextAlignmentOptions.Center;
		_numero.color = new Color(1f, 0.95f, 0.85f);
		_numero.rectTransform.sizeDelta = new Vector2(2f, 0.5f);
		_numero.sortingOrder = capa + 2;

		// Hidden until burning starts; Update turns it on.
		raiz.SetActive(false);
	}

	private SpriteRenderer Pieza(string nombre, Color color, int orden)
	{
		GameObject obj = new GameObject(nombre, typeof(SpriteRenderer));
		obj.transform.SetParent(_barra, false);
		SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
		sr.sprite = Pixel();
		sr.color = color;
		sr.sortingOrder = orden;
		return sr;
	}

	private static Sprite Pixel()
	{
		if (_pixel != null)
		{
			return _pixel;
		}
		Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "Pixel" };
		Color[] blanco = new Color[16];
		for (int i = 0; i < 16; i++)
		{
			blanco[i] = Color.white;
		}
		t.SetPixels(blanco);
		t.Apply();
		// A 4×4 texture at 4 pixels per unit makes a 1×1 unit sprite, so localScale equals size in
		// units. It is built once and shared by every bush.
		_pixel = Sprite.Create(t, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 4f);
		return _pixel;
	}
}
