/// <summary>
/// Estado de un <see cref="Cristal"/>: dormido a oscuras (el de partida), activo al cargarse
/// con la luz, completado al resolverse el nivel.
/// </summary>
public enum EstadoCristal
{
    Dormido,
    Activo,
    Completado
}
