using System;
using System.Collections.Concurrent;
using System.Threading;
using HidSharp;
using UnityEngine;

/// <summary>
/// Dos Joy-Con conectados al PC por Bluetooth y leídos como dispositivos HID (HidSharp):
/// el izquierdo apunta la linterna y el derecho da el viento (ver <see cref="EntradaJoyCon"/>).
///
/// Mientras falte alguno se buscan cada <see cref="IntervaloBusqueda"/> segundos de tiempo real,
/// en segundo plano. Cada mando encontrado se abre, se le enciende la IMU (subcomando 0x40) y se
/// pone en el modo de informe completo 0x30 (subcomando 0x03); un hilo suyo lee los informes y
/// <see cref="Actualizar"/> los aplica en el hilo del juego. Sin mandos, sin soporte HID o ante
/// cualquier error de HID simplemente no hay par: nunca sale una excepción.
/// </summary>
public static class JoyConPC
{
    /// <summary>Botones de los Joy-Con que usa el juego.</summary>
    [Flags]
    public enum Boton
    {
        L = 1 << 0,
        ZL = 1 << 1,
        R = 1 << 2,
        ZR = 1 << 3,
        X = 1 << 4,
        B = 1 << 5,
        Arriba = 1 << 6,
        Abajo = 1 << 7,
        Izquierda = 1 << 8,
        Derecha = 1 << 9,
    }

    const int IdNintendo = 0x057E;
    const int IdIzquierdo = 0x2006;
    const int IdDerecho = 0x2007;

    /// <summary>Segundos de tiempo real (sin escalar) entre dos búsquedas de mandos.</summary>
    const float IntervaloBusqueda = 2f;

    /// <summary>Joy-Con izquierdo abierto, o null.</summary>
    public static Mando Izquierdo { get; private set; }

    /// <summary>Joy-Con derecho abierto, o null.</summary>
    public static Mando Derecho { get; private set; }

    /// <summary>Los dos mandos están abiertos y ya han mandado informes.</summary>
    public static bool ParListo => Izquierdo != null && Derecho != null && Izquierdo.Informando && Derecho.Informando;

    static int _ultimoFrame = -1;
    static float _proximaBusqueda;
    // 1 mientras una búsqueda corre en segundo plano.
    static int _buscando;
    // Mandos ya abiertos por la búsqueda, a la espera de ocupar su mano en el hilo del juego.
    static readonly ConcurrentQueue<Mando> _encontrados = new ConcurrentQueue<Mando>();

    /// <summary>
    /// Una vez por frame (las llamadas repetidas en el mismo frame no hacen nada): coloca los
    /// mandos encontrados, aplica los informes recibidos desde el frame anterior, suelta los
    /// mandos caídos y, si falta alguno, lanza otra búsqueda cuando toca.
    /// </summary>
    public static void Actualizar()
    {
        try
        {
            if (Time.frameCount == _ultimoFrame) return;
            _ultimoFrame = Time.frameCount;

            while (_encontrados.TryDequeue(out Mando nuevo))
            {
                if (nuevo.EsIzquierdo && Izquierdo == null) Izquierdo = nuevo;
                else if (!nuevo.EsIzquierdo && Derecho == null) Derecho = nuevo;
                else nuevo.Cerrar();
            }

            Izquierdo = Aplicar(Izquierdo);
            Derecho = Aplicar(Derecho);

            if ((Izquierdo == null || Derecho == null) && Time.unscaledTime >= _proximaBusqueda
                && Interlocked.CompareExchange(ref _buscando, 1, 0) == 0)
            {
                _proximaBusqueda = Time.unscaledTime + IntervaloBusqueda;
                bool faltaIzquierdo = Izquierdo == null;
                bool faltaDerecho = Derecho == null;
                ThreadPool.QueueUserWorkItem(_ => Buscar(faltaIzquierdo, faltaDerecho));
            }
        }
        catch (Exception)
        {
            // Sin par este frame; el siguiente lo vuelve a intentar.
        }
    }

    /// <summary>
    /// Pone los dos mandos sin pasar por la búsqueda (null = sin mando), cerrando los que
    /// hubiera. Con <see cref="Mando.Recibir"/> es la costura por la que una prueba entrega
    /// informes como lo haría el dispositivo.
    /// </summary>
    internal static void Colocar(Mando izquierdo, Mando derecho)
    {
        if (Izquierdo != null && Izquierdo != izquierdo) Izquierdo.Cerrar();
        if (Derecho != null && Derecho != derecho) Derecho.Cerrar();
        Izquierdo = izquierdo;
        Derecho = derecho;
        _ultimoFrame = -1;
        _proximaBusqueda = 0f;
    }

    static Mando Aplicar(Mando mando)
    {
        if (mando == null) return null;
        if (mando.AplicarPendientes()) return mando;
        mando.Cerrar();
        return null;
    }

    /// <summary>Hilo de fondo: abre los Joy-Con de las manos que faltan.</summary>
    static void Buscar(bool izquierdo, bool derecho)
    {
        try
        {
            foreach (HidDevice dispositivo in DeviceList.Local.GetHidDevices(IdNintendo))
            {
                bool esIzquierdo = dispositivo.ProductID == IdIzquierdo;
                bool esDerecho = dispositivo.ProductID == IdDerecho;
                if (!(esIzquierdo && izquierdo) && !(esDerecho && derecho)) continue;

                Mando mando = Abrir(dispositivo, esIzquierdo);
                if (mando == null) continue;
                _encontrados.Enqueue(mando);
                if (esIzquierdo) izquierdo = false;
                else derecho = false;
            }
        }
        catch (Exception)
        {
            // Sin soporte HID en esta máquina: no hay par.
        }
        finally
        {
            Interlocked.Exchange(ref _buscando, 0);
        }
    }

    /// <summary>Abre un Joy-Con, enciende su IMU, pide el modo 0x30 y arranca su lectura.</summary>
    static Mando Abrir(HidDevice dispositivo, bool izquierdo)
    {
        HidStream flujo = null;
        try
        {
            if (!dispositivo.TryOpen(out flujo)) return null;
            flujo.WriteTimeout = 500;
            // Un mando en modo 0x30 informa cada 15 ms: un segundo sin nada es un mando caído.
            flujo.ReadTimeout = 1000;
            int largo = Math.Max(dispositivo.GetMaxOutputReportLength(), 12);
            EnviarSubcomando(flujo, largo, 0, 0x40, 0x01);
            Thread.Sleep(50);
            EnviarSubcomando(flujo, largo, 1, 0x03, 0x30);
            var mando = new Mando(izquierdo);
            mando.Empezar(flujo, dispositivo.GetMaxInputReportLength());
            return mando;
        }
        catch (Exception)
        {
            try { flujo?.Dispose(); } catch (Exception) { }
            return null;
        }
    }

    /// <summary>
    /// Informe de salida 0x01: contador de paquete, vibración neutra (00 01 40 40 ×2),
    /// subcomando y su argumento.
    /// </summary>
    static void EnviarSubcomando(HidStream flujo, int largo, int paquete, byte subcomando, byte argumento)
    {
        var informe = new byte[largo];
        informe[0] = 0x01;
        informe[1] = (byte)(paquete & 0x0F);
        informe[3] = 0x01; informe[4] = 0x40; informe[5] = 0x40;
        informe[7] = 0x01; informe[8] = 0x40; informe[9] = 0x40;
        informe[10] = subcomando;
        informe[11] = argumento;
        flujo.Write(informe);
    }

    /// <summary>
    /// Un Joy-Con: botones pulsados, velocidad de giro y la orientación (guiñada y cabeceo)
    /// integrada desde el último <see cref="Recentrar"/>.
    /// </summary>
    public class Mando
    {
        // Giroscopio a ±2000 °/s con el margen del LSM6DS3: 4588/65535 °/s por unidad.
        const float GradosPorUnidad = 4588f / 65535f;
        // El informe 0x30 trae 3 muestras de la IMU separadas 5 ms.
        const float SegundosPorMuestra = 0.005f;
        const int LargoInforme30 = 49;
        const int MaxPendientes = 120;

        /// <summary>Botones pulsados según el último informe.</summary>
        public Boton Botones { get; private set; }

        /// <summary>Velocidad de giro (°/s) en los ejes del mando, media del último informe.</summary>
        public Vector3 Giro { get; private set; }

        /// <summary>Guiñada en grados desde el último <see cref="Recentrar"/>.</summary>
        public float Guinada { get; private set; }

        /// <summary>Cabeceo en grados desde el último <see cref="Recentrar"/>.</summary>
        public float Cabeceo { get; private set; }

        internal readonly bool EsIzquierdo;

        /// <summary>Ya llegó al menos un informe 0x30.</summary>
        internal bool Informando { get; private set; }

        HidStream _flujo;
        volatile bool _caido;
        readonly ConcurrentQueue<byte[]> _pendientes = new ConcurrentQueue<byte[]>();

        internal Mando(bool izquierdo)
        {
            EsIzquierdo = izquierdo;
        }

        public bool Pulsado(Boton boton) => (Botones & boton) != 0;

        /// <summary>Guiñada y cabeceo vuelven a 0: la postura actual pasa a ser el centro.</summary>
        public void Recentrar()
        {
            Guinada = 0f;
            Cabeceo = 0f;
        }

        /// <summary>
        /// Aplica un informe de entrada tal como lo entrega el dispositivo (byte 0 = id 0x30).
        /// Botones: byte 3 = mando derecho, byte 5 = mando izquierdo. IMU: 3 muestras de 12 bytes
        /// desde el byte 13 (aceleración x, y, z y giro x, y, z en Int16LE). Otros informes se
        /// ignoran.
        /// </summary>
        internal void Recibir(byte[] informe)
        {
            if (informe == null || informe.Length < LargoInforme30 || informe[0] != 0x30) return;

            byte derecho = informe[3];
            byte izquierdo = informe[5];
            Boton botones = 0;
            if ((derecho & 0x02) != 0) botones |= Boton.X;
            if ((derecho & 0x04) != 0) botones |= Boton.B;
            if ((derecho & 0x40) != 0) botones |= Boton.R;
            if ((derecho & 0x80) != 0) botones |= Boton.ZR;
            if ((izquierdo & 0x01) != 0) botones |= Boton.Abajo;
            if ((izquierdo & 0x02) != 0) botones |= Boton.Arriba;
            if ((izquierdo & 0x04) != 0) botones |= Boton.Derecha;
            if ((izquierdo & 0x08) != 0) botones |= Boton.Izquierda;
            if ((izquierdo & 0x40) != 0) botones |= Boton.L;
            if ((izquierdo & 0x80) != 0) botones |= Boton.ZL;
            Botones = botones;

            float sumaX = 0f, sumaY = 0f, sumaZ = 0f;
            for (int muestra = 0; muestra < 3; muestra++)
            {
                int giro = 13 + muestra * 12 + 6;
                float x = Int16(informe, giro) * GradosPorUnidad;
                float y = Int16(informe, giro + 2) * GradosPorUnidad;
                float z = Int16(informe, giro + 4) * GradosPorUnidad;
                // El chip del izquierdo va montado con los ejes y, z al revés que el del derecho.
                if (EsIzquierdo)
                {
                    y = -y;
                    z = -z;
                }
                // Sostenido como un puntero: guiñada alrededor de z, cabeceo alrededor de y.
                Guinada += z * SegundosPorMuestra;
                Cabeceo += y * SegundosPorMuestra;
                sumaX += x;
                sumaY += y;
                sumaZ += z;
            }
            Giro = new Vector3(sumaX / 3f, sumaY / 3f, sumaZ / 3f);
            Informando = true;
        }

        static short Int16(byte[] datos, int i) => (short)(datos[i] | (datos[i + 1] << 8));

        /// <summary>Arranca el hilo de fondo que lee los informes del dispositivo.</summary>
        internal void Empezar(HidStream flujo, int largoEntrada)
        {
            _flujo = flujo;
            var hilo = new Thread(() => Leer(flujo, Math.Max(largoEntrada, LargoInforme30)))
            {
                IsBackground = true,
                Name = EsIzquierdo ? "Joy-Con izquierdo" : "Joy-Con derecho",
            };
            hilo.Start();
        }

        void Leer(HidStream flujo, int largo)
        {
            var buffer = new byte[largo];
            try
            {
                while (!_caido)
                {
                    int leidos = flujo.Read(buffer, 0, buffer.Length);
                    if (leidos <= 0) continue;
                    var informe = new byte[leidos];
                    Array.Copy(buffer, informe, leidos);
                    _pendientes.Enqueue(informe);
                    // Si nadie los aplica, se descartan los más viejos.
                    while (_pendientes.Count > MaxPendientes) _pendientes.TryDequeue(out _);
                }
            }
            catch (Exception)
            {
                // Desconectado, cerrado o sin informes a tiempo.
            }
            _caido = true;
        }

        /// <summary>Aplica en orden los informes recibidos; false si el mando ha caído.</summary>
        internal bool AplicarPendientes()
        {
            while (_pendientes.TryDequeue(out byte[] informe)) Recibir(informe);
            return !_caido;
        }

        internal void Cerrar()
        {
            _caido = true;
            try { _flujo?.Dispose(); } catch (Exception) { }
            _flujo = null;
        }
    }
}
