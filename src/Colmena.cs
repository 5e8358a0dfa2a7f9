using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// La colmena del árbol: <see cref="cuerpo"/> ES su SpriteRenderer y se queda
/// colgando arriba. Es un obstáculo quemable por dos vías:
///   1) una gota de luz: si la onda de su explosión llega al nido (el centro que marca
///      <see cref="offsetNido"/>: el SPRITE es alto y el pivote queda en la rama), arde.
///   2) si <see cref="elRayoTambienLoQuema"/>, el rayo de cristal sostenido sobre el nido.
/// Arde → se enciende un AVISO luminoso en el nudo (el jugador debe saber a qué punto
/// concreto llevar el rayo) y poco después sale un enjambre de ABEJAS FURIOSAS que acosa
/// a Lumi (daño por contacto). Con el rayo sobre el nudo, la rama se queda arriba y el nido
/// cae al suelo (<see cref="sueloY"/>) con un rebote; otra explosión lo deshace en el sitio.
/// En ambos casos el bloqueo redondo (<see cref="bloqueo"/>) deja de ser sólido y Lumi ya
/// puede entrar. La barrita de brasa se pinta en este mismo script.
/// </summary>
public class Colmena : MonoBehaviour
{
    /// <summary>Colmena intacta / entera pero quemada, con el boquete a la vista y el aviso
    /// en el nudo / su nido cae / el nido ya en el suelo / nido deshecho por otra explosión.</summary>
    public enum Fase { Intacta, Quemada, Cayendo, Caida, Destruida }

    /// <summary>
    /// Phases only move forward (Intacta → Quemada → Cayendo → Caida, or Quemada → Destruida); each
    /// transition checks the current phase, so repeated triggers do nothing.
    /// </summary>
    public Fase FaseActual { get; private set; } = Fase.Intacta;

    /// <summary>Centro del nido en coordenadas locales, respecto al objeto.
    /// El sprite es grande y su pivote queda en la rama: el nido está este
    /// offset por debajo. Es donde tiene que llegar la onda y donde arde el nido.</summary>
    [Tooltip("Centro del NIDO respecto al objeto (el sprite es alto y su pivote queda en la rama).")]
    public Vector2 offsetNido = new Vector2(0f, -2.03f);

    [Header("Piezas")]
    [Tooltip("El sprite de la colmena (normalmente en este mismo objeto).")]
    public SpriteRenderer cuerpo;
    public Sprite spriteIntacta;
    [Tooltip("Colmena entera quemada, con el boquete por el que se ve la flor.")]
    public Sprite spriteQuemada;
    [Tooltip("Solo el nido quemado (sin rama): es lo que cae.")]
    public Sprite spriteNidoQuemado;
    [Tooltip("Solo la rama, con la punta chamuscada: se queda colgando arriba.")]
    public Sprite spriteRama;
    [Tooltip("La unión con la rama: el segundo objetivo del láser.")]
    public Transform nudo;
    [Tooltip("El bloqueo redondo que no deja a Lumi entrar en el nido (se apaga al caer).")]
    public Obstaculo bloqueo;
    [Tooltip("Marcado: además de la explosión, un rayo de cristal sostenido sobre el nido también lo quema.")]
    public bool elRayoTambienLoQuema = false;

    [Header("Quemado")]
    [Tooltip("Radio del nido: si la onda de una gota de luz llega a esta distancia del centro del nido, arde.")]
    public float radioColmena = 1.8f;
    public float radioNudo = 0.55f;
    public float segundosColmena = 3f;
    public float segundosNudo = 2.5f;
    [Tooltip("Cuánto se enfría por segundo al apartar el rayo (fracción de la barra).")]
    public float enfriamiento = 0.5f;

    [Header("Caída")]
    [Tooltip("Altura a la que el FONDO del nido toca el suelo.")]
    public float sueloY = -4.6f;
    public float gravedad = 9f;

    [Header("Enjambre")]
    [Tooltip("Cuántas avispas furiosas salen al arder la colmena (Quararel, 1-sep: unas 20).")]
    public int abejas = 20;
    [Tooltip("Segundos entre que arde el nido y sale el enjambre (que la onda de la gota ya haya pasado).")]
    public float retardoEnjambre = 1.4f;
    public Sprite[] spritesAbejas;
    public float velocidadAbejas = 2.2f;

    [Header("Aviso del nudo")]
    [Tooltip("Al quemarse la colmena se enciende un aviso luminoso en el nudo: ahí hay que llevar el rayo (Quararel, 1-sep).")]
    public Color colorAviso = new Color(1f, 0.82f, 0.4f, 1f);
    public float tamanoAviso = 1.1f;

    /// <summary>
    /// One value is shared by both targets. Every phase change resets it to 0, so the nudo bar
    /// never starts with charge left over from the nest.
    /// </summary>
    private float _quemado;                 // 0..1 de la barrita (la que corresponde a la fase actual)
    private float _velCaida;
    private int _rebotes;

    private Transform _aviso;               // hijo del nudo: glifo + luz, 2D
    private SpriteRenderer _avisoSr;
    private Light2D _avisoLuz;
    private Transform _barra;               // barrita de brasa sobre el objetivo que se está quemando
    private SpriteRenderer _relleno;
    private Sprite _blanco;

    private void Awake()
    {
        if (cuerpo == null)
        {
            cuerpo = GetComponent<SpriteRenderer>();
        }

        if (cuerpo != null && spriteIntacta != null)
        {
            cuerpo.sprite = spriteIntacta;
        }

        if (bloqueo == null)
        {
            bloqueo = GetComponentInChildren<Obstaculo>();
        }

        // A 4×4 texture at 4 pixels per unit gives a 1×1 world-unit sprite, so each bar piece's
        // localScale is its size in units.
        _blanco = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4);
        MontarBarra();
    }

    /// <summary>
    /// The offset is added in world space: it follows the position (including during the fall) but
    /// ignores rotation and scale.
    /// </summary>
    private Vector2 CentroNido => (Vector2)transform.position + offsetNido;

    private void Update()
    {
        switch (FaseActual)
        {
            case Fase.Intacta:
                // When this is unticked, an intact hive can only catch fire through
                // RecibirExplosion.
                if (elRayoTambienLoQuema)
                {
                    Quemar(CentroNido, radioColmena, segundosColmena, PasarAQuemada);
                }
                break;
            case Fase.Quemada:
                // Con la colmena quemada, el rayo sostenido sobre el nudo suelta el nido.
                if (nudo != null)
                {
                    Quemar(nudo.position, radioNudo, segundosNudo, Caer);
                }
                LatirAviso();
                break;
            case Fase.Cayendo:
                AvanzarCaida();
                break;
        }
    }

    /// <summary>Carga la barrita mientras <paramref name="objetivo"/> se mantiene dentro del rayo;
    /// se enfría al apartarlo. Con la barra llena llama a <paramref name="alTerminar"/>.</summary>
    private void Quemar(Vector2 objetivo, float radio, float segundos, System.Action alTerminar)
    {
        bool rayo = RayoTocando(objetivo, radio);
        if (rayo)
        {
            // The floor of 0.1 s avoids dividing by zero or a negative. With segundos = 3 the bar
            // gains 1/3 per second of continuous contact.
            _quemado += Time.deltaTime / Mathf.Max(0.1f, segundos);
        }
        else
        {
            // With enfriamiento = 0.5, a full bar drains in 2 s once the ray leaves. It never goes
            // below 0.
            _quemado = Mathf.Max(0f, _quemado - enfriamiento * Time.deltaTime);
        }

        // Chupado de la brasa: el cuerpo se oscurece con la carga.
        if (cuerpo != null && FaseActual == Fase.Intacta)
        {
            // The hive darkens only while intact. At full charge it is 80% of the way to the brown
            // tint.
            cuerpo.color = Color.Lerp(Color.white, new Color(0.45f, 0.35f, 0.32f), _quemado * 0.8f);
        }

        // La barra sobre el objetivo: visible mientras lo toca el rayo o va cargada.
        PintarBarra(objetivo + Vector2.up * (radio + 0.35f), _quemado, rayo || _quemado > 0f);

        if (_quemado >= 1f)
        {
            // The charge is cleared and the bar hidden before the callback runs. The callback
            // changes the phase, so this call must not touch the bar again afterwards.
            _quemado = 0f;
            PintarBarra(objetivo, 0f, false);
            alTerminar();
        }
    }

    private bool RayoTocando(Vector2 punto, float radio)
    {
        List<RayoDeCristal> rayos = RayoDeCristal.Instancias;
        for (int i = 0; i < rayos.Count; i++)
        {
            RayoDeCristal r = rayos[i];
            // Any single active ray whose distance (as DistanciaAlRayo reports it) is within radio
            // counts as touching.
            if (r != null && r.isActiveAndEnabled && r.DistanciaAlRayo(punto) <= radio)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Una gota de luz: las colmenas cuyo nido alcanza la onda arden
    /// (intacta → quemada; quemada → el nido se deshace).</summary>
    public static void RecibirExplosion(Vector2 centro, float radio)
    {
        // The method is static and scans every hive in the scene on each explosion. Each hive
        // advances at most one step per explosion.
        Colmena[] todas = FindObjectsByType<Colmena>(FindObjectsSortMode.None);
        foreach (Colmena colmena in todas)
        {
            if (colmena.FaseActual != Fase.Intacta && colmena.FaseActual != Fase.Quemada)
            {
                continue;
            }
            // This is a circle-overlap test. With an explosion radius of 2 and radioColmena of
            // 1.8, nest centres up to 3.8 units away are hit.
            if (Vector2.Distance(centro, colmena.CentroNido) > radio + colmena.radioColmena)
            {
                continue;
            }
            if (colmena.FaseActual == Fase.Intacta)
            {
                colmena.PasarAQuemada();
            }
            else
            {
                colmena.Destruir();
            }
        }
    }

    private void PasarAQuemada()
    {
        // Guards against the ray and an explosion both finishing in the same frame.
        if (FaseActual != Fase.Intacta)
        {
            return;
        }
        FaseActual = Fase.Quemada;
        _quemado = 0f;

        // La colmena entera quemada, con el boquete a la vista.
        if (cuerpo != null)
        {
            // Clears the tint applied while charging, so the burnt sprite shows at its own
            // colours.
            cuerpo.color = Color.white;
            if (spriteQuemada != null)
            {
                cuerpo.sprite = spriteQuemada;
            }
        }

        GestorAudio.Fogonazo();
        GestorVibracion.Crujido();
        StartCoroutine(Ascuas(CentroNido, 1.6f, 30));

        EncenderAviso();

        // The delay lets the blast wave pass before the bees appear.
        StartCoroutine(SoltarEnjambreTras(retardoEnjambre));
    }

    private void Destruir()
    {
        // Only a burnt hive that is still hanging can be undone. A nest that has fallen (Caida) or
        // is falling is ignored.
        if (FaseActual != Fase.Quemada)
        {
            return;
        }

        FaseActual = Fase.Destruida;
        _quemado = 0f;
        PintarBarra(CentroNido, 0f, false);
        ApagarAviso();

        // El bloqueo de Lumi: a partir de ahora ya no es sólido.
        if (bloqueo != null)
        {
            bloqueo.enabled = false;
        }

        GestorAudio.Fogonazo();
        GestorVibracion.Vibracion(0.6f, 0.35f, 0.5f);
        StartCoroutine(Ascuas(CentroNido, 1.8f, 45));
        StartCoroutine(DeshacerNido());
    }

    private IEnumerator DeshacerNido()
    {
        if (cuerpo == null)
        {
            yield break;
        }

        // La rama se queda colgando arriba; el resto de la colmena se desvanece.
        if (spriteRama != null)
        {
            // The branch is created as a sibling, not a child, so it stays visible when the body
            // fades and is disabled.
            GameObject rama = new GameObject("Rama", typeof(SpriteRenderer));
            rama.transform.SetParent(transform.parent, false);
            rama.transform.SetPositionAndRotation(transform.position, transform.rotation);
            rama.transform.localScale = transform.localScale;
            SpriteRenderer sr = rama.GetComponent<SpriteRenderer>();
            sr.sprite = spriteRama;
            sr.sortingOrder = cuerpo.sortingOrder;
        }

        Color inicial = cuerpo.color;
        // The fade takes about 0.8 s and scales whatever alpha the body had.
        for (float t = 0f; t < 1f; t += Time.deltaTime / 0.8f)
        {
            Color c = inicial;
            c.a = inicial.a * (1f - t);
            cuerpo.color = c;
            yield return null;
        }
        // Only the renderer is turned off; the object and its coroutines stay alive.
        cuerpo.enabled = false;
    }

    private IEnumerator SoltarEnjambreTras(float segundos)
    {
        yield return new WaitForSeconds(segundos);
        SoltarEnjambre();
    }

    // ---------- Aviso del nudo: no hay que adivinar dónde llevar el rayo ----------

    private void EncenderAviso()
    {
        // At most one marker exists; a second call while it is lit does nothing.
        if (nudo == null || _aviso != null)
        {
            return;
        }

        GameObject pivote = new GameObject("AvisoNudo", typeof(SpriteRenderer));
        // The marker is parented to the nudo, so it follows it.
        pivote.transform.SetParent(nudo, false);
        pivote.transform.localPosition = Vector3.zero;
        _aviso = pivote.transform;

        _avisoSr = pivote.GetComponent<SpriteRenderer>();
        _avisoSr.sprite = LlamaAnclaje.CrearSpriteRadial();
        _avisoSr.color = colorAviso;
        _avisoSr.sortingOrder = 12;

        GameObject luzGo = new GameObject("Luz");
        luzGo.transform.SetParent(pivote.transform, false);
        _avisoLuz = luzGo.AddComponent<Light2D>();
        _avisoLuz.shadowsEnabled = false;
        _avisoLuz.lightType = Light2D.LightType.Point;
        _avisoLuz.color = colorAviso;
        _avisoLuz.pointLightInnerRadius = 0.1f;
        _avisoLuz.pointLightOuterRadius = 2.2f;
        _avisoLuz.intensity = 1.2f;
    }

    private void LatirAviso()
    {
        if (_aviso == null)
        {
            return;
        }
        // The pulse swings between 0.5 and 1.0 at 5 rad/s, one beat roughly every 1.26 s.
        float pulso = 0.75f + 0.25f * Mathf.Sin(Time.time * 5f);
        Vector3 escalaPadre = transform.lossyScale;
        // This divides by the hive's world scale, not the nudo's. The marker measures about
        // tamanoAviso × pulso world units only if nudo inherits just that scale.
        _aviso.localScale = new Vector3(
            tamanoAviso * pulso / Mathf.Max(0.01f, escalaPadre.x),
            tamanoAviso * pulso / Mathf.Max(0.01f, escalaPadre.y),
            1f);
        Color c = colorAviso;
        // Alpha ranges from 0.775 to 1.0 and light intensity from 1.25 to 1.7.
        c.a = 0.55f + 0.45f * pulso;
        _avisoSr.color = c;
        if (_avisoLuz != null)
        {
            _avisoLuz.intensity = 0.8f + 0.9f * pulso;
        }
    }

    private void ApagarAviso()
    {
        if (_aviso != null)
        {
            Destroy(_aviso.gameObject);
        }
        _aviso = null;
        _avisoSr = null;
        _avisoLuz = null;
    }

    // ---------- Caída: el nudo arde → el nido cae y aterriza en el suelo (rebote) ----------

    private void Caer()
    {
        // There is no guard here: the only caller is Quemar in Fase.Quemada, and the phase change
        // stops it being called again.
        FaseActual = Fase.Cayendo;
        ApagarAviso();
        _velCaida = 0f;
        _rebotes = 0;

        GestorAudio.Chispa();
        GestorVibracion.Crujido();

        // La rama se queda colgando arriba.
        if (spriteRama != null)
        {
            GameObject rama = new GameObject("Rama", typeof(SpriteRenderer));
            rama.transform.SetParent(transform.parent, false);
            rama.transform.SetPositionAndRotation(transform.position, transform.rotation);
            rama.transform.localScale = transform.localScale;
            SpriteRenderer sr = rama.GetComponent<SpriteRenderer>();
            sr.sprite = spriteRama;
            sr.sortingOrder = cuerpo != null ? cuerpo.sortingOrder : 9;
        }

        // Lo que cae es el sprite "nido quemado", sin rama.
        if (spriteNidoQuemado != null && cuerpo != null)
        {
            // Swapping the sprite changes cuerpo.bounds, so the ground check measures the bare
            // nest.
            cuerpo.sprite = spriteNidoQuemado;
        }

        if (nudo != null)
        {
            StartCoroutine(Ascuas(nudo.position, 0.6f, 12));
        }
    }

    private void AvanzarCaida()
    {
        // Simple Euler step. gravedad is in units/s², and a positive _velCaida means moving down.
        _velCaida += gravedad * Time.deltaTime;
        transform.position += Vector3.down * (_velCaida * Time.deltaTime);

        // Altura del fondo del NIDO (el cuerpo es muy alto: el pivote queda en la rama).
        float fondoNido = cuerpo != null ? cuerpo.bounds.min.y : CentroNido.y - 1.3f;
        if (fondoNido <= sueloY)
        {
            // Snaps the nest so its bottom sits exactly on sueloY, with no sinking through on a
            // large frame step.
            transform.position = new Vector3(transform.position.x,
                transform.position.y + (sueloY - fondoNido), transform.position.z);
            // At most one bounce, and only above 2.5 units/s; it keeps 28% of the speed upward.
            // For example, landing at 8 goes to −2.24, and the next contact lands it.
            if (_velCaida > 2.5f && _rebotes < 1)
            {
                _rebotes++;
                _velCaida = -_velCaida * 0.28f;
                GestorVibracion.Crujido();
            }
            else
            {
                Aterrizar();
            }
        }
    }

    private void Aterrizar()
    {
        // Caida is final: Update has no case for it.
        FaseActual = Fase.Caida;
        _velCaida = 0f;

        // El bloqueo de Lumi: a partir de ahora ya no es sólido.
        if (bloqueo != null)
        {
            bloqueo.enabled = false;
        }

        GestorAudio.Fogonazo();
        GestorVibracion.Vibracion(0.6f, 0.35f, 0.5f);
        StartCoroutine(Ascuas(CentroNido, 1.8f, 40));
    }

    private void SoltarEnjambre()
    {
        // With no bee sprites, no swarm is spawned at all.
        if (spritesAbejas == null || spritesAbejas.Length == 0)
        {
            return;
        }

        // Las abejas nacen alrededor del nido, hijas de "Bichos", y acosan a Lumi
        // (daño por contacto). Se quedan en el mapa.
        BichoEstorbo.Movimiento[] patrones =
        {
            BichoEstorbo.Movimiento.Zigzag, BichoEstorbo.Movimiento.Ocho,
            BichoEstorbo.Movimiento.Rebote, BichoEstorbo.Movimiento.Ronda,
            BichoEstorbo.Movimiento.Vaiven, BichoEstorbo.Movimiento.Zigzag,
        };
        Vector2 donde = CentroNido;
        // "Bichos" must be a direct child of the hive's parent. Otherwise the bees go to the scene
        // root.
        Transform padreBichos = transform.parent != null ? transform.parent.Find("Bichos") : null;
        for (int i = 0; i < abejas; i++)
        {
            // Bees are evenly spread around the circle with ±0.25 rad of jitter; 20 bees sit about
            // 18° apart. With abejas ≤ 0 the loop never runs, so the division never happens.
            float ang = (i / (float)abejas) * Mathf.PI * 2f + Random.Range(-0.25f, 0.25f);
            Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            GameObject abeja = new GameObject("Abeja_" + i, typeof(SpriteRenderer), typeof(BichoEstorbo));
            if (padreBichos != null)
            {
                abeja.transform.SetParent(padreBichos, false);
            }
            // The world position is set after parenting, so the bees appear 1.6–3.4 units from the
            // nest wherever "Bichos" is.
            abeja.transform.position = donde + dir * Random.Range(1.6f, 3.4f);
            SpriteRenderer sr = abeja.GetComponent<SpriteRenderer>();
            // Sprites and movement patterns repeat cyclically by index.
            sr.sprite = spritesAbejas[i % spritesAbejas.Length];
            sr.sortingOrder = 10;

            BichoEstorbo bicho = abeja.GetComponent<BichoEstorbo>();
            bicho.volador = true;
            bicho.movimiento = patrones[i % patrones.Length];
            bicho.recorrido = dir * UnityEngine.Random.Range(3f, 5.5f);
            bicho.radioRonda = UnityEngine.Random.Range(0.9f, 1.8f);
            bicho.amplitud = UnityEngine.Random.Range(0.8f, 1.6f);
            bicho.velocidad = velocidadAbejas * UnityEngine.Random.Range(0.75f, 1.35f);
            bicho.fase = UnityEngine.Random.Range(0f, 6.28f);
            bicho.radioContacto = 0.32f;

            StartCoroutine(Aparecer(sr));
        }
    }

    private IEnumerator Aparecer(SpriteRenderer sr)
    {
        // Fades in over 0.35 s and stops early if the bee's sprite is destroyed.
        for (float t = 0f; t < 0.35f && sr != null; t += Time.deltaTime)
        {
            sr.color = new Color(1f, 1f, 1f, t / 0.35f);
            yield return null;
        }
        if (sr != null)
        {
            sr.color = Color.white;
        }
    }

    private IEnumerator Ascuas(Vector2 donde, float alcance, int cuantas)
    {
        Sprite punto = LlamaAnclaje.CrearSpriteRadial();
        List<Transform> motas = new List<Transform>();
        List<Vector2> rumbos = new List<Vector2>();

        for (int i = 0; i < cuantas; i++)
        {
            GameObject mota = new GameObject("Ascua", typeof(SpriteRenderer));
            // Embers are not parented, so they stay where they were spawned even while the nest
            // moves.
            mota.transform.position = donde;
            mota.transform.localScale = Vector3.one * Random.Range(0.12f, 0.28f);
            SpriteRenderer sr = mota.GetComponent<SpriteRenderer>();
            sr.sprite = punto;
            sr.sortingOrder = 12;
            sr.color = Color.Lerp(new Color(1f, 0.55f, 0.15f), new Color(1f, 0.9f, 0.5f), Random.value);
            motas.Add(mota.transform);
            // Starting speed is 0.6–1.0 × alcance × 2.2. With alcance 1.8 that is about 2.4–4.0
            // units/s.
            Vector2 rumbo = Random.insideUnitCircle.normalized * Random.Range(0.6f, 1f) * alcance * 2.2f;
            rumbos.Add(rumbo);
        }

        const float Vida = 0.9f;
        float t = 0f;
        while (t < Vida)
        {
            float k = t / Vida;
            for (int i = 0; i < motas.Count; i++)
            {
                if (motas[i] == null)
                {
                    continue;
                }
                // Outward speed falls linearly to 0 over Vida, plus a steady rise of 0.6 units/s.
                // Travel is about half the starting speed × Vida.
                motas[i].position += (Vector3)(rumbos[i] * (1f - k) * Time.deltaTime) + Vector3.up * (0.6f * Time.deltaTime);
                SpriteRenderer sr = motas[i].GetComponent<SpriteRenderer>();
                Color c = sr.color;
                // The fade is slow at first and fast at the end: half life (k = 0.5) still leaves
                // alpha 0.75.
                c.a = 1f - k * k;
                sr.color = c;
            }
            t += Time.deltaTime;
            yield return null;
        }

        foreach (Transform mota in motas)
        {
            if (mota != null)
            {
                Destroy(mota.gameObject);
            }
        }
    }

    // ---------- Barrita de brasa ----------

    private void MontarBarra()
    {
        GameObject barra = new GameObject("BarraQuemado");
        _barra = barra.transform;
        _barra.SetParent(transform, false);
        // The background is 1.66 × 0.2 and the fill at most 1.6 × 0.14, leaving a 0.03 margin on
        // every side.
        Pieza("Fondo", new Color(0.05f, 0.04f, 0.08f, 0.85f), 40).transform.localScale = new Vector3(1.66f, 0.2f, 1f);
        _relleno = Pieza("Relleno", new Color(1f, 0.6f, 0.2f), 41);
        // The bar starts hidden; PintarBarra shows it while there is contact or charge.
        _barra.gameObject.SetActive(false);
    }

    private SpriteRenderer Pieza(string nombre, Color color, int orden)
    {
        GameObject pieza = new GameObject(nombre, typeof(SpriteRenderer));
        pieza.transform.SetParent(_barra, false);
        SpriteRenderer sr = pieza.GetComponent<SpriteRenderer>();
        sr.sprite = _blanco;
        sr.color = color;
        sr.sortingOrder = orden;
        return sr;
    }

    private void PintarBarra(Vector2 donde, float carga, bool visible)
    {
        if (_barra == null)
        {
            return;
        }
        if (_barra.gameObject.activeSelf != visible)
        {
            _barra.gameObject.SetActive(visible);
        }
        if (!visible)
        {
            return;
        }

        _barra.position = donde;
        // The rotation is reset in world space so the bar stays level even if the hive is rotated.
        _barra.rotation = Quaternion.identity;
        // Contrarresta la escala del objeto para que la barra tenga siempre el mismo tamaño.
        Vector3 escalaPadre = transform.lossyScale;
        // The bar is a child of the hive, so the hive's world scale is cancelled out to keep the
        // bar the same size on screen.
        _barra.localScale = new Vector3(1f / Mathf.Max(0.01f, escalaPadre.x), 1f / Mathf.Max(0.01f, escalaPadre.y), 1f);
        _relleno.transform.localScale = new Vector3(1.6f * carga, 0.14f, 1f);
        // Anchors the fill to the left edge. At carga 0.5 it is 0.8 wide, centred at −0.4, and
        // spans −0.8 to 0.
        _relleno.transform.localPosition = new Vector3(-0.8f * (1f - carga), 0f, 0f);
        _relleno.color = Color.Lerp(new Color(1f, 0.75f, 0.3f), new Color(1f, 0.3f, 0.1f), carga);
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 centro = (Vector2)transform.position + offsetNido;
        Gizmos.color = new Color(1f, 0.6f, 0.2f, 0.7f);
        Gizmos.DrawWireSphere(centro, radioColmena);
        if (nudo != null)
        {
            Gizmos.DrawWireSphere(nudo.position, radioNudo);
        }
        // El suelo al que cae (en coordenadas del mundo).
        Gizmos.color = new Color(0.6f, 0.4f, 0.2f, 0.6f);
        // The line is drawn from x −3 to 3 in world space and does not follow the hive's x
        // position.
        Gizmos.DrawLine(new Vector3(-3f, sueloY, 0f), new Vector3(3f, sueloY, 0f));
    }
}
