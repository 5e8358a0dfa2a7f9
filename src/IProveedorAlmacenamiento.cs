/// <summary>
/// Dónde se guarda la partida de <see cref="SistemaGuardado"/>: un archivo JSON local, o el
/// almacenamiento propio de la plataforma.
/// </summary>
public interface IProveedorAlmacenamiento
{
    /// <summary>
    /// El JSON guardado, o null si no hay partida.
    /// </summary>
    string Leer();

    /// <summary>
    /// Guarda el JSON de la partida.
    /// </summary>
    void Escribir(string json);
}
