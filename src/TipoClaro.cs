/// <summary>
/// Familia de desafío de un claro (<see cref="DefinicionClaro.tipo"/>).
/// </summary>
public enum TipoClaro
{
    Laberinto
}
