using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Implementación de Input.
///
/// Una instancia única (<see cref="Instancia"/>); los duplicados se destruyen.
///
/// Orden de prioridad en cada frame:
///   0. Bloqueada (pausa) → sólo se leen los botones de los Joy-Con.
///   1. GUION/PILOTO (PilotoGuion) → apuntado y brisa grabados.
///   2. DOS JOY-CONS de PC (JoyConPC): izquierda = linterna (inclinación),
///      derecha = viento (inclinación + brisa = velocidad del giro).
///   3. GAMEPAD: palancas como cursores.
///   4. RATÓN + TECLADO (fallback para probar en el PC de desarrollo).
/// </summary>
public class EntradaJoyCon : MonoBehaviour
{
    /// <summary>
    /// This is null until Awake runs, and null again once that instance is destroyed.
    /// </summary>
    public static EntradaJoyCon Instancia { get; private set; }

    public Vector2 ApuntadoNormalizado { get; private set; }
    public bool HazActivo { get; private set; }
    public float Concentracion { get; private set; }
    public bool SustainActivo { get; private set; }
    public float Brisa { get; private set; }
    public bool Agarre { get; private set; }
    public Vector2 ApuntadoViento { get; private set; }

    /// <summary>Deflexión normalizada (-1..1) de la palanca del apuntado de
    /// la linterna (izquierda) / del viento (derecha), para el arnés de
    /// pruebas que valida la curva no lineal sobre el mando real.</summary>
    public Vector2 DeflexionApuntado { get; private set; }
    public Vector2 DeflexionViento { get; private set; }

    /// <summary>
    /// The argument is DireccionViento at the moment of the puff.
    /// </summary>
    public event System.Action<float> AlPuff;

    /// <summary>Pulsaciones puntuales de botones de los Joy-Con de PC:
    /// B del mando derecho = <see cref="BotonBJoyCon"/>; la cruceta del
    /// izquierdo = destello y proyectiles.</summary>
    public bool BotonBJoyCon { get; private set; }
    public bool BotonDestello { get; private set; }
    public bool BotonProyectilIzq { get; private set; }
    public bool BotonProyectilDer { get; private set; }

    /// <summary>
    /// Bloqueo de todos los mandos por código (pausa): mientras esté activo
    /// el haz se apaga, no hay viento y sólo se siguen leyendo los botones
    /// de los Joy-Con.
    /// </summary>
    public static bool Bloqueada { get; set; }

    void Awake()
    {
        // A later copy destroys its whole GameObject, not only this component.
        if (Instancia != null && Instancia != this) { Destroy(gameObject); return; }
        Instancia = this;
    }


    void OnDestroy()
    {
        // Only the live instance clears the slot, so a destroyed duplicate leaves it intact.
        if (Instancia == this) Instancia = null;
    }

    void LanzarPuff()
    {
        // The cooldown runs in game time. With 0.35 s, a second puff 0.2 s later is dropped, and
        // the -99 start lets the first puff through.
        if (Time.time - _ultimoPuff < enfriamientoPuff) return;
        _ultimoPuff = Time.time;
        AlPuff?.Invoke(DireccionViento);
    }

    void ActualizarConcentracion(float objetivo)
    {
        // This is frame-rate independent easing. At 10 and 60 fps each frame closes about 15% of
        // the gap, and the target is clamped to 0..1.
        Concentracion = Mathf.Lerp(Concentracion, Mathf.Clamp01(objetivo), 1f - Mathf.Exp(-suavizadoConcentracion * Time.deltaTime));
    }

    public void EstablecerApuntadoInicial(Vector2 posicionMundo)
    {
        ApuntadoNormalizado = MundoANormalizado(posicionMundo);
    }

    public void EstablecerApuntadoVientoInicial(Vector2 posicionMundo)
    {
        ApuntadoViento = MundoANormalizado(posicionMundo);
    }

    [Header("Luz — Linterna (mano izquierda)")]
    [Tooltip("PALANCA · Velocidad del círculo de luz: medias pantallas por segundo a deflexión total. Más bajo = más tacto.")]
    public float velocidadApuntado = 1.2f;
    [Range(1f, 3f), Tooltip("PALANCA · Curva de respuesta: 1 = lineal (validado en pruebas); mayor = más precisión con deflexiones pequeñas.")]
    public float curvaRespuesta = 1f;
    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Grados de inclinación del mando que recorren todo el rango de la pantalla. Menos grados = más sensible.")]
    public float rangoInclinacionHaz = 18f;
    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Zona muerta en grados para evitar jitter de la IMU.")]
    public float zonaMuertaGiro = 0.5f;
    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Suavizado del apuntado (el modo cursor de la palanca no lo usa).")]
    public float suavizadoPalanca = 0.5f;
    [Tooltip("Velocidad de transición entre luz amplia y concentrada (mayor = más inmediato).")]
    public float suavizadoConcentracion = 10f;

    [Header("Viento (mano derecha)")]
    [Tooltip("PALANCA · Velocidad del cursor de viento: medias pantallas por segundo a deflexión total. Más bajo = más pausado que la linterna.")]
    public float velocidadApuntadoViento = 0.7f;
    [Tooltip("PALANCA · Magnitud de deflexión que activa el sustain (viento mantenido).")]
    public float umbralSustainPalanca = 0.55f;
    [Tooltip("PALANCA · Velocidad de crecimiento de la deflexión (unidades/s) que dispara un puff (flick).")]
    public float umbralFlick = 5f;
    [Tooltip("Tiempo mínimo entre puffs, en segundos.")]
    public float enfriamientoPuff = 0.35f;
    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Magnitud de aceleración que dispara un puff.")]
    public float umbralPuff = 1.8f;
    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Inclinación en grados que activa el sustain.")]
    public float umbralSustain = 18f;
    [Tooltip("GIROSCOPIO · Velocidad de giro del mando de viento (°/s) donde EMPIEZA la brisa al moverlo suave.")]
    public float umbralBrisaGiro = 15f;
    [Tooltip("GIROSCOPIO · Velocidad de giro (°/s) donde la brisa llega a su máximo.")]
    public float brisaMaxGiro = 90f;
    [Tooltip("GIROSCOPIO · Velocidad de giro (°/s) del MANOTAZO: ráfaga fuerte (sustain) mientras se supere — cesa al parar la mano — y puff al arrancar el gesto.")]
    public float umbralRafagaGiro = 240f;
    [Tooltip("CONSOLA · Umbral del manotazo por giro (°/s) SOLO en la consola. Más bajo que el de PC porque allí el manotazo natural gira menos la muñeca. Más bajo = ráfaga más fácil.")]
    public float umbralRafagaGiroConsola = 120f;
    [Tooltip("CONSOLA · Sacudida del acelerómetro (en G, descontada la gravedad) que TAMBIÉN dispara la ráfaga: el golpe seco lineal casi no mueve el giroscopio pero sí el acelerómetro. Más bajo = ráfaga más fácil.")]
    public float umbralRafagaAcel = 1.2f;

    [Header("Común (ambas palancas)")]
    [Range(0f, 0.5f), Tooltip("Zona muerta radial de las dos palancas.")]
    public float zonaMuertaPalanca = 0.18f;

    /// <summary>
    /// Every write goes through Mathf.Sign, so this is always -1 or +1.
    /// </summary>
    public float DireccionViento { get; private set; } = 1f;

    /// <summary>
    /// Sentido del remolino mientras la brisa gira: +1 antihorario,
    /// -1 horario (botón de brisa del lado derecho).
    /// </summary>
    public float SentidoRemolino { get; private set; } = 1f;

    float _ultimoPuff = -99f;
    float _magnitudVientoPrevia;

    /// <summary>
    /// L, the left shoulder or F toggle this, and each toggle is announced through
    /// AlCambiarSeguimiento.
    /// </summary>
    public bool SigueLinterna { get; private set; } = true;

    JoyConPC.Boton _botonesPreviosIzq;
    JoyConPC.Boton _botonesPreviosDer;

    void AlternarSeguimiento()
    {
        SigueLinterna = !SigueLinterna;
        AlCambiarSeguimiento?.Invoke(SigueLinterna);
    }

    /// <summary>Avisa del nuevo valor de <see cref="SigueLinterna"/>.</summary>
    public event System.Action<bool> AlCambiarSeguimiento;

    private Vector2 _apuntadoPrevioPC;
    private Vector2 _vientoPrevioPC;
    private bool _rafagaPrevia;

    void Update()
    {
        // These are one-frame button flags. They are cleared every frame and set only by a fresh
        // press in whichever source reads this frame.
        BotonBJoyCon = false;
        BotonDestello = false;
        BotonProyectilIzq = false;
        BotonProyectilDer = false;

        // Pausa: mandos fuera. El haz se apaga y el viento se detiene.
        if (Bloqueada)
        {
            HazActivo = false;
            SustainActivo = false;
            Brisa = 0f;
            Agarre = false;
            ActualizarConcentracion(0f);
            DeflexionApuntado = Vector2.zero;
            DeflexionViento = Vector2.zero;
            _rafagaPrevia = false;
            // The previous aims follow the frozen cursors, so the first Joy-Con frame after a
            // pause measures no jump in deflection or wind direction.
            _apuntadoPrevioPC = ApuntadoNormalizado;
            _vientoPrevioPC = ApuntadoViento;

            // Los botones de los Joy-Con se siguen leyendo durante la pausa.
            JoyConPC.Actualizar();
            // Reading buttons here keeps the stored button state current, so a press made during
            // the pause does not fire again on resume.
            if (JoyConPC.ParListo)
                LeerBotonesJoyCon(JoyConPC.Izquierdo, JoyConPC.Derecho);
            return;
        }

        // The first source that reports itself wins the frame, and mouse and keyboard run only
        // when no pilot, Joy-Con pair or gamepad is available. Properties a source leaves
        // untouched keep their previous value.
        if (LeerPiloto()) return;
        if (LeerJoyConsPC()) return;
        if (LeerGamepad()) return;
        LeerRatonYTeclado();
    }

    bool LeerPiloto()
    {
        var piloto = PilotoGuion.Instancia;
        // A disabled or inactive pilot yields to live controllers.
        if (piloto == null || !piloto.isActiveAndEnabled) return false;

        piloto.Muestrear(out Vector2 luzMundo, out bool concentrar, out Vector2 vientoMundo, out float brisa);
        var apuntadoPrevio = ApuntadoNormalizado;
        var vientoPrevio = ApuntadoViento;

        ApuntadoNormalizado = MundoANormalizado(luzMundo);
        HazActivo = true;
        ActualizarConcentracion(concentrar ? 1f : 0f);
        ApuntadoViento = MundoANormalizado(vientoMundo);
        Brisa = brisa;
        Agarre = false;
        SustainActivo = false;
        SentidoRemolino = 1f;

        // Facing flips only on movement above 0.0005 per frame, so a still cursor keeps its last
        // direction.
        float dxViento = ApuntadoViento.x - vientoPrevio.x;
        if (Mathf.Abs(dxViento) > 0.0005f)
            DireccionViento = Mathf.Sign(dxViento);

        // This is skipped while time is stopped, to avoid dividing by zero. Deflection is the move
        // relative to the full-speed step: at 1.2 and 60 fps that step is 0.02, so moving 0.01
        // reads as 0.5.
        if (Time.deltaTime > 0f)
        {
            DeflexionApuntado = Vector2.ClampMagnitude((ApuntadoNormalizado - apuntadoPrevio) / (velocidadApuntado * Time.deltaTime), 1f);
            DeflexionViento = Vector2.ClampMagnitude((ApuntadoViento - vientoPrevio) / (velocidadApuntadoViento * Time.deltaTime), 1f);
        }

        return true;
    }

    /// <summary>Posición de mundo → apuntado normalizado (-1..1) según la cámara principal.</summary>
    static Vector2 MundoANormalizado(Vector2 mundo)
    {
        var cam = Camera.main;
        if (cam == null) return Vector2.zero;
        var vp = cam.WorldToViewportPoint(mundo);
        // Viewport 0..1 maps to -1..1, so 0.75 gives 0.5. Off-screen points clamp to the edge, and
        // with no main camera the result is zero.
        return new Vector2(Mathf.Clamp(vp.x * 2f - 1f, -1f, 1f), Mathf.Clamp(vp.y * 2f - 1f, -1f, 1f));
    }

    bool LeerJoyConsPC()
    {
        JoyConPC.Actualizar();
        if (!JoyConPC.ParListo) return false;

        var izq = JoyConPC.Izquierdo;
        var der = JoyConPC.Derecho;

        // L alterna el seguimiento de la linterna.
        if (izq.Pulsado(JoyConPC.Boton.L) && (_botonesPreviosIzq & JoyConPC.Boton.L) == 0)
            AlternarSeguimiento();

        // This must run after the L test because it overwrites the previous button state that the
        // L edge test compares against.
        LeerBotonesJoyCon(izq, der);

        // Apuntado de la linterna: ángulos del mando izquierdo con su zona muerta.
        float yawL = izq.Guinada;
        float pitchL = izq.Cabeceo;
        // The per-axis dead zone zeroes small angles without rescaling. With an 18-degree range, 9
        // degrees of yaw aims halfway to the edge, and pitch is negated for screen Y.
        if (Mathf.Abs(yawL) < zonaMuertaGiro) yawL = 0f;
        if (Mathf.Abs(pitchL) < zonaMuertaGiro) pitchL = 0f;
        ApuntadoNormalizado = new Vector2(
            Mathf.Clamp(yawL / rangoInclinacionHaz, -1f, 1f),
            Mathf.Clamp(-pitchL / rangoInclinacionHaz, -1f, 1f));
        HazActivo = true;
        ActualizarConcentracion(izq.Pulsado(JoyConPC.Boton.ZL) ? 1f : 0f);

        // Viento: igual pero en su propia mano derecha.
        float yawR = der.Guinada;
        float pitchR = der.Cabeceo;
        if (Mathf.Abs(yawR) < zonaMuertaGiro) yawR = 0f;
        if (Mathf.Abs(pitchR) < zonaMuertaGiro) pitchR = 0f;
        var objetivoViento = new Vector2(
            Mathf.Clamp(yawR / rangoInclinacionHaz, -1f, 1f),
            Mathf.Clamp(-pitchR / rangoInclinacionHaz, -1f, 1f));
        // Only the wind cursor is smoothed; the light follows the controller angles directly.
        ApuntadoViento = SuavizarApuntado(ApuntadoViento, objetivoViento);

        // BRISA = velocidad de giro del mando derecho; ZR o R la fuerzan al máximo.
        float velocidadGiro = der.Giro.magnitude; // °/s
        // Spin speed maps linearly to breeze: 15 °/s gives 0, 90 gives 1 and 52.5 gives 0.5, with
        // values outside that range clamped.
        float brisaGiro = Mathf.InverseLerp(umbralBrisaGiro, brisaMaxGiro, velocidadGiro);
        bool brisaR = der.Pulsado(JoyConPC.Boton.R);
        Brisa = Mathf.Max(der.Pulsado(JoyConPC.Boton.ZR) || brisaR ? 1f : 0f, brisaGiro);
        // ZR both grabs and forces full breeze. R forces full breeze and reverses the swirl.
        Agarre = der.Pulsado(JoyConPC.Boton.ZR);

        // R = sentido horario del remolino.
        SentidoRemolino = brisaR ? -1f : 1f;

        // Dirección objetivo del viento viene del apuntado del mando.
        float dxViento = ApuntadoViento.x - _vientoPrevioPC.x;
        // The threshold scales with frame time, meaning 0.1 normalized units per second, so slow
        // drift does not flip the direction.
        if (Time.deltaTime > 0f && Mathf.Abs(dxViento) > 0.1f * Time.deltaTime)
            DireccionViento = Mathf.Sign(dxViento);

        // RAFAGA = mantener el giro por encima del umbral (sustain mientras dure).
        // MANOTAZO = puff al cruzar el umbral hacia arriba.
        bool rafagaAhora = !der.Pulsado(JoyConPC.Boton.ZR) && velocidadGiro > umbralRafagaGiro; // agarrar = viento estático
        // The gust lasts while spin stays above the threshold. The puff fires only on the frame it
        // starts, and still obeys the cooldown.
        SustainActivo = rafagaAhora;
        if (rafagaAhora && !_rafagaPrevia) LanzarPuff();
        _rafagaPrevia = rafagaAhora;

        // Deflexión = cuánto ha movido el apuntado este frame, para los gestos
        // de viento del arnés (no son palanca: son derivada de postura).
        if (Time.deltaTime > 0f)
        {
            DeflexionApuntado = Vector2.ClampMagnitude((ApuntadoNormalizado - _apuntadoPrevioPC) / (velocidadApuntado * Time.deltaTime), 1f);
            DeflexionViento = Vector2.ClampMagnitude((ApuntadoViento - _vientoPrevioPC) / (velocidadApuntadoViento * Time.deltaTime), 1f);
        }
        // These are stored after the deflection is computed, so the next frame measures against
        // this one.
        _apuntadoPrevioPC = ApuntadoNormalizado;
        _vientoPrevioPC = ApuntadoViento;

        return true;
    }

    /// <summary>
    /// Botones puntuales de los Joy-Con de PC: Arriba (izquierdo) y X
    /// (derecho) recentran su mando; B (derecho) = <see cref="BotonBJoyCon"/>;
    /// Abajo/Izquierda/Derecha (izquierdo) = destello y proyectiles.
    /// </summary>
    void LeerBotonesJoyCon(JoyConPC.Mando izq, JoyConPC.Mando der)
    {
        // Each test fires once per press by comparing against the state stored at the end of the
        // previous call.
        if (izq.Pulsado(JoyConPC.Boton.Arriba) && (_botonesPreviosIzq & JoyConPC.Boton.Arriba) == 0)
            izq.Recentrar();
        if (der.Pulsado(JoyConPC.Boton.X) && (_botonesPreviosDer & JoyConPC.Boton.X) == 0)
            der.Recentrar();
        BotonBJoyCon = der.Pulsado(JoyConPC.Boton.B) && (_botonesPreviosDer & JoyConPC.Boton.B) == 0;
        if (izq.Pulsado(JoyConPC.Boton.Abajo) && (_botonesPreviosIzq & JoyConPC.Boton.Abajo) == 0)
            BotonDestello = true;
        if (izq.Pulsado(JoyConPC.Boton.Izquierda) && (_botonesPreviosIzq & JoyConPC.Boton.Izquierda) == 0)
            BotonProyectilIzq = true;
        if (izq.Pulsado(JoyConPC.Boton.Derecha) && (_botonesPreviosIzq & JoyConPC.Boton.Derecha) == 0)
            BotonProyectilDer = true;

        // This is stored after every edge test. The pause path also calls this method, so edges
        // stay correct across a pause.
        _botonesPreviosIzq = izq.Botones;
        _botonesPreviosDer = der.Botones;
    }

    bool LeerGamepad()
    {
        var pad = Gamepad.current;
        if (pad == null) return false;

        // Gamepad presses use the Input System's own edge detection, so no previous state is kept
        // here.
        if (pad.leftShoulder.wasPressedThisFrame) AlternarSeguimiento();
        if (pad.dpad.down.wasPressedThisFrame) BotonDestello = true;
        if (pad.dpad.left.wasPressedThisFrame) BotonProyectilIzq = true;
        if (pad.dpad.right.wasPressedThisFrame) BotonProyectilDer = true;

        // Mano izquierda — palanca izquierda: mueve el cursor de la linterna.
        // Curva potencial: magnitud^curvaRespuesta, con la zona muerta aplicada.
        var palancaL = AplicarZonaMuerta(pad.leftStick.ReadValue());
        DeflexionApuntado = palancaL;
        float magL = palancaL.magnitude;
        // This power curve acts on the magnitude and keeps the direction. At 2, half deflection
        // moves at a quarter of full speed, and near-zero input skips the division.
        Vector2 paso = magL > 0.001f
            ? (palancaL / magL) * Mathf.Pow(magL, curvaRespuesta)
            : Vector2.zero;
        var objetivoApuntado = ApuntadoNormalizado
            + paso * velocidadApuntado * SistemaGuardado.Ajustes.sensibilidadLuz * Time.deltaTime;
        ApuntadoNormalizado = new Vector2(
            Mathf.Clamp(objetivoApuntado.x, -1f, 1f),
            Mathf.Clamp(objetivoApuntado.y, -1f, 1f));
        HazActivo = true;
        ActualizarConcentracion(pad.leftTrigger.ReadValue());

        // Mano derecha — palanca derecha: mueve el cursor del viento;
        // el gatillo y el botón derecho dan la brisa.
        var palancaR = AplicarZonaMuerta(pad.rightStick.ReadValue());
        DeflexionViento = palancaR;
        float magR = palancaR.magnitude;
        // The wind stick moves linearly; curvaRespuesta applies only to the light.
        var objetivoViento = ApuntadoViento
            + palancaR * velocidadApuntadoViento * SistemaGuardado.Ajustes.sensibilidadViento * Time.deltaTime;
        ApuntadoViento = new Vector2(
            Mathf.Clamp(objetivoViento.x, -1f, 1f),
            Mathf.Clamp(objetivoViento.y, -1f, 1f));
        float trigR = pad.rightTrigger.ReadValue();
        float btnR = pad.rightShoulder.isPressed ? 1f : 0f;
        Brisa = Mathf.Max(trigR, btnR);
        // Breeze is the larger of trigger and shoulder, and the trigger grabs past half travel.
        // The shoulder reverses the swirl only when its value exceeds the trigger's.
        Agarre = trigR > 0.5f; // el gatillo derecho agarra el viento
        SentidoRemolino = btnR > trigR ? -1f : 1f;

        SustainActivo = magR > umbralSustainPalanca;

        // Below 0.2 horizontal deflection, the wind keeps its previous facing.
        if (Mathf.Abs(palancaR.x) > 0.2f)
            DireccionViento = Mathf.Sign(palancaR.x);

        // El flick de la palanca se mide sobre su propia deflexión.
        if (Time.deltaTime > 0f && (magR - _magnitudVientoPrevia) / Time.deltaTime > umbralFlick && magR > 0.7f)
            LanzarPuff();
        _magnitudVientoPrevia = magR;

        return true;
    }

    /// <summary>Suaviza el cursor hacia el objetivo (el modo cursor de la palanca no lo usa).</summary>
    Vector2 SuavizarApuntado(Vector2 actual, Vector2 objetivo)
    {
        if (suavizadoPalanca <= 0f) return objetivo;
        // The time constant is a tenth of suavizadoPalanca, floored at 0.02 s. At 0.5 it is 0.05
        // s, so each 60 fps frame closes about 28% of the gap.
        float k = 1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(0.02f, suavizadoPalanca * 0.1f));
        return Vector2.Lerp(actual, objetivo, k);
    }

    /// <summary>Zona muerta radial de la palanca: reescala el recorrido restante.</summary>
    Vector2 AplicarZonaMuerta(Vector2 palanca)
    {
        float m = palanca.magnitude;
        if (m < zonaMuertaPalanca) return Vector2.zero;
        // Remaining travel is rescaled so output starts at 0 at the dead zone edge. With 0.18, a
        // raw 0.59 gives 0.5.
        float reescalado = Mathf.Clamp01((m - zonaMuertaPalanca) / (1f - zonaMuertaPalanca));
        return (palanca / m) * reescalado;
    }

    void LeerRatonYTeclado()
    {
        var raton = Mouse.current;
        var teclado = Keyboard.current;

        var cam = Camera.main;
        // Without a camera or mouse, the light aim, beam state and concentration keep their
        // previous values.
        if (cam != null && raton != null)
        {
            var vp = cam.ScreenToViewportPoint(raton.position.ReadValue());
            ApuntadoNormalizado = new Vector2(Mathf.Clamp(vp.x * 2f - 1f, -1f, 1f), Mathf.Clamp(vp.y * 2f - 1f, -1f, 1f));
            HazActivo = true;
            var deltaRaton = raton.delta.ReadValue();
            // Only the direction of mouse motion is kept, as a unit vector, and motion under 0.1
            // pixels reads as zero.
            DeflexionApuntado = deltaRaton.sqrMagnitude > 0.01f ? deltaRaton.normalized : Vector2.zero;
            ActualizarConcentracion(raton.rightButton.isPressed ? 1f : 0f);
        }

        if (teclado != null)
        {
            var dir = Vector2.zero;
            if (teclado.leftArrowKey.isPressed) dir.x -= 1;
            if (teclado.rightArrowKey.isPressed) dir.x += 1;
            if (teclado.downArrowKey.isPressed) dir.y -= 1;
            if (teclado.upArrowKey.isPressed) dir.y += 1;

            DeflexionViento = dir;
            // Keyboard wind ignores the saved sensitivity setting.
            var nuevoViento = ApuntadoViento + dir * velocidadApuntadoViento * Time.deltaTime;
            ApuntadoViento = new Vector2(Mathf.Clamp(nuevoViento.x, -1f, 1f), Mathf.Clamp(nuevoViento.y, -1f, 1f));

            SustainActivo = teclado.leftShiftKey.isPressed;
            bool btn = teclado.leftAltKey.isPressed;
            // Ctrl and Alt both give full breeze; Ctrl also grabs, and Alt reverses the swirl.
            Brisa = (teclado.leftCtrlKey.isPressed || btn) ? 1f : 0f;
            Agarre = teclado.leftCtrlKey.isPressed;
            SentidoRemolino = btn ? -1f : 1f;

            if (dir.x != 0f) DireccionViento = Mathf.Sign(dir.x);

            if (teclado.spaceKey.wasPressedThisFrame) LanzarPuff();
            if (teclado.fKey.wasPressedThisFrame) AlternarSeguimiento();
            if (teclado.eKey.wasPressedThisFrame) BotonDestello = true;
            if (teclado.qKey.wasPressedThisFrame) BotonProyectilIzq = true;
            if (teclado.rKey.wasPressedThisFrame) BotonProyectilDer = true;
        }
    }
}
