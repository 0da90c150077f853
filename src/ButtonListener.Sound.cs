/// <summary>
/// ButtonListener's click sound.
/// </summary>
public partial class ButtonListener
{
	partial void PlayClickSound()
	{
		SoundManager.Play("int_button");
	}
}
