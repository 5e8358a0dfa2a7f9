using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rejilla de navegación de Lumi: celdas cuadradas que cubren la pantalla visible alrededor de la
/// cámara. ComportamientoLumi la prepara en cada recálculo, marca lo que bloquea (obstáculos,
/// zarzas, niebla densa, destructibles), la engorda con el borde de seguridad si toca y pide la
/// ruta A* hasta el foco de la luz. DepuracionNavegacion (F3) la dibuja tal cual.
///
/// Dos clases de bloqueo: el de la geometría (Bloqueada, rojo en el dibujo) y el del borde de
/// seguridad que añade Dilatar (EnBorde, naranja). La ruta y la línea de visión evitan los dos.
/// </summary>
public class RejillaNavegacion
{
    // Coste de un paso en diagonal (el recto cuesta 1).
    private const float CosteDiagonal = 1.41421356f;

    // Esquina inferior izquierda de la celda (0,0), en unidades de mundo.
    private Vector2 _origen;
    private bool[] _bloqueada;
    private bool[] _borde;

    // Memoria del A*, reutilizada entre búsquedas mientras la rejilla no cambie de tamaño.
    private float[] _coste;
    private int[] _padre;
    private bool[] _cerrada;
    private readonly List<int> _abiertas = new List<int>();
    private readonly List<float> _prioridades = new List<float>();

    /// <summary>True desde la primera preparación.</summary>
    public bool Preparada { get; private set; }

    /// <summary>Sube en cada preparación: el dibujo de depuración solo repinta las celdas cuando cambia.</summary>
    public int Version { get; private set; }

    /// <summary>Lado de cada celda, en unidades de mundo.</summary>
    public float TamanoCelda { get; private set; }

    /// <summary>Número de columnas (eje x).</summary>
    public int Columnas { get; private set; }

    /// <summary>Número de filas (eje y).</summary>
    public int Filas { get; private set; }

    /// <summary>
    /// Rehace la rejilla centrada en <paramref name="centro"/> cubriendo el rectángulo de
    /// semiancho × semialto con celdas de <paramref name="tamanoCelda"/>, todas libres.
    /// </summary>
    public void Preparar(Vector3 centro, float semiAncho, float semiAlto, float tamanoCelda)
    {
        TamanoCelda = tamanoCelda;
        // Se redondea hacia arriba: la rejilla cubre la pantalla entera aunque sobresalga un poco.
        Columnas = Mathf.Max(1, Mathf.CeilToInt(2f * semiAncho / tamanoCelda));
        Filas = Mathf.Max(1, Mathf.CeilToInt(2f * semiAlto / tamanoCelda));
        _origen = new Vector2(centro.x - Columnas * tamanoCelda * 0.5f, centro.y - Filas * tamanoCelda * 0.5f);

        int n = Columnas * Filas;
        if (_bloqueada == null || _bloqueada.Length != n)
        {
            _bloqueada = new bool[n];
            _borde = new bool[n];
            _coste = new float[n];
            _padre = new int[n];
            _cerrada = new bool[n];
        }
        else
        {
            Array.Clear(_bloqueada, 0, n);
            Array.Clear(_borde, 0, n);
        }

        Preparada = true;
        Version++;
    }

    /// <summary>Bloquea las celdas cuyo centro cae dentro del círculo.</summary>
    public void MarcarCirculo(Vector2 centro, float radio)
    {
        float r2 = radio * radio;
        int c0 = Mathf.Max(0, ColumnaDe(centro.x - radio)), c1 = Mathf.Min(Columnas - 1, ColumnaDe(centro.x + radio));
        int f0 = Mathf.Max(0, FilaDe(centro.y - radio)), f1 = Mathf.Min(Filas - 1, FilaDe(centro.y + radio));
        for (int fila = f0; fila <= f1; fila++)
        for (int col = c0; col <= c1; col++)
        {
            if ((CentroDeCelda(col, fila) - centro).sqrMagnitude <= r2)
                _bloqueada[Indice(col, fila)] = true;
        }
    }

    /// <summary>
    /// Dentro de la caja [min, max], bloquea las celdas cuyo centro rechaza
    /// <paramref name="bloquea"/> (la prueba de forma de cada obstáculo).
    /// </summary>
    public void MarcarRegion(Vector2 min, Vector2 max, Func<Vector2, bool> bloquea)
    {
        int c0 = Mathf.Max(0, ColumnaDe(min.x)), c1 = Mathf.Min(Columnas - 1, ColumnaDe(max.x));
        int f0 = Mathf.Max(0, FilaDe(min.y)), f1 = Mathf.Min(Filas - 1, FilaDe(max.y));
        for (int fila = f0; fila <= f1; fila++)
        for (int col = c0; col <= c1; col++)
        {
            Vector2 c = CentroDeCelda(col, fila);
            if (c.x < min.x || c.x > max.x || c.y < min.y || c.y > max.y) continue;
            if (bloquea(c)) _bloqueada[Indice(col, fila)] = true;
        }
    }

    /// <summary>
    /// Engorda lo bloqueado <paramref name="celdas"/> celdas en todas direcciones (también en
    /// diagonal, así se cierran los huecos entre esquinas). Las celdas que solo bloquea este
    /// engorde son el borde de seguridad (EnBorde).
    /// </summary>
    public void Dilatar(int celdas)
    {
        for (int fila = 0; fila < Filas; fila++)
        for (int col = 0; col < Columnas; col++)
        {
            if (!_bloqueada[Indice(col, fila)]) continue;
            int c0 = Mathf.Max(0, col - celdas), c1 = Mathf.Min(Columnas - 1, col + celdas);
            int f0 = Mathf.Max(0, fila - celdas), f1 = Mathf.Min(Filas - 1, fila + celdas);
            for (int f = f0; f <= f1; f++)
            for (int c = c0; c <= c1; c++)
            {
                int i = Indice(c, f);
                if (!_bloqueada[i]) _borde[i] = true;
            }
        }
    }

    /// <summary>¿La geometría bloquea la celda? Fuera de la rejilla, no.</summary>
    public bool Bloqueada(int col, int fila)
    {
        return Dentro(col, fila) && _bloqueada[Indice(col, fila)];
    }

    /// <summary>¿La celda es solo del borde de seguridad? Fuera de la rejilla, no.</summary>
    public bool EnBorde(int col, int fila)
    {
        return Dentro(col, fila) && _borde[Indice(col, fila)];
    }

    /// <summary>Centro de la celda, en unidades de mundo.</summary>
    public Vector2 CentroDeCelda(int col, int fila)
    {
        return new Vector2(_origen.x + (col + 0.5f) * TamanoCelda, _origen.y + (fila + 0.5f) * TamanoCelda);
    }

    /// <summary>
    /// Ruta A* por las celdas libres (8 vecinas; la diagonal solo si las dos celdas rectas que
    /// rodea están libres). Devuelve los puntos de paso en el mundo, sin la celda de salida, y
    /// acabando en <paramref name="hasta"/>. Si la salida o la llegada caen en una celda bloqueada
    /// (o fuera de la rejilla) se toma la celda libre más cercana: la ruta empieza en ella o acaba
    /// en ella. Null si no hay camino.
    /// </summary>
    public List<Vector2> Ruta(Vector2 desde, Vector2 hasta)
    {
        int celdaDesde = CeldaDe(desde), celdaHasta = CeldaDe(hasta);
        int inicio = CeldaLibreMasCercana(desde, celdaDesde);
        int meta = CeldaLibreMasCercana(hasta, celdaHasta);
        if (inicio < 0 || meta < 0) return null;

        int n = Columnas * Filas;
        for (int i = 0; i < n; i++)
        {
            _coste[i] = float.MaxValue;
            _padre[i] = -1;
            _cerrada[i] = false;
        }
        _abiertas.Clear();
        _prioridades.Clear();

        _coste[inicio] = 0f;
        Meter(inicio, Heuristica(inicio, meta));
        bool llegada = false;
        while (_abiertas.Count > 0)
        {
            int actual = Sacar();
            // Una celda puede estar varias veces en la lista abierta: vale la primera que sale.
            if (_cerrada[actual]) continue;
            if (actual == meta) { llegada = true; break; }
            _cerrada[actual] = true;

            int col = actual % Columnas, fila = actual / Columnas;
            for (int df = -1; df <= 1; df++)
            for (int dc = -1; dc <= 1; dc++)
            {
                if (dc == 0 && df == 0) continue;
                int c = col + dc, f = fila + df;
                if (!Dentro(c, f) || Ocupada(c, f)) continue;
                bool diagonal = dc != 0 && df != 0;
                // Sin cortar esquinas: en diagonal, las dos celdas rectas han de estar libres.
                if (diagonal && (Ocupada(col + dc, fila) || Ocupada(col, fila + df))) continue;
                int vecina = Indice(c, f);
                if (_cerrada[vecina]) continue;
                float g = _coste[actual] + (diagonal ? CosteDiagonal : 1f);
                if (g < _coste[vecina])
                {
                    _coste[vecina] = g;
                    _padre[vecina] = actual;
                    Meter(vecina, g + Heuristica(vecina, meta));
                }
            }
        }
        if (!llegada) return null;

        var ruta = new List<Vector2>();
        for (int i = meta; i != inicio; i = _padre[i]) ruta.Add(Centro(i));
        // La celda de salida solo es un punto de paso si se reubicó (Lumi tiene que salir a ella).
        if (inicio != celdaDesde) ruta.Add(Centro(inicio));
        ruta.Reverse();

        // Llegada en su sitio: el último punto es el destino exacto, no el centro de su celda.
        if (meta == celdaHasta)
        {
            if (ruta.Count > 0) ruta[ruta.Count - 1] = hasta;
            else ruta.Add(hasta);
        }
        return ruta;
    }

    /// <summary>
    /// ¿El segmento de <paramref name="a"/> a <paramref name="b"/> no cruza ninguna celda
    /// bloqueada ni de borde? Recorre las celdas que toca el segmento; si pasa justo por una
    /// esquina, las dos celdas que la rodean han de estar libres. Fuera de la rejilla no hay bloqueo.
    /// </summary>
    public bool LineaLibre(Vector2 a, Vector2 b)
    {
        float x0 = (a.x - _origen.x) / TamanoCelda, y0 = (a.y - _origen.y) / TamanoCelda;
        float x1 = (b.x - _origen.x) / TamanoCelda, y1 = (b.y - _origen.y) / TamanoCelda;
        int col = Mathf.FloorToInt(x0), fila = Mathf.FloorToInt(y0);
        if (Ocupada(col, fila)) return false;

        float dx = x1 - x0, dy = y1 - y0;
        int pasoX = dx > 0f ? 1 : -1, pasoY = dy > 0f ? 1 : -1;
        // Distancia (en fracción del segmento) entre dos bordes de celda seguidos y hasta el siguiente borde.
        float deltaX = dx != 0f ? Mathf.Abs(1f / dx) : float.MaxValue;
        float deltaY = dy != 0f ? Mathf.Abs(1f / dy) : float.MaxValue;
        float proxX = dx > 0f ? (col + 1 - x0) * deltaX : (dx < 0f ? (x0 - col) * deltaX : float.MaxValue);
        float proxY = dy > 0f ? (fila + 1 - y0) * deltaY : (dy < 0f ? (y0 - fila) * deltaY : float.MaxValue);

        int pasos = Mathf.Abs(Mathf.FloorToInt(x1) - col) + Mathf.Abs(Mathf.FloorToInt(y1) - fila);
        for (int i = 0; i < pasos; i++)
        {
            if (proxX < proxY)
            {
                col += pasoX; proxX += deltaX;
            }
            else if (proxY < proxX)
            {
                fila += pasoY; proxY += deltaY;
            }
            else
            {
                // Justo por la esquina: cuenta como los dos pasos a la vez.
                if (Ocupada(col + pasoX, fila) || Ocupada(col, fila + pasoY)) return false;
                col += pasoX; fila += pasoY; proxX += deltaX; proxY += deltaY;
                i++;
            }
            if (Ocupada(col, fila)) return false;
        }
        return true;
    }

    private bool Dentro(int col, int fila)
    {
        return col >= 0 && col < Columnas && fila >= 0 && fila < Filas;
    }

    private int Indice(int col, int fila)
    {
        return fila * Columnas + col;
    }

    // Bloqueada por la geometría o por el borde de seguridad.
    private bool Ocupada(int col, int fila)
    {
        return Dentro(col, fila) && (_bloqueada[Indice(col, fila)] || _borde[Indice(col, fila)]);
    }

    private int ColumnaDe(float x)
    {
        return Mathf.FloorToInt((x - _origen.x) / TamanoCelda);
    }

    private int FilaDe(float y)
    {
        return Mathf.FloorToInt((y - _origen.y) / TamanoCelda);
    }

    // Índice de la celda que contiene el punto, o -1 fuera de la rejilla.
    private int CeldaDe(Vector2 p)
    {
        int col = ColumnaDe(p.x), fila = FilaDe(p.y);
        return Dentro(col, fila) ? Indice(col, fila) : -1;
    }

    private Vector2 Centro(int indice)
    {
        return CentroDeCelda(indice % Columnas, indice / Columnas);
    }

    // La celda del punto si está libre; si no, la celda libre de centro más cercano. -1 si no queda ninguna.
    private int CeldaLibreMasCercana(Vector2 p, int celda)
    {
        if (celda >= 0 && !_bloqueada[celda] && !_borde[celda]) return celda;
        int mejor = -1;
        float mejorD = float.MaxValue;
        for (int i = 0; i < _bloqueada.Length; i++)
        {
            if (_bloqueada[i] || _borde[i]) continue;
            float d = (Centro(i) - p).sqrMagnitude;
            if (d < mejorD) { mejorD = d; mejor = i; }
        }
        return mejor;
    }

    // Distancia octil entre celdas (admisible con pasos rectos de 1 y diagonales de √2).
    private float Heuristica(int a, int b)
    {
        int dx = Mathf.Abs(a % Columnas - b % Columnas), dy = Mathf.Abs(a / Columnas - b / Columnas);
        return dx + dy + (CosteDiagonal - 2f) * Mathf.Min(dx, dy);
    }

    // Lista abierta: montículo binario de mínimos por prioridad (f = g + h).
    private void Meter(int celda, float prioridad)
    {
        _abiertas.Add(celda);
        _prioridades.Add(prioridad);
        int i = _abiertas.Count - 1;
        while (i > 0)
        {
            int padre = (i - 1) / 2;
            if (_prioridades[padre] <= _prioridades[i]) break;
            Cambiar(i, padre);
            i = padre;
        }
    }

    private int Sacar()
    {
        int primera = _abiertas[0];
        int ultima = _abiertas.Count - 1;
        Cambiar(0, ultima);
        _abiertas.RemoveAt(ultima);
        _prioridades.RemoveAt(ultima);

        int i = 0;
        while (true)
        {
            int izq = 2 * i + 1, der = izq + 1, menor = i;
            if (izq < _abiertas.Count && _prioridades[izq] < _prioridades[menor]) menor = izq;
            if (der < _abiertas.Count && _prioridades[der] < _prioridades[menor]) menor = der;
            if (menor == i) break;
            Cambiar(i, menor);
            i = menor;
        }
        return primera;
    }

    private void Cambiar(int i, int j)
    {
        int c = _abiertas[i]; _abiertas[i] = _abiertas[j]; _abiertas[j] = c;
        float p = _prioridades[i]; _prioridades[i] = _prioridades[j]; _prioridades[j] = p;
    }
}
