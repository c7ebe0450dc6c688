/// <summary>
/// Icon numbers of the interface's notification banner, frames of its icon strip.
/// </summary>
public static class InterfaceLine
{
	public static class Deliminator
	{
		public const int Notification = 0;
	}
}
