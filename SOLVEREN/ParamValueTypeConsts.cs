/// <summary>
/// Exposes one shared integer constant, 1000, named for a toggle-item value type.
/// </summary>
public static class ParamValueTypeConsts
{
	public const int ValueTypeToggleItem = 1_000;
}
