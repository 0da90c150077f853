/// <summary>
/// Declares an internal class with no fields, methods or state.
/// </summary>
internal class DevToDevAnticheatUWP
{
}
