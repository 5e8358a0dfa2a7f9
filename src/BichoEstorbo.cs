using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bicho que estorba a Lumi: se desplaza con un ciclo alrededor de su punto
/// de origen (vaivén, ronda, ocho, péndulo...), la asusta si la toca y arde
/// con la luz concentrada, los cristales, el rayo o el destello.
/// </summary>
public class BichoEstorbo : MonoBehaviour
{
    // ---- Bichos vivos: aquí se buscan los que cortan el rayo ----
    public static readonly List<BichoEstorbo> Instancias = new List<BichoEstorbo>();

    [Header("Qué clase de bicho")]
    [Tooltip("Volador: revolotea por el aire. Terrestre: se queda a su altura, pegado al suelo.")]
    public bool volador = true;
    [Tooltip("POR EL TECHO (Marta, 2-sep): el bicho de suelo anda colgado del techo, con las patas hacia arriba. Se voltea entero (dibujo y sombra) escalando en Y negativo, asi la sombra queda pegada al techo y el ir y venir sigue igual. Colocalo con el lomo rozando el techo.")]
    public bool porElTecho;

    public enum Movimiento { Quieto, Vaiven, Ronda, Colgante, Zigzag, Ocho, Rebote, Pendulo, Galeria, Recto, Persecucion, Guardiana }
    public Movimiento movimiento = Movimiento.Vaiven;

    [Tooltip("Distancia de Lumi (unidades de mundo) a la que despierta el que 'despiertaConLumiCerca'.")]
    public float distanciaDespertar = 8f;
    [Tooltip("Cuánta luz hace falta para despertarlo (0 = con el halo más flojo ya vale).")]
    [Range(0f, 1f)] public float luzQueLoDespierta = 0.12f;
    [Header("Dormilón (mecánica de los claros 38 en adelante)")]
    [Tooltip("Empieza DORMIDO: ni se mueve ni hace nada... hasta que le da la luz de la linterna. Entonces despierta y ya no se vuelve a dormir. Obliga a llevar la luz por otro lado, que es lo mismo que llevar a Lumi por otro lado.")]
    public bool duermeHastaQueLeDaLaLuz = false;
    [Tooltip("Empieza DORMIDO y despierta cuando LUMI SE ACERCA a menos de 'distanciaDespertar' (Marta, 2-sep: la reina del N55). Se puede combinar con la luz: despierta con lo primero que pase. Una vez despierto ya no se vuelve a dormir.")]
    public bool despiertaConLumiCerca = false;
    [Tooltip("Empieza DORMIDO y despierta la PRIMERA VEZ que le da el RAYO de un cristal (Marta, 2-sep: la araña madre del N58). Ese primer toque solo lo despierta, no le quita golpe. Combinable con la luz y con Lumi cerca: despierta con lo primero que pase.")]
    public bool despiertaConElRayo = false;
    [Tooltip("Al despertar suelta el GRITO DE HORMIGA largo (Marta, 2-sep: la reina del N55).")]
    public bool gritaAlDespertar = false;
    [Tooltip("JEFE (la ARAÑA MADRE del N58, Marta 2-sep): el RAYO de los cristales no lo abrasa al instante, lo DESGASTA: cada 'segundosPorGolpeDeRayo' seguidos bajo el rayo le quita un golpe de la barra (los mismos golpes de 'golpesDeDestello'); sin golpes, arde. Si el rayo se aparta, lo que llevaba acumulado se va enfriando. Necesita 'loQuemaElRayo' marcado.")]
    public bool elRayoLoDesgasta = false;

    [Header("Guardiana del rayo (la cochinilla del N58)")]
    [Tooltip("BLOQUEA EL RAYO (Marta, 2-sep: la cochinilla que protege a la araña madre del N58): el rayo de los cristales muere contra su caparazón como contra un seto, con sus chispas, y nada de lo que haya detrás (la araña, otra lente, un cristal) lo recibe. Va con 'seQuema', 'loQuemaElRayo', 'loQuemanLosCristales' y 'loAlcanzaElDestello' DESMARCADOS: un escudo vivo que hay que esperar a que se aparte. Mientras arde deja de bloquear.")]
    public bool bloqueaElRayo = false;
    [Tooltip("Radio del caparazón que corta el rayo, a escala 1 (unidades). 0 = el radio de contacto. Solo se usa si 'tamanoBloqueo' está a cero.")]
    public float radioBloqueo = 0f;
    [Tooltip("ÓVALO del caparazón que corta el rayo (ancho, alto a escala 1, en unidades): redondo, como el caparazón, y del tamaño del dibujo ENTERO para que el rayo no se cuele por los lados (Marta, 2-sep: hitbox circular, no cuadrada). La cochinilla va con 1,9 x 1,34 (sus píxeles opacos sin el hilo); con los dos valores iguales es un círculo. A cero se usa el círculo de 'radioBloqueo'.")]
    public Vector2 tamanoBloqueo = Vector2.zero;
    [Tooltip("Centro de la caja respecto al pivote del sprite, a escala 1 (u). El dibujo de la cochinilla lleva el hilo arriba, así que el cuerpo queda 0,29 por debajo del centro del lienzo.")]
    public Vector2 centroBloqueo = Vector2.zero;

    [Header("Lo que deja al arder")]
    [Tooltip("Objeto de la escena (normalmente INACTIVO) que se ACTIVA cuando este bicho arde del todo: en el N54 el escarabajo blindado deja al morir un cristal que emite rayo (Marta, 2-sep). Vacío = no deja nada.")]
    public GameObject alArderActiva;
    [Tooltip("Desmarcado (lo normal, Marta 2-sep): el objeto aparece DONDE ESTÉ COLOCADO en la escena. Marcado: se lleva al sitio donde ha muerto el bicho antes de activarse.")]
    public bool alArderAlSitio = false;
    [Tooltip("Objeto de la escena que se ROMPE cuando este bicho arde del todo (Marta, 2-sep): la reina de las hormigas del N55 guarda la Flor Hogar tras el 'MuroFinal', y al morir explota y lo derrumba. El bloqueo se quita al instante y los bloques salen despedidos. Vacio = nada.")]
    public GameObject alArderRompe;
    [Tooltip("Otro bicho que ARDE con este (Marta, 2-sep): en el N58, al caer la araña madre se consume también la cochinilla que la protegía, aunque sea inmune a todo. Se enlaza por nivel; vacío = nada.")]
    public BichoEstorbo alArderArrastra;

    [Tooltip("JEFE CON CORAZA (la avispa reina del N65, Marta 8-dic): los últimos N circulitos de la barra son los de la coraza y se pintan en 'colorPuntoCoraza'. Los pone CorazaDeJefe.")]
    public int puntosDeCoraza = 0;

    [Tooltip("GUARDIA (las alúas del nido, N56): con un valor mayor que 0, el bicho hace su movimiento normal (ronda, vaivén...) hasta que Lumi se pone a esta distancia; entonces la PERSIGUE teledirigido y, si Lumi se aleja a más de 1,6 veces esta distancia, vuelve a su sitio y retoma su movimiento. 0 = no vigila. Los guardianes no se consumen solos.")]
    public float radioGuardia = 0f;

    [Header("Embestida (toro, N54)")]
    [Tooltip("EMBESTIDA (Marta, 4-dic, N54): el bicho hace su vaivén y, cuando ANDA hacia Lumi, ella está a su misma altura y pegada a 'puertaQueEmbiste', se para, escarba y carga en línea recta como un toro. Si Lumi sigue en medio, la arrolla; si se aparta, el bicho se estrella contra la puerta y la revienta. Luego se queda aturdido y vuelve a su sitio.")]
    public bool embiste = false;
    [Tooltip("La puerta que revienta al embestir (el tapón de rocas). Sin puerta no embiste.")]
    public TaponRompible puertaQueEmbiste;
    [Tooltip("Hasta dónde se mete en la puerta antes de chocar, en fracción de su ancho: 0 = en cuanto la toca, 0,5 = la testuz llega a la MITAD del muro (Marta, 4-dic, N54), 1 = la atraviesa.")]
    [Range(0f, 1f)] public float profundidadImpacto = 0.5f;
    [Tooltip("Distancia de Lumi a la caja de la puerta para contar como 'delante de la puerta' (u).")]
    public float cercaDeLaPuerta = 2.2f;
    [Tooltip("Diferencia de altura máxima entre Lumi y el bicho para que la vea (u).")]
    public float alturaEmbestida = 1.1f;
    [Tooltip("Segundos que escarba antes de salir disparado: el aviso para que Lumi se aparte.")]
    public float escarbar = 0.7f;
    [Tooltip("Velocidad de la carga (u/s).")]
    public float velocidadEmbestida = 10f;
    [Tooltip("Segundos aturdido tras la carga, antes de volver a su sitio.")]
    public float aturdido = 1.2f;
    [Tooltip("Segundos que patrulla, ya de vuelta, antes de poder embestir otra vez: sin esto, si Lumi sigue delante de la puerta, las cargas salen una detrás de otra.")]
    public float pausaEntreEmbestidas = 2f;

    [Tooltip("Desfase inicial: dos bichos iguales no van sincronizados. Una vuelta de ciclo va de 0 a 6,28 (radianes) en los movimientos de seno y de 0 a 2 (ida y vuelta) en Galería; el botón 'Al azar' de al lado lo sortea en ese intervalo.")]
    public float fase;

    /// <summary>Avisa a quien lo lanzó (PatrullasAleatorias) cuando el proyectil llega al fin de su carril.</summary>
    [NonSerialized] public Action<BichoEstorbo> alLlegarAlFinal;

    // ---- Fases de la embestida ----
    private enum FaseToro { Patrulla, Escarbando, Cargando, Aturdido, Volviendo }
    private FaseToro _toro = FaseToro.Patrulla;
    private float _relojToro;
    private float _dirToro = 1f;
    private Vector3 _salidaToro;

    [Header("Galería (modo Galeria: las hormigas de la cueva)")]
    [Tooltip("La galería por la que anda. Va y viene entre 'desde' y 'hasta' (fracción del largo).")]
    public GaleriaProcedural galeria;
    [Tooltip("Principio del tramo que patrulla, como fracción del largo de la galería (0 = el primer nodo).")]
    [Range(0f, 1f)] public float desde;
    [Tooltip("Final del tramo que patrulla, como fracción del largo de la galería (1 = el último nodo).")]
    [Range(0f, 1f)] public float hasta = 1f;
    public enum LadoGaleria { Suelo, Techo, Centro }
    [Tooltip("Por dónde anda: pegado al suelo, colgado del techo o por el centro (los que vuelan).")]
    public LadoGaleria ladoGaleria = LadoGaleria.Suelo;
    [Tooltip("Distancia del centro del bicho a la pared por la que anda (u, a escala 1): media altura del sprite.")]
    public float holguraPared = 0.3f;
    [Tooltip("Se inclina con la pendiente del túnel (las hormigas sí; un volador por el centro, no).")]
    public bool inclinaConLaGaleria = true;

    private Vector3 _origen;
    private Vector2 _rumbo;
    private Movimiento _movimientoBase; // para volver a él tras una persecución
    private bool _enGuardia;            // está persiguiendo a Lumi
    private bool _volviendo;            // vuelve a su sitio tras perderla
    private bool _dormido;
    private float _tiempoDespierto;

    // ---- Dormilón: hilo + Zzz ----
    private Transform _hilo;
    private SpriteRenderer _hiloSr;
    private static Sprite _spriteHilo;
    private Transform _lumi;
    private ComportamientoLumi _lumiComp;
    private Cristal[] _cristales;
    private NieblaRoja[] _nieblasRojas;   // los rayos de los espejos de rocío también le hacen daño
    private Transform _zzz;
    private TMPro.TextMeshPro[] _zetas;

    // ---- Cristales, quemado y barra de vida ----
    private float[] _radiosCristal;
    private SpriteRenderer _sprite;
    private Vector3 _escalaBase;
    private bool _disparado;
    private LightSensitive _sensor;
    private SpriteRenderer _escudo;
    private Transform _barra;
    private SpriteRenderer[] _puntos;
    private float _golpeVisual;
    private float _bajoRayo;          // segundos seguidos bajo el rayo (en bichos que se lo comen)
    private bool _dormiaAlNacer;      // nació DORMIDO: el péndulo abre su arco poco a poco al despertar
    private float _escudo01;

    // ---- Llamarada al morir ----
    private bool _ardiendo;
    private static Sprite _spriteLlamarada;

    [Header("Quemarlo con el haz concentrado")]
    [Tooltip("Se puede quemar con la luz concentrada, como los anclajes del N50. La ARAÑA va con esto DESMARCADO: ella no muere, se escuda.")]
    public bool seQuema = true;
    [Tooltip("Segundos de haz concentrado encima hasta que arde.")]
    public float segundosParaQuemar = 1.2f;
    [Tooltip("Intensidad de luz que pide para arder. La luz amplia da 0,55 y la concentrada 1,3: con 0,8 solo lo alcanza el haz concentrado.")]
    public float luzQueLoQuema = 0.8f;
    [Tooltip("Araña: cuánto tarda el escudo de telaraña en aparecer y en irse (segundos).")]
    public float velocidadEscudo = 6f;
    [Tooltip("Un CRISTAL ENCENDIDO lo quema al tocarlo (mecánica que se presenta en el N13). La araña tampoco: se escuda igual.")]
    public bool loQuemanLosCristales = true;
    [Tooltip("El RAYO de luz de los cristales lo abrasa al tocarlo — y a la ARAÑA TAMBIÉN: contra el rayo no hay escudo que valga (mecánica que se presenta en el N21). Vale para todos los rayos: el que une dos cristales, el de los espejos de rocío y las cadenas de relevo.")]
    public bool loQuemaElRayo = true;
    [Tooltip("El DESTELLO de Lumi (la explosión que regala la flor roja) lo abrasa si lo alcanza, aunque sea ACORAZADO: es la única forma de quitar de en medio a los que ni el haz ni los cristales queman. Desmárcalo y este bicho lo aguanta.")]
    public bool loAlcanzaElDestello = true;
    [Tooltip("Cuántos DESTELLOS de la flor roja aguanta antes de arder. 1 = el primero lo quema (lo normal). El ESCARABAJO BLINDADO lleva 6 y los enseña como una barra de circulitos encima: cada explosión le apaga uno.")]
    public int golpesDeDestello = 1;
    [Tooltip("Desgaste por rayo: segundos seguidos bajo el rayo por cada golpe que pierde.")]
    public float segundosPorGolpeDeRayo = 1f;
    [Header("Barra de vida (solo si aguanta más de un destello)")]
    [Tooltip("Diámetro de cada circulito, en unidades de mundo. NO escala con el bicho.")]
    public float diametroPunto = 0.22f;
    [Tooltip("Distancia entre centros de los circulitos.")]
    public float separacionPuntos = 0.3f;
    [Tooltip("Hueco entre el borde de arriba del SPRITE (su caja entera, aire incluido) y la barra. Si el dibujo lleva mucho aire transparente arriba, en NEGATIVO para bajarla hasta el cuerpo (el blindado va con -1,58: su lienzo tiene 1,73 u de aire a escala 7,8).")]
    public float alturaBarra = 0.3f;
    public Color colorPuntoLleno = new Color(1f, 0.3f, 0.2f, 1f);
    public Color colorPuntoVacio = new Color(0.12f, 0.08f, 0.08f, 0.55f);
    public Color colorPuntoCoraza = new Color(0.62f, 0.86f, 1f, 1f);
    [Header("Contacto")]
    [Tooltip("Radio de roce A ESCALA 1. Debe ser lo que se VE, ni más ni menos. Si el bicho se escala a mano, el roce y el área de quemado crecen solos con él.")]
    public float radioContacto = 0.38f;
    [Tooltip("CÁPSULA de contacto A ESCALA 1 (ancho x alto, u). A cero = el círculo de 'radioContacto'. Para bichos alargados como el blindado (Marta, 4-dic): se ajusta mejor a su forma. Es la zona que mata a Lumi, la que quema el haz/destello/gota/semilla y la que toca el rayo.")]
    public Vector2 tamanoCapsula = Vector2.zero;
    [Tooltip("Centro de la cápsula respecto al pivote, a escala 1. La X se refleja sola cuando el bicho se da la vuelta.")]
    public Vector2 centroCapsula = Vector2.zero;

    [Header("Movimiento")]
    [Tooltip("Velocidad del recorrido (rad/s del ciclo).")]
    public float velocidad = 1.2f;
    [Tooltip("Vaivén: vector completo del tramo que recorre, en unidades de mundo.")]
    public Vector2 recorrido = new Vector2(3.5f, 0f);
    [Header("Persecución (las alúas de la reina)")]
    [Tooltip("Persecución: cuántos grados por segundo puede girar hacia Lumi. Menos = curvas más abiertas, más fácil de esquivar apartando a Lumi en el último momento.")]
    public float giroPersecucion = 110f;
    [Tooltip("Persecución: segundos de vida; al cumplirlos arde solo. 0 = para siempre.")]
    public float vidaPersecucion = 14f;
    [Tooltip("Ronda: radio del círculo que describe.")]
    public float radioRonda = 1.1f;
    [Header("Zigzag / Ocho / Rebote / Péndulo")]
    [Tooltip("Zigzag: cuánto sube y baja mientras avanza. Ocho: alto del ocho.")]
    public float amplitud = 1.1f;
    [Tooltip("Zigzag: cuántos tumbos da por cada ida (cuanto más alto, más nervioso).")]
    public float nerviosismo = 3.7f;
    [Tooltip("Rebote: velocidad de crucero, en unidades por segundo.")]
    public float velocidadRebote = 1.6f;
    [Tooltip("Rebote: dirección de salida (se normaliza). Luego rebota sola en los bordes.")]
    public Vector2 rumbo = new Vector2(1f, 0.6f);
    [Tooltip("Rebote: margen que deja con el borde de la pantalla, en unidades. Con menos de medio sprite (0,5) el bicho asoma cortado por el borde.")]
    public float margenRebote = 1f;
    [Tooltip("RECTO: unidades que recorre desde donde nace antes de borrarse (el lanzador lo pone al ancho del nivel más un margen). 0 = no se borra nunca.")]
    public float distanciaRecto = 40f;
    [Tooltip("Péndulo: largo de la cuerda, en unidades.")]
    public float largoCuerda = 2.6f;
    [Tooltip("Péndulo: cuánto se abre el arco, en grados a cada lado.")]
    public float aperturaPendulo = 42f;
    [Header("Colgante (la araña)")]
    [Tooltip("Cuánto baja desde el borde de arriba de la pantalla, en unidades de mundo.")]
    public float descenso = 4.5f;
    [Tooltip("Grosor del hilo, en unidades de mundo.")]
    public float grosorHilo = 0.04f;
    [Tooltip("Color del hilo: pálido, para que se vea de noche como el borde de los bichos.")]
    public Color colorHilo = new Color(0.88f, 0.9f, 0.97f, 0.55f);
    [Header("Vida propia")]
    [Tooltip("Amplitud del aleteo (voladores) o del balanceo al andar (terrestres).")]
    public float aleteo = 0.11f;
    [Header("Sombra de suelo (solo terrestres)")]
    [Tooltip("Los bichos de suelo llevan una sombra elíptica bajo las patas que los pega al suelo (Marta, 1-sep). Se monta sola en Start y en el prefab.")]
    public bool sombraDeSuelo = true;
    [Range(0f, 1f)] public float opacidadSombra = 0.4f;
    [Tooltip("Ancho de la sombra respecto al ancho del dibujo (de los píxeles opacos, no del lienzo).")]
    public float anchoSombra = 1.05f;
    [Tooltip("Alto de la sombra respecto a su ancho (elipse aplastada).")]
    public float aplastamientoSombra = 0.2f;
    [Tooltip("Subida de la sombra respecto a la punta de las patas (u locales): las patas pisan el centro de la elipse.")]
    public float alturaSombra = 0.065f;

    public bool TieneCapsula => tamanoCapsula.x > 0.01f && tamanoCapsula.y > 0.01f;
    /// <summary>La escala actual del bicho: el roce, el quemado y la cápsula se miran contra lo que se ve, así no hay que reescalarlos a mano.</summary>
    float EscalaMundo => Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));
    /// <summary>Radio de roce escalado con el bicho: el que se use para TODO lo que le tiene que tocar a Lumi (su muerte, el quemado, el destello, la gota y la semilla), para que reescalar el bicho no lo convierta en un fantasma que ya no toca nada.</summary>
    public float RadioContactoMundo => radioContacto * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));

    /// <summary>Segmento de contacto ya en coordenadas del mundo y escalado con el bicho. "Contra el punto" no pregunta si la caja es cápsula o no.</summary>
    void EjeCapsula(out Vector2 a, out Vector2 b, out float radio)
    {
        Vector2 centro = transform.position;
        if (!TieneCapsula) { a = b = centro; radio = RadioContactoMundo; return; }
        float e = EscalaMundo;
        Vector2 desde = centroCapsula;
        if (_sprite != null && _sprite.flipX) desde.x = -desde.x; // la cápsula sigue al bicho cuando se da la vuelta
        Vector2 c = centro + desde * e;
        Vector2 medio = tamanoCapsula * (0.5f * e);
        // The longer side of the capsule becomes the core segment and half the shorter side
        // becomes the radius. For example, a 2 x 1 capsule at scale 1 gives radius 0.5 and ends at
        // c ± (0.5, 0), so the ends are rounded and the size stays exactly 2 x 1.
        if (medio.x >= medio.y) { radio = medio.y; a = c - new Vector2(medio.x - radio, 0f); b = c + new Vector2(medio.x - radio, 0f); }
        else                    { radio = medio.x; a = c - new Vector2(0f, medio.y - radio); b = c + new Vector2(0f, medio.y - radio); }
    }
    static Vector2 PuntoMasCercano(Vector2 a, Vector2 b, Vector2 p)
    {
        Vector2 d = b - a; float l2 = d.sqrMagnitude;
        // A zero-length segment is the circle case, where both ends are the centre.
        if (l2 < 1e-6f) return a;
        // The projection is clamped to the segment, so past either end the nearest point is that
        // end.
        return a + d * Mathf.Clamp01(Vector2.Dot(p - a, d) / l2);
    }
    /// <summary>Distancia de un punto al CUERPO del bicho: cápsula Y QUEMADO. Uno solo, para que no se queme desde más lejos de lo que se puede tocar.</summary>
    public float DistanciaAlCuerpo(Vector2 p)
    { EjeCapsula(out Vector2 a, out Vector2 b, out float r); return Vector2.Distance(p, PuntoMasCercano(a, b, p)) - r; }

    // ---- El caparazón que corta el rayo ----

    /// <summary>Radio del círculo de bloqueo escalado con el bicho (el de contacto si 'radioBloqueo' es cero).</summary>
    public float RadioBloqueoMundo => (radioBloqueo > 0f ? radioBloqueo : radioContacto) * EscalaMundo;
    /// <summary>El bloqueo es el óvalo de 'tamanoBloqueo' y no el círculo.</summary>
    public bool BloqueaConCaja => tamanoBloqueo.x > 0.01f && tamanoBloqueo.y > 0.01f;
    /// <summary>Centro del óvalo de bloqueo en el mundo.</summary>
    public Vector2 CentroBloqueoMundo => (Vector2)transform.position + centroBloqueo * EscalaMundo;
    /// <summary>Semiejes del bloqueo en el mundo (los dos iguales si es el círculo).</summary>
    public Vector2 MedioBloqueoMundo => BloqueaConCaja ? tamanoBloqueo * (0.5f * EscalaMundo) : new Vector2(RadioBloqueoMundo, RadioBloqueoMundo);

    /// <summary>¿Corta el caparazón un rayo que sale de 'origen' en 'direccion' (normalizada) antes de 'largo'? 'entrada' es la distancia a la que choca.</summary>
    bool CortaBloqueo(Vector2 origen, Vector2 direccion, float largo, out float entrada)
    {
        entrada = 0f;
        if (!BloqueaConCaja)
        {
            Vector2 centro = transform.position;
            float r = RadioBloqueoMundo;
            // Circle test: proy is how far along the ray the centre projects, and d2 is the
            // squared perpendicular miss distance. With r = 1 and the centre 3 units straight
            // ahead, proy = 3, d2 = 0, the half chord is 1 and entrada = 2.
            Vector2 aCentro = centro - origen;
            float proy = Vector2.Dot(aCentro, direccion);
            float d2 = aCentro.sqrMagnitude - proy * proy;
            if (d2 > r * r) return false;
            float medio = Mathf.Sqrt(Mathf.Max(0f, r * r - d2));
            // Both chord ends behind the origin means a shell behind the emitter, which must not
            // cut the ray.
            if (proy + medio < 0.02f) return false; // el caparazón queda detrás del rayo
            entrada = Mathf.Max(0f, proy - medio);
            return entrada < largo;
        }
        // Óvalo: se lleva a un círculo unidad dividiendo por los semiejes y se resuelve la cuadrática.
        Vector2 c = CentroBloqueoMundo;
        Vector2 semi = MedioBloqueoMundo;
        float sx = Mathf.Max(0.01f, semi.x);
        float sy = Mathf.Max(0.01f, semi.y);
        // Dividing by the semi-axes turns the oval into the unit circle. The ray is still origen +
        // t·direccion, so the roots t stay as world distances along the normalized direction, even
        // though qa is no longer 1.
        float ox = (origen.x - c.x) / sx;
        float oy = (origen.y - c.y) / sy;
        float dx = direccion.x / sx;
        float dy = direccion.y / sy;
        float qa = dx * dx + dy * dy;
        float qb = 2f * (ox * dx + oy * dy);
        float qc = ox * ox + oy * oy - 1f;
        if (qa < 1e-8f) return false;
        float disc = qb * qb - 4f * qa * qc;
        if (disc < 0f) return false;
        float raiz = Mathf.Sqrt(disc);
        float cerca = (-qb - raiz) / (2f * qa);
        // The far root below 0.02 means the whole oval lies behind the origin. An origin inside
        // the oval gives a negative near root, and entrada is clamped to 0 so the ray dies where
        // it starts.
        if ((-qb + raiz) / (2f * qa) < 0.02f) return false;
        entrada = Mathf.Max(0f, cerca);
        return entrada < largo;
    }

    /// <summary>Normal del caparazón en un punto de su borde, para que el rayo salga en chispas hacia fuera.</summary>
    public Vector2 NormalDeBloqueo(Vector2 punto)
    {
        if (!BloqueaConCaja) return (punto - (Vector2)transform.position).normalized;
        Vector2 desdeCentro = punto - CentroBloqueoMundo;
        Vector2 medio = MedioBloqueoMundo;
        float sx = Mathf.Max(0.01f, medio.x);
        float sy = Mathf.Max(0.01f, medio.y);
        // The gradient of x²/a² + y²/b² gives the outward normal of the oval. On a circle this
        // reduces to the radial direction.
        Vector2 n = new Vector2(desdeCentro.x / (sx * sx), desdeCentro.y / (sy * sy));
        return n.sqrMagnitude > 1e-8f ? n.normalized : Vector2.up;
    }

    /// <summary>El primer bicho que corta el rayo entre 'origen' y 'largo', y a qué distancia. Null si ninguno.</summary>
    public static BichoEstorbo PrimeroEnElRayo(Vector2 origen, Vector2 direccion, float largo, out float distancia)
    {
        BichoEstorbo primero = null;
        distancia = largo;
        for (int i = 0; i < Instancias.Count; i++)
        {
            var b = Instancias[i];
            // A burning bicho is skipped, so the beam passes through it during its flame before
            // the object is destroyed.
            if (b == null || !b.bloqueaElRayo || !b.isActiveAndEnabled || b._ardiendo) continue;
            // The running 'distancia' is passed as the length limit, so each later candidate is
            // accepted only if it cuts nearer than the best so far. The result is the closest
            // blocker, whatever the list order.
            if (b.CortaBloqueo(origen, direccion, distancia, out float entrada) && entrada < distancia)
            {
                distancia = entrada;
                primero = b;
            }
        }
        return primero;
    }

    // ---- Capa primer plano, delante de Lumi ----
    /// <summary>Orden de dibujo mínimo del bicho.</summary>
    public const int OrdenPrimerPlano = 35;

    public int GolpesRestantes { get; private set; }
    static Sprite _spriteEscudo;
    static Sprite _spriteDisco;

    public bool Dormido => _dormido;
    public bool Ardiendo => _ardiendo;

    /// <summary>Voltea el bicho en Y si anda por el techo, o lo endereza si no.</summary>
    void AplicarTecho()
    {
        Vector3 escala = transform.localScale;
        float alto = Mathf.Abs(escala.y);
        if (alto < 0.0001f) return;
        float y = porElTecho ? -alto : alto;
        // Only writes the scale when the sign actually has to change.
        if (Mathf.Abs(escala.y - y) > 0.0001f) transform.localScale = new Vector3(escala.x, y, escala.z);
    }

    /// <summary>Ordena la sombra justo detrás del bicho: a su mismo orden menos uno.</summary>
    void OrdenarSombra()
    {
        var dibujo = SpriteDelBicho();
        var sombra = transform.Find("Sombra");
        if (dibujo == null || sombra == null) return;
        var sr = sombra.GetComponent<SpriteRenderer>();
        if (sr == null) return;
        // The shadow sits one step behind the drawing, on the same sorting layer.
        int orden = dibujo.sortingOrder - 1;
        if (sr.sortingOrder != orden || sr.sortingLayerID != dibujo.sortingLayerID)
        {
            sr.sortingLayerID = dibujo.sortingLayerID;
            sr.sortingOrder = orden;
        }
    }

    void OnEnable()  => Instancias.Add(this);
    /// <summary>
    /// The thread and the life bar hang from the parent, not from the bicho, so they would stay
    /// behind if they were not destroyed here.
    /// </summary>
    void OnDisable() { Instancias.Remove(this); if (_hilo != null) Destroy(_hilo.gameObject); if (_barra != null) Destroy(_barra.gameObject); }
    void Start()
    {
        _origen = transform.position;
        _rumbo = rumbo.sqrMagnitude < 0.0001f ? Vector2.right : rumbo.normalized;
        _dormido = duermeHastaQueLeDaLaLuz || despiertaConLumiCerca || despiertaConElRayo;
        _dormiaAlNacer = _dormido;
        // The ceiling flip must happen before the base scale is captured. The scale is rewritten
        // from _escalaBase every frame, and the negative Y would otherwise be lost.
        AplicarTecho();
        // Every later scale write, for the wing beat and the hit pulse, multiplies this base.
        _escalaBase = transform.localScale;
        _sprite = SpriteDelBicho();
        // Sombra de suelo de los bichos que van por el suelo, pegada a las patas.
        // Los voladores no llevan, su sombra iría suelta.
        if (!volador) MontarSombra();
        // Un bicho que nace con el orden de un decorado se tapaba de Lumi: delante de ella de verdad.
        if (_sprite != null && _sprite.sortingOrder < OrdenPrimerPlano) _sprite.sortingOrder = OrdenPrimerPlano;
        // Runs after the sprite's order may have been raised to 35, so the shadow follows it to
        // 34.
        OrdenarSombra();
        var lumi = FindFirstObjectByType<ComportamientoLumi>();
        if (lumi != null) { _lumi = lumi.transform; _lumiComp = lumi; }
        MontarQuemado();
        // At least one hit, so a zero or negative setting still means the first flash burns it.
        GolpesRestantes = Mathf.Max(1, golpesDeDestello);
        // The bar only exists for bichos with more than one hit.
        if (GolpesRestantes > 1) MontarBarraDeVida();
        // Los rayos que le hacen daño: los de los espejos de rocío hay que listarlos aquí, como a los cristales.
        _nieblasRojas = FindObjectsByType<NieblaRoja>(FindObjectsSortMode.None);
        // Crystals and rays are listed once here. Ones that appear later in the scene are not
        // checked by this bicho.
        _cristales = FindObjectsByType<Cristal>(FindObjectsSortMode.None);
        _radiosCristal = new float[_cristales.Length];
        for (int i = 0; i < _cristales.Length; i++)
        {
            var rnd = _cristales[i].GetComponentInChildren<Renderer>();
            // The glow radius is the larger half-extent of the crystal's renderer box, or 0.5 if
            // it has no renderer.
            _radiosCristal[i] = rnd != null ? Mathf.Max(rnd.bounds.extents.x, rnd.bounds.extents.y) : 0.5f;
        }
    }

    /// <summary>El dibujo del bicho: el SpriteRenderer del propio objeto, y si no, el de algún hijo que no sea la sombra.</summary>
    SpriteRenderer SpriteDelBicho()
    {
        var sr = GetComponent<SpriteRenderer>();
        if (sr != null) return sr;
        // A sprite on the object itself wins. Otherwise the first child sprite that is not the
        // shadow is used.
        foreach (var hijo in GetComponentsInChildren<SpriteRenderer>())
            if (hijo.gameObject.name != "Sombra") return hijo;
        return null;
    }

    // ---- Sombra de insecto: una elipse bajo las patas, con el ancho del dibujo
    //      o con el ajuste a mano del catálogo de sombras ----
    /// <summary>Pone o quita la sombra de suelo según 'sombraDeSuelo'.</summary>
    public void MontarSombra()
    {
        var dibujo = _sprite != null ? _sprite : SpriteDelBicho();
        var ya = transform.Find("Sombra");
        if (!sombraDeSuelo || dibujo == null || dibujo.sprite == null)
        {
            // Outside play mode only DestroyImmediate can remove the child, because Destroy is not
            // allowed there.
            if (ya != null && !Application.isPlaying) DestroyImmediate(ya.gameObject);
            else if (ya != null) Destroy(ya.gameObject);
            return;
        }
        // An existing "Sombra" child, placed by hand or from an earlier call, is kept untouched.
        if (ya != null) return; // a mano o ya montada, que no se duplique
        var mancha = Resources.Load<Sprite>("SombraSuelo");
        if (mancha == null) return;
        var hijo = new GameObject("Sombra");
        hijo.transform.SetParent(transform, false);
        var sr = hijo.AddComponent<SpriteRenderer>();
        sr.sprite = mancha;
        sr.sortingLayerID = dibujo.sortingLayerID;
        sr.sortingOrder = dibujo.sortingOrder - 1; // detrás del bicho
        sr.color = new Color(0.02f, 0.01f, 0.06f, opacidadSombra);
        // Si el catálogo trae un ajuste a mano para este dibujo, manda ese.
        var catalogo = CatalogoSombras.Cargar();
        // A hand-made catalogue entry for this sprite name overrides the computed size and
        // position entirely.
        var ajuste = catalogo != null ? catalogo.Buscar(dibujo.sprite.name) : null;
        if (ajuste != null)
        {
            hijo.transform.localPosition = ajuste.posicion;
            hijo.transform.localScale = ajuste.escala;
            hijo.transform.localRotation = Quaternion.identity;
            sr.color = ajuste.color;
            return;
        }
        var caja = CajaDelDibujo(dibujo.sprite);
        // The shadow width follows the sprite box, and its height is a fraction of that width. A
        // box 1.2 wide with 1.05 and 0.2 gives 1.26 x 0.252.
        float ancho = caja.size.x * anchoSombra;
        hijo.transform.localScale = new Vector3(ancho, ancho * aplastamientoSombra, 1f);
        // Desde el PIE: la punta de las patas pisa el centro de la elipse.
        hijo.transform.localPosition = new Vector3(caja.center.x, caja.min.y + alturaSombra, 0f);
        hijo.transform.localRotation = Quaternion.identity;
    }

    /// <summary>La caja del dibujo: la del sprite, sin leer sus píxeles.</summary>
    static Bounds CajaDelDibujo(Sprite sprite)
    {
        // This is the full sprite box, including any transparent margin on the canvas.
        return sprite.bounds;
    }

    // ---- Quemarlo con la luz concentrada ----

    void MontarQuemado()
    {
        // La araña no se quema con la luz: se escuda.
        if (seQuema && EsArana()) seQuema = false;
        _sensor = GetComponent<LightSensitive>();
        if (_sensor == null) _sensor = gameObject.AddComponent<LightSensitive>();
        _sensor.tiempoActivacion = Mathf.Max(0.05f, segundosParaQuemar);
        _sensor.intensidadMinima = luzQueLoQuema;
        // The contact radius is copied once at start. Rescaling the bicho later does not update
        // the sensor.
        _sensor.radioObjeto = RadioContactoMundo;
        _sensor.permanente = seQuema;
        if (seQuema)
        {
            // The events may be unset on a sensor created just now; they must exist before
            // AddListener.
            _sensor.alActivar    ??= new UnityEngine.Events.UnityEvent();
            _sensor.alDesactivar ??= new UnityEngine.Events.UnityEvent();
            _sensor.alActivar.AddListener(Arder);
            if (GetComponent<LlamaAnclaje>() == null) gameObject.AddComponent<LlamaAnclaje>();
        }
        else
        {
            MontarEscudo();
        }
    }

    /// <summary>Araña la guardiana, que se ve por el dibujo o por el nombre.</summary>
    bool EsArana()
    {
        // Name checks are case-sensitive substrings of the sprite name or the object name.
        if (_sprite != null && _sprite.sprite != null && _sprite.sprite.name.Contains("Arana")) return true;
        return name.Contains("Arana");
    }

    // ---- El escudo de la araña ----

    /// <summary>El escudo a su escala: pálido semitransparente, un poco mayor que el dibujo de detrás. Arranca invisible y se va encendiendo solo cuando le da luz.</summary>
    void MontarEscudo()
    {
        var g = new GameObject("EscudoTelarana");
        g.transform.SetParent(transform, false);
        _escudo = g.AddComponent<SpriteRenderer>();
        _escudo.sprite = SpriteTelarana();
        _escudo.color = new Color(0.88f, 0.9f, 0.97f, 0f);
        // Drawn just above the bicho's sprite.
        if (_sprite != null) _escudo.sortingOrder = _sprite.sortingOrder + 1;
        // At 100 px per unit the 128 px web is 1.28 units wide. Scaled by 1.9 it is about 2.43
        // local units, larger than the drawing behind it.
        g.transform.localScale = Vector3.one * 1.9f;
    }

    /// <summary>Telaraña dibujada a código: anillos y radios. Es el escudo de la araña; el color lo pone 'MontarEscudo'.</summary>
    static Sprite SpriteTelarana()
    {
        if (_spriteEscudo != null) return _spriteEscudo;
        int n = 128;
        var pix = new Color[n * n];
        float centro = (n - 1) * 0.5f;
        float radio = centro - 2f;
        for (int y = 0; y < n; y++)
        for (int x = 0; x < n; x++)
        {
            float dx = x - centro, dy = y - centro;
            float r = Mathf.Sqrt(dx * dx + dy * dy);
            if (r > radio) continue;
            float ang = Mathf.Atan2(dy, dx);
            // Radios de la red: distancia angular al más cercano de los doce ejes, ponderada con el radio.
            float paso = (Mathf.PI * 2f) / 12f;
            // The angular distance is multiplied by the radius to turn it into pixels of arc, so
            // the 12 spokes keep a constant width instead of fanning out.
            float dAng = Mathf.Abs(Mathf.Repeat(ang + paso * 0.5f, paso) - paso * 0.5f) * Mathf.Max(r, 1f);
            // Los anillos: cinco escalones.
            float separacion = radio / 5f;
            // Distance to the nearest of the rings spaced radius/5 apart.
            float dR = Mathf.Abs(Mathf.Repeat(r + separacion * 0.5f, separacion) - separacion * 0.5f);
            // A line is fully drawn on a spoke or ring and fades out over 1.3 px.
            float trazo = 1f - Mathf.Clamp01(Mathf.Min(dAng, dR) / 1.3f);
            if (trazo <= 0f) continue;
            // Se desvanece hacia el borde, para que no salte de golpe al encenderse.
            float afuera = 1f - Mathf.Clamp01((r - radio * 0.72f) / (radio * 0.28f));
            // Alpha fades from 72% of the radius to the edge, but never below 0.25 inside the web.
            pix[y * n + x] = new Color(1f, 1f, 1f, trazo * Mathf.Max(0.25f, afuera));
        }
        var tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { name = "TelaranaEscudo" };
        tex.SetPixels(pix);
        tex.Apply();
        _spriteEscudo = Sprite.Create(tex, new Rect(0f, 0f, n, n), new Vector2(0.5f, 0.5f), 100f);
        _spriteEscudo.name = "TelaranaEscudo";
        return _spriteEscudo;
    }

    /// <summary>Los cristales de la escena no emiten desde el centro: cada uno tiene un hijo con la mancha de luz que sí se ve, escalado a su antojo, y los diagonales van girados. Hay que medir ESOS halos —no el 'Sprite' del cristal, que es un punto diminuto en su centro— y partir de su borde. Con el centro a secas, la araña solo se quemaba si se posaba encima del cristal.</summary>
    void RozarCristales()
    {
        if (!loQuemanLosCristales || _cristales == null) return;
        for (int i = 0; i < _cristales.Length; i++)
        {
            var c = _cristales[i];
            if (c == null || c.Estado == EstadoCristal.Dormido) continue;
            // Contact means the glow's edge reaches the body. The distance runs from the crystal
            // centre to the capsule surface.
            if (DistanciaAlCuerpo(c.transform.position) <= _radiosCristal[i])
            {
                // Un cristal encendido lo quema; a la araña, que no se quema, le salta el escudo.
                if (seQuema) Arder();
                else if (_escudo != null) _escudo01 = Mathf.Max(_escudo01, 0.6f);
                // One crystal per frame is enough; the first one in range decides.
                return;
            }
        }
    }

    // ---- El rayo de los cristales ----

    void RozarRayos()
    {
        // GUARDIANA: el rayo muere en su caparazón y solo chisporrotea.
        if (bloqueaElRayo && !loQuemaElRayo)
        {
            // A ray-blocking bicho that the ray cannot burn only flashes and crackles. It never
            // loses hits or dies from the ray.
            if (TocaAlgunRayo())
            {
                _golpeVisual = Mathf.Max(_golpeVisual, 0.18f + 0.1f * Mathf.Sin(Time.time * 24f));
                GestorAudio.Chisporroteo(0.25f);
            }
            return;
        }
        if (!loQuemaElRayo) return;
        if (!TocaAlgunRayo())
        {
            // Se enfría: lo que llevaba acumulado se desvanece despacio.
            if (_bajoRayo > 0f) _bajoRayo = Mathf.Max(0f, _bajoRayo - Time.deltaTime * 0.5f);
            return;
        }

        // JEFE DORMIDO: el primer toque del rayo solo lo despierta, no le quita golpe.
        if (_dormido && despiertaConElRayo) { Despertar(); return; }

        if (!elRayoLoDesgasta) { Arder(); return; }
        // El desgaste: cada tanto bajo el rayo pierde un golpe, y mientras tanto se le nota el castigo.
        _bajoRayo += Time.deltaTime;
        _golpeVisual = Mathf.Max(_golpeVisual, 0.3f + 0.15f * Mathf.Sin(Time.time * 30f));
        // Subtracting instead of resetting keeps the overshoot, so hits come at a steady rate.
        // With 1 s per hit and 6 hits, about 6 s of continuous ray burns it. The 0.1 floor stops a
        // zero setting from removing a hit every frame.
        if (_bajoRayo >= Mathf.Max(0.1f, segundosPorGolpeDeRayo)) { _bajoRayo -= Mathf.Max(0.1f, segundosPorGolpeDeRayo); QuitarGolpe(); }
    }

    /// <summary>¿Toca el rayo el CUERPO del bicho? No solo su punto central: con cápsula se mira en el centro, la cabeza y la cola; sin ella, en el centro con el radio de contacto, más un poco de halo.</summary>
    bool TocaAlgunRayo()
    {
        EjeCapsula(out Vector2 ca, out Vector2 cb, out float rc);
        // Touch test: the body radius plus 0.2 of margin. Without a capsule the three sample
        // points coincide at the centre, so one sample is enough.
        float umbral = rc + 0.2f; // el cuerpo, más un poquito a modo de halo
        Vector2 medio = (ca + cb) * 0.5f;
        int muestras = TieneCapsula ? 3 : 1; // con la cápsula, por CABEZA y COLA

        // Los rayos de los cristales: todos los vivos, no solo el último registrado.
        foreach (var ray in RayoDeCristal.Instancias)
        {
            if (ray == null) continue;
            for (int i = 0; i < muestras; i++)
            {
                Vector2 p = i == 0 ? medio : (i == 1 ? ca : cb);
                if (ray.DistanciaAlRayo(p) <= umbral) return true;
            }
        }

        // Los rayos de los espejos de rocío.
        if (_nieblasRojas != null)
            for (int j = 0; j < _nieblasRojas.Length; j++)
            {
                var neb = _nieblasRojas[j];
                if (neb == null) continue;
                for (int i = 0; i < muestras; i++)
                {
                    Vector2 p = i == 0 ? medio : (i == 1 ? ca : cb);
                    if (neb.DistanciaAlRayoEntreCristales(p) <= umbral) return true;
                }
            }
        return false;
    }

    void QuitarGolpe()
    {
        GolpesRestantes = Mathf.Max(0, GolpesRestantes - 1);
        // Losing the last hit burns it. Arder destroys the bar, so there is nothing to refresh.
        if (GolpesRestantes <= 0) { Arder(); return; }
        _golpeVisual = 1f;
        GestorAudio.Crujido();
        GestorVibracion.Crujido();
        RefrescarBarra();
    }

    /// <summary>El destello de la flor roja: UN golpe, no toda su vida.</summary>
    public void RecibirDestello()
    {
        // Both a burning bicho and one that ignores the flash are untouched.
        if (_ardiendo || !loAlcanzaElDestello) return; // el caparazón que guarda la cochinilla
        QuitarGolpe();
    }

    /// <summary>Cambia la velocidad del ciclo ajustando la fase, para que la posición no dé un tirón.</summary>
    public void CambiarVelocidad(float nueva)
    {
        // Keeps t = time·speed + fase unchanged at this instant. For example, after 10 s going
        // from 1.2 to 2 rad/s, fase drops by 8. This holds for the sine-based movements, where t
        // has that form.
        fase += _tiempoDespierto * (velocidad - nueva);
        velocidad = nueva;
    }

    /// <summary>Los circulitos del aguante, encima del bicho. Son sprites, no textos.</summary>
    void MontarBarraDeVida()
    {
        if (_barra != null) return;
        var raiz = new GameObject(name + "_Vida");
        // Hanging from the parent keeps the dots from inheriting the bicho's scale, flip or
        // wing-beat pulse.
        raiz.transform.SetParent(transform.parent, false); // nunca hereda la escala del bicho
        _barra = raiz.transform;
        int n = GolpesRestantes;
        _puntos = new SpriteRenderer[n];
        int orden = (_sprite != null ? _sprite.sortingOrder : OrdenPrimerPlano) + 5;

        var disco = SpriteDisco();
        for (int i = 0; i < n; i++)
        {
            var p = new GameObject("Punto_" + i, typeof(SpriteRenderer));
            p.transform.SetParent(_barra, false);
            // Dots are centred on the bar. Six dots 0.3 apart sit at −0.75 … 0.75.
            p.transform.localPosition = new Vector3((i - (n - 1) * 0.5f) * separacionPuntos, 0f, 0f);
            p.transform.localScale = Vector3.one * diametroPunto;
            var pr = p.GetComponent<SpriteRenderer>();
            pr.sprite = disco;
            pr.sortingOrder = orden;
            _puntos[i] = pr;
        }
        RefrescarBarra();
        ColocarBarra();
    }

    public void RefrescarBarra()
    {
        if (_puntos == null) return;
        // The last 'puntosDeCoraza' dots are armour. Dots empty from the high end down, so the
        // armour ones empty first. With 8 dots and 3 armour, indices 5 to 7 use the armour colour.
        int coraza = _puntos.Length - Mathf.Max(0, puntosDeCoraza);
        for (int i = 0; i < _puntos.Length; i++)
        {
            if (_puntos[i] == null) continue;
            // Los de encima, la CORAZA: otro color, para que se lea "esto aguanta más que un golpe de la flor roja".
            _puntos[i].color = i >= GolpesRestantes ? colorPuntoVacio : (i >= coraza ? colorPuntoCoraza : colorPuntoLleno);
        }
    }

    /// <summary>Sigue al bicho por encima de él en cada fotograma, sin salirse de la pantalla, y se esconde si el bicho está fuera.</summary>
    void ColocarBarra()
    {
        if (_barra == null) return;
        var sr = _sprite != null ? _sprite : SpriteDelBicho();
        // Arriba del SPRITE (su caja entera), no del centro + radio de contacto.
        float tope = sr != null ? sr.bounds.max.y : transform.position.y + RadioContactoMundo;
        float x = transform.position.x;
        float y = tope + alturaBarra;

        // Que nunca se vaya del campo.
        var cam = Camera.main;
        if (cam != null && cam.orthographic)
        {
            float z = cam.orthographicSize, ax = z * cam.aspect;
            var c = cam.transform.position;
            float izqBicho = sr != null ? sr.bounds.min.x : transform.position.x - RadioContactoMundo;
            // Only the horizontal overlap with the view hides the bar. A bicho above or below the
            // view keeps its bar clamped to the edge.
            bool fuera = (sr != null ? sr.bounds.max.x : transform.position.x + RadioContactoMundo) < c.x - ax || izqBicho > c.x + ax;
            // Con el bicho fuera de pantalla, la barra se esconde en vez de asomarse por el borde.
            if (_barra.gameObject.activeSelf == fuera)
                _barra.gameObject.SetActive(!fuera);
            if (fuera) return;
            // The clamp margin is half the bar's width plus one dot, plus 0.2, so no dot is cut by
            // the screen edge.
            float deFuera = (_puntos != null ? (_puntos.Length - 1) * 0.5f * separacionPuntos : 0f) + diametroPunto;
            x = Mathf.Clamp(x, c.x - ax + deFuera + 0.2f, c.x + ax - deFuera - 0.2f);
            y = Mathf.Clamp(y, c.y - z + 0.4f, c.y + z - 0.4f);
        }

        _barra.position = new Vector3(x, y, transform.position.z - 0.01f);

        // Que se note cuánta le queda, y que cada golpe se vea antes de apagarse.
        float pulso = 1f + 0.08f * Mathf.Sin(Time.time * 4f);
        // _puntos is always built together with _barra, so it is not null here.
        for (int i = 0; i < _puntos.Length; i++)
        {
            if (_puntos[i] == null) continue;
            // The dot that was just lost has index GolpesRestantes. It swells by up to 90% while
            // the hit flash fades, so the loss is visible before it turns empty.
            float s = i < GolpesRestantes ? pulso : (i == GolpesRestantes ? 1f + 0.9f * _golpeVisual : 1f);
            _puntos[i].transform.localScale = Vector3.one * diametroPunto * s;
        }
    }

    /// <summary>Después de todo lo que mueve al bicho, para que la barra no se quede atrás.</summary>
    void LateUpdate()
    {
        if (_golpeVisual > 0f)
        {
            // El golpe se apaga despacio: se tiñe de rojo y encoge un poco.
            _golpeVisual = Mathf.Max(0f, _golpeVisual - Time.deltaTime * 3.5f);
            if (_sprite != null && !_ardiendo)
                _sprite.color = Color.Lerp(Color.white, new Color(1f, 0.55f, 0.45f), _golpeVisual);
            // This runs after Update and overrides the wing-beat scale for the length of the hit.
            // The flash fades at 3.5/s, about 0.29 s from full. The shrink follows sin(πx), so it
            // peaks at 8% halfway through and is zero at both ends.
            transform.localScale = _escalaBase * (1f - 0.08f * Mathf.Sin(_golpeVisual * Mathf.PI));
        }
        // Runs in LateUpdate so the bar uses this frame's final position.
        ColocarBarra();
    }

    static Sprite SpriteDisco()
    {
        if (_spriteDisco != null) return _spriteDisco;
        const int n = 32;
        var pix = new Color[n * n];
        float c = (n - 1) * 0.5f;
        for (int y = 0; y < n; y++)
        for (int x = 0; x < n; x++)
        {
            float r = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
            // Alpha falls from 1 to 0 across the outer 18% of the radius, which gives a soft rim.
            float a = Mathf.Clamp01((1f - r) / 0.18f);
            pix[y * n + x] = new Color(1f, 1f, 1f, a);
        }
        var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.SetPixels(pix);
        tex.Apply();
        // 32 px at 32 pixels per unit makes the disc 1 unit wide, so a local scale equal to
        // 'diametroPunto' is its diameter.
        _spriteDisco = Sprite.Create(tex, new Rect(0f, 0f, n, n), new Vector2(0.5f, 0.5f), n);
        return _spriteDisco;
    }

    /// <summary>Arde y desaparece. Se puede llamar desde fuera (el haz, los cristales).</summary>
    public void Arder()
    {
        // Arder only runs once. This also ends mutual 'alArderArrastra' links, because the second
        // call returns here.
        if (_ardiendo) return;
        _ardiendo = true;
        // Marking it as already fired stops ComprobarRoce and AsustarALumi from restarting the
        // level during the flame.
        _disparado = true; // ya no asusta a Lumi

        if (_barra != null) { Destroy(_barra.gameObject); _barra = null; }

        GestorAudio.Fogonazo();
        GestorVibracion.Crujido();
        StartCoroutine(Llamarada());
    }

    System.Collections.IEnumerator Llamarada()
    {
        if (_sprite != null) _sprite.enabled = false;
        if (_hilo != null) _hilo.gameObject.SetActive(false);
        if (_zzz != null)  _zzz.gameObject.SetActive(false);

        var go = new GameObject("Llamarada", typeof(SpriteRenderer));
        go.transform.SetParent(transform, false);
        go.transform.localScale = Vector3.one * 0.3f;
        var sr = go.GetComponent<SpriteRenderer>();
        sr.sprite = SpriteLlamarada();
        sr.sortingOrder = (_sprite != null ? _sprite.sortingOrder : 7) + 3;

        var luz = go.AddComponent<UnityEngine.Rendering.Universal.Light2D>();
        luz.shadowsEnabled = false;
        luz.lightType = UnityEngine.Rendering.Universal.Light2D.LightType.Point;
        luz.pointLightInnerRadius = 0f;
        luz.pointLightOuterRadius = 3.2f;
        luz.color = new Color(1f, 0.6f, 0.2f);

        float t = 0f;
        while (t < 0.55f)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / 0.55f);
            // Cubic ease-out: fast growth that settles. Alpha 1 − k² stays bright early and fades
            // late. The flame goes from 0.3 to 2.6 local scale in 0.55 s.
            float ease = 1f - Mathf.Pow(1f - k, 3f); // crece rápido y se asienta
            go.transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 2.6f, ease);
            float a = 1f - k * k;
            sr.color = Color.Lerp(new Color(1f, 0.95f, 0.6f, a), new Color(1f, 0.35f, 0.08f, a), k);
            luz.intensity = 2.4f * (1f - k);
            yield return null;
        }

        if (alArderActiva != null)
        {
            // Marcado 'alArderAlSitio', aparece donde murió el bicho; si no, donde esté colocado.
            if (alArderAlSitio)
            {
                var sitio = alArderActiva.transform;
                // Only x and y are moved; the object keeps its own depth.
                sitio.position = new Vector3(transform.position.x, transform.position.y, sitio.position.z);
            }
            alArderActiva.SetActive(true);
        }
        if (alArderRompe != null)
        {
            // Un telón de telaraña se quema; lo demás se derrumba.
            var telon = alArderRompe.GetComponent<TelonDeTelarana>();
            if (telon != null) telon.Quemar(transform.position);
            else DerrumbeDeMuro.Romper(alArderRompe, transform.position);
        }
        if (alArderArrastra != null && alArderArrastra != this) alArderArrastra.Arder();
        // The flame is a child, so it goes with the object. Everything triggered above runs before
        // the destroy.
        Destroy(gameObject);
    }

    static Sprite SpriteLlamarada()
    {
        if (_spriteLlamarada != null) return _spriteLlamarada;
        int n = 96;
        var pix = new Color[n * n];
        float c = (n - 1) * 0.5f;
        // Forma más viva: un halo irregular de varios pinchos, no un círculo perfecto.
        for (int y = 0; y < n; y++)
        for (int x = 0; x < n; x++)
        {
            float dx = x - c, dy = y - c;
            float dist = Mathf.Sqrt(dx * dx + dy * dy) / c;
            if (dist > 1f) continue;
            float ang = Mathf.Atan2(dy, dx);
            // The radius is modulated between 0.78 and 1 by two sine lobes, which makes the ragged
            // spikes.
            float pinchos = 0.78f + 0.22f * Mathf.Abs(Mathf.Sin(ang * 5f + 0.7f) * Mathf.Sin(ang * 3f));
            float v = 1f - Mathf.Clamp01(dist / pinchos);
            // Smoothstep of the edge value softens the border.
            v = v * v * (3f - 2f * v); // suaviza el borde hacia fuera
            pix[y * n + x] = new Color(1f, 1f, 1f, v);
        }
        var tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { name = "Llamarada" };
        tex.SetPixels(pix);
        tex.Apply();
        _spriteLlamarada = Sprite.Create(tex, new Rect(0f, 0f, n, n), new Vector2(0.5f, 0.5f), 100f);
        return _spriteLlamarada;
    }

    /// <summary>
    /// El escudo de telaraña aparece mientras le da la luz y se va cuando
    /// deja de darle; mientras está encendido la luz no lo quema.
    /// </summary>
    void ActualizarEscudo()
    {
        if (_escudo == null || _sensor == null) return;

        bool vivo = _sensor.IluminadoAhora;
        // Resetting the sensor while lit keeps the exposure at zero, so a shielded bicho is never
        // activated by the beam.
        if (vivo) _sensor.Reiniciar(); // la luz no acumula mientras se escuda
        // At the default 6 per second the shield goes fully on or off in about 0.17 s.
        _escudo01 = Mathf.MoveTowards(_escudo01, vivo ? 1f : 0f,
                                      velocidadEscudo * Time.deltaTime);

        var c = _escudo.color;
        c.a = _escudo01 * 0.85f;
        _escudo.color = c;
        // Size pulses up to +0.18 halfway through the fade and returns to 1.9 at full. Alpha caps
        // at 0.85.
        _escudo.transform.localScale = Vector3.one * (1.9f + 0.18f * Mathf.Sin(_escudo01 * Mathf.PI));
    }

    void Update()
    {
        if (_ardiendo) return;

        // Rays are checked before the sleep branch. A sleeping bicho can still be burnt or worn
        // down by a ray; only 'despiertaConElRayo' turns the first touch into a wake-up.
        RozarRayos();
        // RozarRayos may have called Arder; nothing below must move or touch Lumi after that.
        if (_ardiendo) return; // el rayo se lo ha comido

        if (_dormido)
        {
            DormirHastaQueLeDeLaLuz();
            if (!seQuema) ActualizarEscudo();
            return;
        }

        RozarCristales();

        if (!seQuema)
        {
            ActualizarEscudo();
        }
        else if (_sensor != null && _sensor.IluminadoAhora && !_sensor.Activado && _sensor.Exposicion01 > 0f)
        {
            // El bicho chisporrotea mientras la luz lo va quemando.
            GestorAudio.Chisporroteo(_sensor.Exposicion01);
        }
        // Returning here also skips the _tiempoDespierto increment. The patrol cycle is frozen
        // during the whole charge and resumes at the same phase once the bull is back at its start
        // point.
        if (embiste && Embestir()) return; // el momento del toro manda sobre su vaivén y sus giros

        _tiempoDespierto += Time.deltaTime;
        float t = _tiempoDespierto * velocidad + fase;

        // ---- Guardia: a Lumi, a la vista, sea el movimiento que sea ----
        //
        // Si Lumi se acerca a menos de 'radioGuardia' (de centro a centro) la
        // persigue; si se aleja a más de 1,6 veces, vuelve a su sitio.
        if (radioGuardia > 0f && _lumi != null)
        {
            float dist = Vector2.Distance(_lumi.position, transform.position);

            // Despierta: Lumi ha entrado en su radio de visión.
            if (!_enGuardia && dist <= radioGuardia)
            {
                _enGuardia = true;
                _volviendo = false;
                // The previous movement is stored so it can be restored on return. While chasing,
                // 'movimiento' reads Persecucion, and the lifetime check in that case is skipped
                // for guards.
                _movimientoBase = movimiento;
                movimiento = Movimiento.Persecucion;
                // Se lanza recto hacia Lumi: la curva suave lo arregla el giro.
                Vector2 a = _lumi.position - transform.position;
                _rumbo = a.sqrMagnitude > 0.0001f ? a.normalized : Vector2.right;
                GestorAudio.Chispa(); // se ha dado cuenta de Lumi
            }
            // Se habitúa: Lumi se ha alejado a más de su radio y medio, y pasa de ella.
            else if (_enGuardia && !_volviendo && dist > radioGuardia * 1.6f)
            {
                _volviendo = true;
            }

            // Vuelve a su sitio y, al llegar, retoma su movimiento de siempre.
            if (_volviendo)
            {
                Vector2 pos = transform.position;
                Vector2 haciaSitio = (Vector2)_origen - pos;
                if (haciaSitio.magnitude <= 0.3f)
                {
                    _volviendo = false;
                    _enGuardia = false;
                    movimiento = _movimientoBase;
                    // Rebasing the origin by the current cycle offset lets the usual movement
                    // resume from where it arrived, without a jump back to the origin.
                    _origen = transform.position - OffsetCiclo(t);
                }
                else
                {
                    _rumbo = haciaSitio.normalized;
                    transform.position += (Vector3)(_rumbo * velocidadRebote * Time.deltaTime);
                    if (_sprite != null && Mathf.Abs(_rumbo.x) > 0.01f) _sprite.flipX = _rumbo.x < 0f;
                    ComprobarRoce();
                    return;
                }
            }
        }

        switch (movimiento)
        {
            // sin·0.5 keeps the bicho within ± half of 'recorrido' around its origin.
            case Movimiento.Vaiven:
                // De un extremo al otro del recorrido.
                transform.position = _origen + (Vector3)(recorrido * (Mathf.Sin(t) * 0.5f));
                break;
            case Movimiento.Ronda:
                // Círculo de radio constante.
                transform.position = _origen
                    + new Vector3(Mathf.Cos(t), Mathf.Sin(t), 0f) * radioRonda;
                break;
            case Movimiento.Zigzag:
                {
                    // Avanza de lado a lado y da bandazos arriba y abajo — "dando tumbos".
                    float x = recorrido.x * (Mathf.Sin(t) * 0.5f);
                    // 'nerviosismo' is the number of vertical swings per horizontal cycle.
                    float y = amplitud * 0.5f * Mathf.Sin(t * nerviosismo);
                    transform.position = _origen + new Vector3(x, y, 0f);
                    break;
                }
            case Movimiento.Ocho:
                {
                    float x = recorrido.x * 0.5f * Mathf.Sin(t);
                    // Vertical at twice the horizontal frequency traces a figure eight.
                    float y = amplitud * 0.5f * Mathf.Sin(t * 2f);
                    transform.position = _origen + new Vector3(x, y, 0f);
                    break;
                }
            case Movimiento.Rebote:
                {
                    // Se mueve en línea recta y cambia de rumbo al chocar con el borde de la cámara:
                    // cruza de un lado a otro confundiendo a Lumi en vez de dar vueltas a su alrededor.
                    var cam = Camera.main;
                    if (cam != null)
                    {
                        // The margins come from the orthographic size, so the bounce box follows
                        // the camera as it moves.
                        float margenY = cam.orthographicSize - margenRebote;
                        float margenX = cam.orthographicSize * cam.aspect - margenRebote;
                        var c = cam.transform.position;
                        var pos = transform.position + (Vector3)(_rumbo * velocidadRebote * Time.deltaTime);
                        // Reflecting with Abs points the heading back inward even when it is
                        // already clamped. It cannot stay stuck outside the box.
                        if (pos.x < c.x - margenX) { pos.x = c.x - margenX; _rumbo.x =  Mathf.Abs(_rumbo.x); }
                        if (pos.x > c.x + margenX) { pos.x = c.x + margenX; _rumbo.x = -Mathf.Abs(_rumbo.x); }
                        if (pos.y < c.y - margenY) { pos.y = c.y - margenY; _rumbo.y =  Mathf.Abs(_rumbo.y); }
                        if (pos.y > c.y + margenY) { pos.y = c.y + margenY; _rumbo.y = -Mathf.Abs(_rumbo.y); }
                        // Only x and y bounce; depth is pinned to the origin.
                        pos.z = _origen.z;
                        transform.position = pos;
                    }
                    break;
                }
            case Movimiento.Recto:
                // A través de la pantalla y se acabó: al recorrer 'distanciaRecto' avisa a quien lo lanzó y se borra.
                transform.position += (Vector3)(_rumbo * velocidadRebote * Time.deltaTime);
                if (distanciaRecto > 0f && Vector2.Distance(transform.position, _origen) >= distanciaRecto)
                {
                    // The launcher is told before the object goes.
                    alLlegarAlFinal?.Invoke(this);
                    Destroy(gameObject);
                    return;
                }
                break;
            case Movimiento.Persecucion:
                // GIRA hacia Lumi y sigue recto en la dirección que tiene, limitado a
                // un ángulo por segundo: si Lumi se aparta a tiempo, lo esquiva.
                if (_lumi != null)
                {
                    Vector2 aObjetivo = _lumi.position - transform.position;
                    if (aObjetivo.sqrMagnitude > 0.0001f)
                    {
                        float angActual = Mathf.Atan2(_rumbo.y, _rumbo.x) * Mathf.Rad2Deg;
                        float angObj    = Mathf.Atan2(aObjetivo.y, aObjetivo.x) * Mathf.Rad2Deg;
                        // MoveTowardsAngle takes the short way round and caps the turn. At 110°/s
                        // and 60 fps that is about 1.8° per frame.
                        float ang = Mathf.MoveTowardsAngle(angActual, angObj, giroPersecucion * Time.deltaTime) * Mathf.Deg2Rad;
                        _rumbo = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                    }
                }
                transform.position += (Vector3)(_rumbo * velocidadRebote * Time.deltaTime);
                // Una guardiana (radioGuardia > 0) persigue de por vida; el proyectil suelto se quema al cumplir su tiempo.
                if (radioGuardia <= 0f && vidaPersecucion > 0f && _tiempoDespierto >= vidaPersecucion) { Arder(); return; }
                break;
            case Movimiento.Pendulo:
                {
                    // Oscila como un péndulo: el punto de origen es la anilla de
                    // arriba, y el bicho cuelga de una cuerda de 'largoCuerda'.
                    // Si nació dormido, el arco se abre poco a poco al despertar, sin tirón.
                    float k = _dormiaAlNacer ? Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_tiempoDespierto / 1.6f)) : 1f;
                    // k scales both the arc and the rope length. At wake-up the bicho sits on the
                    // anchor and the rope lengthens over 1.6 s, matching the origin Despertar set
                    // for a bicho born asleep.
                    float ang = aperturaPendulo * Mathf.Deg2Rad * Mathf.Sin(t) * k;
                    var pend = new Vector3(Mathf.Sin(ang), -Mathf.Cos(ang), 0f) * largoCuerda * k;
                    transform.position = _origen + pend;
                    break;
                }
            case Movimiento.Galeria:
                {
                    if (galeria == null) break;
                    float largo = galeria.Largo;
                    float a = Mathf.Min(desde, hasta) * largo; // el punto de origen no manda: patrulla 'galeria'
                    float b = Mathf.Max(desde, hasta) * largo;
                    // The 0.05 floor keeps PingPong and the division below valid when desde equals
                    // hasta.
                    float vuelta = Mathf.Max(0.05f, b - a);
                    // 'fase' is scaled by the patrol length. The PingPong period is two lengths,
                    // so fase 0..2 covers one round trip. For example, desde 0.2, hasta 0.6 and a
                    // gallery 50 long give a = 10, b = 30, vuelta = 20.
                    float tg = _tiempoDespierto * velocidad + fase * vuelta;
                    float d = a + Mathf.PingPong(tg, vuelta);
                    // Even periods of PingPong are the rising leg, which is the walk from a
                    // towards b.
                    bool yendoHaciaB = Mathf.FloorToInt(tg / vuelta) % 2 == 0;

                    galeria.PuntoEn(d, out Vector2 centro, out Vector2 tangente, out float aperturaLocal);
                    Vector2 normal = new Vector2(-tangente.y, tangente.x);
                    float angPared = Mathf.Atan2(tangente.y, tangente.x) * Mathf.Rad2Deg;

                    Vector2 lugar = centro;
                    bool bocaAbajo = false;
                    if (ladoGaleria != LadoGaleria.Centro)
                    {
                        float apSuelo = Mathf.Max(0f, aperturaLocal * 0.5f - holguraPared * Mathf.Abs(_escalaBase.y));
                        // Of the two normals, the one with a negative y points at the floor,
                        // whatever the slope sign.
                        Vector2 haciaParedSuelo = normal.y > 0 ? -normal : normal; // el suelo, sea cual sea la pendiente
                        Vector2 haciaPared = ladoGaleria == LadoGaleria.Suelo ? haciaParedSuelo : -haciaParedSuelo;
                        lugar = centro + haciaPared * apSuelo;
                        // When the wall lies on the side of the tangent's left normal, the sprite
                        // is turned 180° so its feet face the wall.
                        bocaAbajo = Vector2.Dot(normal, haciaPared) > 0f; // la pared se queda por encima: se da la vuelta
                    }
                    transform.position = new Vector3(lugar.x, lugar.y, _origen.z);

                    float angulo = (inclinaConLaGaleria ? angPared : 0f) + (bocaAbajo ? 180f : 0f);
                    transform.rotation = Quaternion.Euler(0f, 0f, angulo);
                    // Turning 180° already mirrors the drawing, so the flip condition depends on
                    // both the turn and the walking direction.
                    if (_sprite != null) _sprite.flipX = bocaAbajo == yendoHaciaB;
                }
                break;
            case Movimiento.Colgante:
                {
                    // Baja desde el techo hasta 'descenso' y vuelve a subir.
                    float techo = TechoDePantalla();
                    // Goes from 0 at the top to 'descenso' at t = π and back. The top follows the
                    // camera every frame.
                    float bajada = descenso * (0.5f - 0.5f * Mathf.Cos(t));
                    transform.position = new Vector3(_origen.x, techo - bajada, _origen.z);
                    break;
                }
            case Movimiento.Guardiana:
                {
                    // Cuelga de su hilo como la Colgante, pero se pone a la altura del rayo que cruza
                    // su hilo para taparlo con el caparazón, dentro del recorrido de su hilo, y va despacio.
                    float techo = TechoDePantalla();
                    float ry = centroBloqueo.y * EscalaMundo;
                    float y = _origen.y;
                    // The target height puts the blocking centre, not the pivot, on the ray.
                    if (AlturaDelRayoEnMiHilo(out float alturaRayo)) y = alturaRayo - ry;
                    float minimo = Mathf.Min(_origen.y, techo - descenso);
                    // The upper limit keeps 40% of the shell's half-height below the top of the
                    // screen.
                    float maximo = techo - MedioBloqueoMundo.y * 0.6f - ry;
                    y = Mathf.Clamp(y, minimo, maximo);
                    // It moves at velocidadRebote, floored at 0.05, so it slides onto the ray
                    // instead of snapping.
                    float ys = Mathf.MoveTowards(transform.position.y, y, Mathf.Max(0.05f, velocidadRebote) * Time.deltaTime);
                    transform.position = new Vector3(_origen.x, ys, _origen.z);
                    break;
                }
            default: break;
        }

        if (_sprite != null && movimiento != Movimiento.Quieto
            && movimiento != Movimiento.Colgante && movimiento != Movimiento.Pendulo && movimiento != Movimiento.Galeria
            && movimiento != Movimiento.Guardiana)
        {
            // Hacia donde va en cada momento: en línea recta, la de su rumbo (que en
            // las persecuciones gira suave hacia Lumi); en lo demás, la de cada movimiento.
            float dxDibujo;
            // Straight-line movers face along their heading. The others face by the sign of their
            // x velocity.
            if (movimiento == Movimiento.Rebote || movimiento == Movimiento.Recto || movimiento == Movimiento.Persecucion) dxDibujo = _rumbo.x;
            else if (movimiento == Movimiento.Ronda) dxDibujo = -Mathf.Sin(t); // tangente al círculo
            else dxDibujo = Mathf.Cos(t) * recorrido.x;
            if (Mathf.Abs(dxDibujo) > 0.01f) _sprite.flipX = dxDibujo < 0f;
        }

        // Aleteo/pulso: los que cuelgan (Colgante, Pendulo, Guardiana) lo llevan lento;
        // los voladores, rápido; los terrestres, un balanceo al andar.
        bool cuelga = movimiento == Movimiento.Colgante || movimiento == Movimiento.Pendulo || movimiento == Movimiento.Guardiana;
        float velAleteo = cuelga ? 2.5f : (volador ? 14f : 4f);
        // Only Y pulses. With aleteo 0.11 the height ranges from 0.89 to 1.11 of the base, and the
        // ceiling flip is kept because the base already holds its sign.
        float p = 1f + aleteo * Mathf.Sin(Time.time * velAleteo + fase);
        transform.localScale = new Vector3(_escalaBase.x, _escalaBase.y * p, _escalaBase.z);

        // Hilo (araña): del punto de anclaje en el techo hasta el bicho.
        if (movimiento == Movimiento.Colgante || movimiento == Movimiento.Guardiana)
            ActualizarHilo(new Vector2(_origen.x, TechoDePantalla()));
        else if (movimiento == Movimiento.Pendulo)
            ActualizarHilo(_origen); // desde la anilla hasta la cabeza, a cada balanceo

        ComprobarRoce();
    }

    // ---- La embestida ----

    /// <summary>Lleva las fases del toro. Devuelve true mientras la embestida manda sobre el movimiento normal.</summary>
    bool Embestir()
    {
        var puerta = puertaQueEmbiste;
        bool hayPuerta = puerta != null && !puerta.Roto;
        _relojToro += Time.deltaTime;
        switch (_toro)
        {
            case FaseToro.Patrulla:
                {
                    if (!hayPuerta || _lumi == null) return false;
                    // _relojToro keeps counting during patrol from the start, and it is reset on
                    // return. The first charge and every later one wait for this pause.
                    if (_relojToro < pausaEntreEmbestidas) return false;
                    if (_lumiComp != null && _lumiComp.EnCasa) return false;
                    Vector2 pos = transform.position;
                    Vector2 lumi = _lumi.position;
                    // Solo cuando ANDA hacia Lumi y ella está a su altura, delante de la puerta.
                    float avance = Mathf.Cos(_tiempoDespierto * velocidad + fase) * recorrido.x;
                    // The sign of cos matches the velocity of the Vaiven formula, so it only
                    // charges while walking towards Lumi. The test reads the Vaiven cycle whatever
                    // the movement is.
                    float haciaLumi = Mathf.Sign(lumi.x - pos.x);
                    if (Mathf.Abs(avance) < 0.01f || Mathf.Sign(avance) != haciaLumi) return false;
                    if (Mathf.Abs(lumi.y - pos.y) > alturaEmbestida) return false;
                    var obs = puerta.GetComponent<Obstaculo>();
                    float aPuerta = obs != null ? obs.DistanciaSuperficie(lumi) : Vector2.Distance(lumi, puerta.transform.position);
                    if (aPuerta > cercaDeLaPuerta) return false;
                    _toro = FaseToro.Escarbando;
                    _relojToro = 0f;
                    _dirToro = haciaLumi;
                    _salidaToro = transform.position;
                    if (_sprite != null) _sprite.flipX = _dirToro < 0f;
                    GestorAudio.GolpeSordo();
                    return true;
                }
            case FaseToro.Escarbando:
                {
                    // Retrocede un poco y tiembla: el aviso.
                    float k = Mathf.Clamp01(_relojToro / Mathf.Max(0.05f, escarbar));
                    transform.position = _salidaToro + new Vector3(-_dirToro * 0.25f * k + Mathf.Sin(_relojToro * 45f) * 0.05f, 0f, 0f);
                    if (_relojToro >= escarbar)
                    {
                        _toro = FaseToro.Cargando;
                        _relojToro = 0f;
                        GestorAudio.Chispa();
                    }
                    ComprobarRoce();
                    return true;
                }
            case FaseToro.Cargando:
                {
                    transform.position += new Vector3(_dirToro * velocidadEmbestida * Time.deltaTime, 0f, 0f);
                    ComprobarRoce();
                    if (hayPuerta)
                    {
                        // La testuz: el extremo de la cápsula que va por delante.
                        EjeCapsula(out Vector2 ea, out Vector2 eb, out float er);
                        Vector2 extremo = _dirToro > 0f ? (ea.x > eb.x ? ea : eb) : (ea.x < eb.x ? ea : eb);
                        // The front end of the capsule core plus its radius is the actual leading
                        // edge of the body.
                        Vector2 testuz = extremo + new Vector2(_dirToro * er, 0f);
                        var obs = puerta.GetComponent<Obstaculo>();
                        Vector2 centro = puerta.transform.position;
                        Vector2 medio = obs != null ? obs.tamano * 0.5f : new Vector2(0.5f, 0.5f);
                        // Impact x is the near face of the door plus the depth fraction of its
                        // width. With the door centre at x 10, half-width 1, direction +1 and
                        // depth 0.5: 9 + 2·1·0.5 = 10, the middle of the wall.
                        float choque = centro.x - _dirToro * medio.x + _dirToro * (2f * medio.x) * profundidadImpacto;
                        if (Mathf.Abs(testuz.y - centro.y) <= medio.y + er && (testuz.x - choque) * _dirToro >= 0f)
                        {
                            // Snaps back so the leading edge sits exactly at the impact x, even if
                            // a large frame step overshot it.
                            transform.position += new Vector3(choque - testuz.x, 0f, 0f);
                            puerta.RecibirGolpe(testuz);
                            GestorVibracion.Vibracion(0.6f, 0.6f, 0.25f);
                            _toro = FaseToro.Aturdido;
                            _relojToro = 0f;
                            return true;
                        }
                    }
                    // Si no encuentra la puerta, se cansa.
                    if (Mathf.Abs(transform.position.x - _salidaToro.x) > 14f || _relojToro > 3f)
                    {
                        _toro = FaseToro.Aturdido;
                        _relojToro = 0f;
                    }
                    return true;
                }
            case FaseToro.Aturdido:
                {
                    transform.position += new Vector3(Mathf.Sin(_relojToro * 30f) * 0.01f, 0f, 0f);
                    ComprobarRoce();
                    if (_relojToro >= aturdido)
                    {
                        _toro = FaseToro.Volviendo;
                        _relojToro = 0f;
                    }
                    return true;
                }
            case FaseToro.Volviendo:
                {
                    Vector3 falta = _salidaToro - transform.position;
                    float paso = Mathf.Max(1.5f, velocidadEmbestida * 0.3f) * Time.deltaTime;
                    if (falta.magnitude <= paso)
                    {
                        transform.position = _salidaToro;
                        _toro = FaseToro.Patrulla;
                        // Resetting the clock starts the pause between charges.
                        _relojToro = 0f;
                        return false;
                    }
                    transform.position += falta.normalized * paso;
                    if (_sprite != null && Mathf.Abs(falta.x) > 0.01f) _sprite.flipX = falta.x < 0f;
                    ComprobarRoce();
                    return true;
                }
            default:
                return false;
        }
    }

    /// <summary>Altura a la que un tramo de rayo cruza la vertical de su hilo; si hay varios, el más cercano a ella.</summary>
    bool AlturaDelRayoEnMiHilo(out float y)
    {
        y = 0f;
        bool hay = false;
        float mejor = float.MaxValue;
        float x = _origen.x;
        float margen = MedioBloqueoMundo.x * 2f + 0.4f;
        var rayos = RayoDeCristal.Instancias;
        for (int i = 0; i < rayos.Count; i++)
        {
            var rayo = rayos[i];
            if (rayo == null) continue;
            var tramos = rayo.Tramos;
            for (int j = 0; j < tramos.Count; j++)
            {
                Vector2 inicio = tramos[j].Item1;
                Vector2 d = tramos[j].Item2 - inicio;
                float largo = d.magnitude;
                if (largo < 0.01f) continue;
                Vector2 dir = d / largo;
                // A near-vertical segment never crosses the vertical thread at one height, and the
                // division would blow up.
                if (Mathf.Abs(dir.x) < 0.02f) continue; // vertical: no cruza el hilo
                // s is the distance along the segment to the thread's x. Allowing up to largo +
                // margen counts a ray that ends just short of the thread, so the shell does not
                // drop off when the ray is slightly short.
                float s = (x - inicio.x) / dir.x;
                if (s < 0f || s > largo + margen) continue;
                float altura = inicio.y + dir.y * s;
                float cerca = Mathf.Abs(altura - transform.position.y);
                // Keeping the crossing nearest to its current height stops it jumping between two
                // rays at once.
                if (cerca < mejor)
                {
                    mejor = cerca;
                    y = altura;
                    hay = true;
                }
            }
        }
        return hay;
    }

    // ---- Dormilón ----

    /// <summary>Las zetas que suben encima del bicho dormido.</summary>
    void AnimarZzz()
    {
        if (_zzz == null)
        {
            _zzz = new GameObject("Zzz").transform;
            _zzz.SetParent(transform, false);
            // Created on first use and destroyed on waking.
            _zzz.localPosition = new Vector3(0.14f, radioContacto + 0.04f, 0f);
            int orden = (_sprite != null ? _sprite.sortingOrder : 7) + 2;
            _zetas = new TMPro.TextMeshPro[3];
            for (int i = 0; i < 3; i++)
            {
                var z = new GameObject("z" + i, typeof(TMPro.TextMeshPro));
                z.transform.SetParent(_zzz, false);
                var tmp = z.GetComponent<TMPro.TextMeshPro>();
                TipografiaLumi.Aplicar(tmp);
                tmp.text = "z";
                tmp.fontSize = 2.4f;
                tmp.alignment = TMPro.TextAlignmentOptions.Center;
                tmp.rectTransform.sizeDelta = new Vector2(0.6f, 0.6f);
                tmp.sortingOrder = orden;
                tmp.outlineColor = Color.black;
                tmp.outlineWidth = 0.22f;
                _zetas[i] = tmp;
            }
        }
        for (int i = 0; i < _zetas.Length; i++)
        {
            if (_zetas[i] == null) continue;
            // Each z loops every 1/0.45 ≈ 2.2 s, offset by a third of a loop from the previous
            // one. It rises 0.62, grows from 0.55 to 1.1, and fades in and out with sin.
            float k = Mathf.Repeat(Time.time * 0.45f + i * 0.33f + fase * 0.1f, 1f);
            _zetas[i].transform.localPosition = new Vector3(0.1f * Mathf.Sin(k * 9f + i), k * 0.62f, 0f);
            _zetas[i].transform.localScale = Vector3.one * (0.55f + 0.55f * k);
            _zetas[i].color = new Color(0.85f, 0.9f, 1f, Mathf.Sin(k * Mathf.PI) * 0.85f);
        }
    }

    /// <summary>Dormido: respira apagado y despierta con Lumi cerca o con la luz de la linterna, según lo marcado.</summary>
    void DormirHastaQueLeDeLaLuz()
    {
        AnimarZzz();
        if (_sprite != null)
        {
            var c = _sprite.color;
            // Dimmed to between 0.49 and 0.61 alpha while asleep. Despertar restores full alpha.
            c.a = 0.55f + 0.06f * Mathf.Sin(Time.time * 1.3f + fase);
            _sprite.color = c;
        }
        // Lumi being near is checked first and wakes it even without any light.
        if (despiertaConLumiCerca && _lumi != null && Vector2.Distance(_lumi.position, transform.position) <= distanciaDespertar)
        {
            Despertar();
            return;
        }
        if (!duermeHastaQueLeDaLaLuz) return;
        var haz = HazDeLuz.Instancia;
        if (haz == null || !haz.Encendido) return;
        float dist = Vector2.Distance(haz.PuntoFoco, transform.position);
        // The focus must reach the body, and the strength is measured from the centre. With radius
        // 2 and the centre 1.5 away, 1 − 0.75 = 0.25, which beats 0.12 and wakes it.
        if (DistanciaAlCuerpo(haz.PuntoFoco) > haz.RadioActual) return;
        if (1f - Mathf.Clamp01(dist / Mathf.Max(0.01f, haz.RadioActual)) < luzQueLoDespierta) return;
        Despertar();
    }

    void Despertar()
    {
        // Only wakes once; later calls do nothing.
        if (!_dormido) return;
        _dormido = false;
        // At _tiempoDespierto = 0 the cycle time t equals 'fase'. That is why the origin just
        // below is rebased with OffsetCiclo(fase): the first awake frame lands where it slept. A
        // Pendulo that was born asleep instead takes its current position as the anchor, because
        // its offset starts at zero.
        _tiempoDespierto = 0f;
        if (_zzz != null) { Destroy(_zzz.gameObject); _zzz = null; }
        // El ciclo arranca desde donde está, sin saltos.
        _origen = movimiento == Movimiento.Pendulo && _dormiaAlNacer ? transform.position : transform.position - OffsetCiclo(fase);
        // Colgante is positioned from the camera top rather than from _origen, so it needs its own
        // time rebase instead of the offset above.
        if (movimiento == Movimiento.Colgante)
        {
            float bajado = TechoDePantalla() - transform.position.y;
            // If it slept below its usual depth, the travel is stretched to that depth so k never
            // exceeds 1.
            if (bajado > descenso) descenso = bajado;
            float k = Mathf.Clamp01(bajado / Mathf.Max(0.01f, descenso));
            float angulo = Mathf.Acos(1f - 2f * k);
            // Inverts bajada = descenso·(0.5 − 0.5·cos t), which gives t = acos(1 − 2k). Acos
            // returns 0..π, so the cycle resumes on its downward half. With descenso 4 and bajado
            // 2, k = 0.5 and t = π/2. The elapsed time can come out negative, and that is intended
            // so t matches exactly.
            if (Mathf.Abs(velocidad) > 0.0001f) _tiempoDespierto = (angulo - fase) / velocidad;
        }
        if (_sprite != null)
        {
            var c = _sprite.color;
            c.a = 1f;
            _sprite.color = c;
        }
        if (gritaAlDespertar) GestorAudio.GritoHormiga();
        else GestorAudio.Socorro();
        GestorVibracion.Crujido();
    }

    /// <summary>Desplazamiento respecto al origen del movimiento en el instante 't' del ciclo.</summary>
    Vector3 OffsetCiclo(float t)
    {
        // Must match the formulas in Update. Movements not listed have no cycle offset.
        switch (movimiento)
        {
            case Movimiento.Vaiven:
                return recorrido * (Mathf.Sin(t) * 0.5f);
            case Movimiento.Ronda:
                return new Vector3(Mathf.Cos(t), Mathf.Sin(t), 0f) * radioRonda;
            case Movimiento.Zigzag:
                return new Vector3(recorrido.x * (Mathf.Sin(t) * 0.5f), amplitud * 0.5f * Mathf.Sin(t * nerviosismo), 0f);
            case Movimiento.Ocho:
                return new Vector3(recorrido.x * 0.5f * Mathf.Sin(t), amplitud * 0.5f * Mathf.Sin(t * 2f), 0f);
            case Movimiento.Pendulo:
                {
                    float ang = aperturaPendulo * Mathf.Deg2Rad * Mathf.Sin(t);
                    return new Vector3(Mathf.Sin(ang), -Mathf.Cos(ang), 0f) * largoCuerda;
                }
            default:
                return Vector3.zero;
        }
    }

    /// <summary>El borde de arriba de la cámara; sin cámara, la altura del origen.</summary>
    float TechoDePantalla()
    {
        var cam = Camera.main;
        // Assumes an orthographic camera. Without one, the origin height stands in for the top.
        if (cam == null) return _origen.y;
        return cam.transform.position.y + cam.orthographicSize;
    }

    // ---- El hilo ----

    void ActualizarHilo(Vector2 anclaje)
    {
        if (_hilo == null) CrearHilo();
        if (_hilo == null) return;
        Vector2 pos = transform.position;
        Vector2 hacia = anclaje - pos;
        float largo = Mathf.Max(0.01f, hacia.magnitude);
        var spr = _hiloSr.sprite;
        // The thread sprite is 1 unit square, so dividing by its size gives exact world thickness
        // and length.
        _hilo.localScale = new Vector3(grosorHilo / spr.bounds.size.x, largo / spr.bounds.size.y, 1f);
        // Placed at the midpoint, slightly behind the bicho in depth.
        _hilo.position = new Vector3(pos.x + hacia.x * 0.5f, pos.y + hacia.y * 0.5f, transform.position.z + 0.01f);
        // The sprite's length runs along its local Y, hence the −90° from the direction angle.
        _hilo.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(hacia.y, hacia.x) * Mathf.Rad2Deg - 90f);
        _hiloSr.color = colorHilo;
    }

    void CrearHilo()
    {
        if (_spriteHilo == null)
        {
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            var pix = new Color[4];
            for (int i = 0; i < 4; i++) pix[i] = Color.white;
            tex.SetPixels(pix);
            tex.Apply();
            // The shared texture and sprite are kept out of scene saves and scene unloads.
            tex.hideFlags = HideFlags.HideAndDontSave;
            _spriteHilo = Sprite.Create(tex, new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f), 2f);
            _spriteHilo.hideFlags = HideFlags.HideAndDontSave;
        }
        var g = new GameObject(name + "_Hilo");
        // Hangs from the parent, like the bar, so it is not scaled by the bicho.
        g.transform.SetParent(transform.parent, false);
        _hiloSr = g.AddComponent<SpriteRenderer>();
        _hiloSr.sprite = _spriteHilo;
        var propio = GetComponent<SpriteRenderer>();
        // One sorting step behind the bicho.
        _hiloSr.sortingOrder = (propio != null ? propio.sortingOrder : 7) - 1;
        _hilo = g.transform;
    }

    // ---- El roce con Lumi ----

    void ComprobarRoce()
    {
        if (_disparado || _lumi == null || _dormido) return;
        if (_lumiComp != null && _lumiComp.EnCasa) return;
        // Only Lumi's centre is tested. She is hit once it enters the capsule.
        if (DistanciaAlCuerpo(_lumi.position) > 0f) return;
        AsustarALumi();
    }

    /// <summary>Asusta a Lumi y reinicia el nivel. Devuelve false si no estaba en condiciones de hacerlo.</summary>
    public bool AsustarALumi()
    {
        if (_disparado || _lumi == null || _dormido || _ardiendo) return false;
        if (_lumiComp != null && _lumiComp.EnCasa) return false;
        // Fires once. Every later call returns false until the level restarts.
        _disparado = true;
        GestorAudio.Socorro();
        GestorVibracion.Pinchazo();
        var transicion = FindFirstObjectByType<TransicionNivel>();
        if (transicion != null) transicion.ReiniciarNivel();
        return true;
    }

    // ---- Ayudas del editor ----

    void DibujarCapsula()
    {
        EjeCapsula(out Vector2 a, out Vector2 b, out float r);
        Vector2 eje = (b - a).sqrMagnitude > 1e-6f ? (b - a).normalized : Vector2.right;
        Vector2 lado = new Vector2(-eje.y, eje.x) * r;
        Gizmos.DrawLine(a + lado, b + lado);
        Gizmos.DrawLine(a - lado, b - lado);
        float inicio = Mathf.Atan2(lado.y, lado.x);
        for (int i = 0; i < 16; i++)
        {
            float a0 = inicio + Mathf.PI * i / 16f;
            float a1 = inicio + Mathf.PI * (i + 1) / 16f;
            Vector2 p0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * r;
            Vector2 p1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * r;
            Gizmos.DrawLine(b - p0, b - p1);
            Gizmos.DrawLine(a + p0, a + p1);
        }
    }

    void DibujarOvalo(Vector2 centro, Vector2 medio)
    {
        Vector3 anterior = Vector3.zero;
        for (int i = 0; i <= 28; i++)
        {
            float ang = i / 28f * Mathf.PI * 2f;
            var p = new Vector3(centro.x + Mathf.Cos(ang) * medio.x, centro.y + Mathf.Sin(ang) * medio.y, 0f);
            if (i > 0) Gizmos.DrawLine(anterior, p);
            anterior = p;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = duermeHastaQueLeDaLaLuz ? new Color(0.55f, 0.75f, 1f, 0.7f) : new Color(1f, 0.45f, 0.5f, 0.7f);
        if (TieneCapsula) DibujarCapsula();
        else Gizmos.DrawWireSphere(transform.position, RadioContactoMundo);

        var pos = transform.position;
        // Gizmos are drawn from the current position, so in play mode they follow the bicho
        // instead of showing its origin.
        if (movimiento == Movimiento.Vaiven)
        {
            Vector3 ini = pos - (Vector3)(recorrido * 0.5f);
            Gizmos.DrawLine(ini, ini + (Vector3)recorrido);
            return;
        }
        if (movimiento == Movimiento.Ronda)
        {
            Gizmos.DrawWireSphere(pos, radioRonda);
            return;
        }
        if (movimiento == Movimiento.Zigzag || movimiento == Movimiento.Ocho)
        {
            Vector3 izq = pos - new Vector3(recorrido.x * 0.5f, 0f, 0f);
            Vector3 der = pos + new Vector3(recorrido.x * 0.5f, 0f, 0f);
            Gizmos.DrawLine(izq, der);
            Gizmos.DrawLine(izq + Vector3.up * amplitud * 0.5f, der + Vector3.up * amplitud * 0.5f);
            Gizmos.DrawLine(izq - Vector3.up * amplitud * 0.5f, der - Vector3.up * amplitud * 0.5f);
            return;
        }
        if (movimiento == Movimiento.Galeria && galeria != null)
        {
            float largo = galeria.Largo;
            float a = Mathf.Min(desde, hasta) * largo;
            float b = Mathf.Max(desde, hasta) * largo;
            Vector3 anterior = Vector3.zero;
            for (int i = 0; i <= 16; i++)
            {
                galeria.PuntoEn(Mathf.Lerp(a, b, i / 16f), out Vector2 punto, out Vector2 _, out float _);
                if (i > 0) Gizmos.DrawLine(anterior, punto);
                anterior = punto;
            }
            return;
        }
        if (movimiento == Movimiento.Rebote)
        {
            Vector2 dir = rumbo.sqrMagnitude < 0.0001f ? Vector2.right : rumbo.normalized;
            Gizmos.DrawLine(pos, pos + (Vector3)(dir * 2.5f));
            return;
        }
        if (movimiento == Movimiento.Pendulo)
        {
            // For Pendulo the gizmo treats the current position as the anchor.
            Gizmos.DrawLine(pos, pos + Vector3.down * 0.3f);
            Vector3 anterior = Vector3.zero;
            for (int i = 0; i <= 12; i++)
            {
                float ang = Mathf.Lerp(-aperturaPendulo, aperturaPendulo, i / 12f) * Mathf.Deg2Rad;
                Vector3 p = pos + new Vector3(Mathf.Sin(ang), -Mathf.Cos(ang), 0f) * largoCuerda;
                if (i > 0) Gizmos.DrawLine(anterior, p);
                anterior = p;
            }
            Gizmos.DrawWireSphere(pos + Vector3.down * largoCuerda, RadioContactoMundo);
            return;
        }
        if (movimiento == Movimiento.Colgante)
        {
            var cam = Camera.main;
            float techo = cam != null ? cam.transform.position.y + cam.orthographicSize : pos.y + 5f;
            Gizmos.DrawLine(new Vector3(pos.x, techo, 0f), new Vector3(pos.x, techo - descenso, 0f));
            Gizmos.DrawWireSphere(new Vector3(pos.x, techo - descenso, 0f), RadioContactoMundo);
            return;
        }
        if (movimiento == Movimiento.Guardiana)
        {
            var cam = Camera.main;
            float techo = cam != null ? cam.transform.position.y + cam.orthographicSize : pos.y + 5f;
            Gizmos.DrawLine(new Vector3(pos.x, techo, 0f), new Vector3(pos.x, techo - descenso, 0f));
            Gizmos.color = new Color(1f, 0.85f, 0.3f, 0.9f);
            if (BloqueaConCaja)
            {
                DibujarOvalo(CentroBloqueoMundo, MedioBloqueoMundo);
                return;
            }
            Gizmos.DrawWireSphere(pos, RadioBloqueoMundo);
        }
    }
}
