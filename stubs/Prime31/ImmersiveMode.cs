// Stand-in for the Android immersive-mode plugin (ImmersiveMode; not a Prime31 plugin, kept in this
// folder with the other Android plugins): there is no Android activity here to hide the system
// bars of.
public static class ImmersiveMode
{
	public static void AddCurrentActivity()
	{
	}
}
