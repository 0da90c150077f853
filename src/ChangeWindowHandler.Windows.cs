/// <summary>
/// ChangeWindowHandler's opening of the windows.
/// </summary>
public static partial class ChangeWindowHandler
{
	/// <summary>
	/// Opens the window; onBack is what the shop's back button then does.
	/// </summary>
	public static void SwitchToWindow(MoveToWindow window, Common.VoidDelegate onBack = null)
	{
		switch (window)
		{
			case MoveToWindow.Bank:
				ShopWindow.ShowShop(ShopWindow.State.BANK, onBack);
				break;
			case MoveToWindow.Summon:
				ShopWindow.ShowShop(ShopWindow.State.SUMMON, onBack);
				break;
			case MoveToWindow.Evolve:
				WindowScriptCore<EvolveWindow>.instance.ShowEvolve();
				break;
			case MoveToWindow.Fuse:
				WindowScriptCore<FuseWindow>.instance.ShowFuse(null);
				break;
		}
	}
}
